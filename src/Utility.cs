/*
 * Static helpers for character and combat code: a comma-list lookup, ability score rolls, dice
 * strings of the form NdS+M, a heading angle, fixed dice, the ability modifier table and a d20 hit
 * check. Every dice-string parser splits on "d" and then on "+". In DiceMax, DiceRoll and
 * DiceTranslate, N or M may be "lvl", which is replaced by the level argument. StatRoll builds on
 * DiceRoll, and Hits builds on RollD20.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Utility {
	
	public static bool CommaDelimitedStringContains(string optionsString, string searchString){

		bool result = false;

		// Empty entries are kept and nothing is trimmed, so in "F, R" the second entry is " R" and
		// will not match "R".
		string[] options = optionsString.Split(new string[] { "," }, System.StringSplitOptions.None);

		foreach(string option in options){
			if(option == searchString){
				result = true;
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// Rolls five d6, drops the lowest twice and sums the best three, giving a range of 3 to 18.
	/// Example: 6,2,5,1,4 drops 1, then 2, leaving 15. On ties, the first lowest is removed.
	/// </summary>
	public static int StatRoll(){

		List<int> rolls = new List<int>();

		for(int i = 0; i < 5; i++){
			rolls.Add(DiceRoll("1d6+0", 1));
		}

		int lowest = 0;

		for(int i = 0; i < 5; i++){
			if(rolls[i] < rolls[lowest]){
				lowest = i;
			}
		}

		rolls.RemoveAt(lowest);

		lowest = 0;
		
		for(int i = 0; i < 4; i++){
			if(rolls[i] < rolls[lowest]){
				lowest = i;
			}
		}
		
		rolls.RemoveAt(lowest);
		
		int result = 0;

		foreach(int score in rolls){
			result += score;
		}

		return result;
	}

	public static int DiceMax(string dice, int level = 1){
		if(!dice.Contains("d") || ! dice.Contains("+")){
			Debug.Log(string.Format("Malformed Dice String DiceMax: {0}", dice));
		}

		int nDice = 0; 
		int dDice = 0;
		int modDice = 0;
		
		// Example: "2d6+3" splits into "2" and "6+3", then into "6" and "3", so the maximum is
		// 2*6+3 = 15. With "lvld4+0" and level 3, nDice is 3. A malformed string is only logged
		// and parsing continues, so one without "d" throws on parts[1].
		string[] parts = dice.Split(new string[] { "d" }, System.StringSplitOptions.None);
		string[] parts2 = parts[1].Split(new string[] { "+" }, System.StringSplitOptions.None);
		
		if(parts[0] == "lvl"){
			nDice = level;
		}
		else{
			nDice = int.Parse(parts[0]);
		}
		
		dDice = int.Parse(parts2[0]);

		if(parts2.Length > 1){
			if(parts2[1] == "lvl"){
				modDice = level;
			}
			else{
				modDice = int.Parse(parts2[1]);
			}
		}


		int result = (nDice * dDice);
		result += modDice;

		// A result of zero or less is only logged and is still returned.
		if(result <= 0){
			Debug.Log(string.Format("Dice Roll Returned: {0}", result));
		}
		
		return result;
	}
	
	public static int DiceRoll(string dice, int level = 1){
		if(!dice.Contains("d") || ! dice.Contains("+")){
			Debug.Log(string.Format("Malformed Dice String DiceRoll: {0}", dice));
		}

		int nDice = 0; 
		int dDice = 0;
		int modDice = 0;

		string[] parts = dice.Split(new string[] { "d" }, System.StringSplitOptions.None);
		string[] parts2 = parts[1].Split(new string[] { "+" }, System.StringSplitOptions.None);

		if(parts[0] == "lvl"){
			nDice = level;
		}
		else{
			nDice = int.Parse(parts[0]);
		}

		dDice = int.Parse(parts2[0]);

		if(parts2.Length > 1){
			if(parts2[1] == "lvl"){
				modDice = level;
			}
			else{
				modDice = int.Parse(parts2[1]);
			}
		}
		
		int result = 0;
		for(int i = 0; i < nDice; i++){
			// The int overload of Random.Range excludes its upper bound, so each die of 1d6 yields
			// 1 to 6.
			result += UnityEngine.Random.Range(1, dDice + 1);
		}
		
		result += modDice;

		if(result <= 0){
			Debug.Log(string.Format("Dice Roll Returned: {0}", result));
		}
		
		return result;
	}

	/// <summary>
	/// Unlike DiceMax and DiceRoll, this one requires the "+M" part, so "2d6" throws here.
	/// </summary>
	public static string DiceTranslate(string dice, int level = 1){
		if(!dice.Contains("d") || ! dice.Contains("+")){
			Debug.Log(string.Format("Malformed Dice String DiceTranslate: {0}", dice));
		}
		
		int nDice = 0; 
		int dDice = 0;
		int modDice = 0;
		
		string[] parts = dice.Split(new string[] { "d" }, System.StringSplitOptions.None);
		string[] parts2 = parts[1].Split(new string[] { "+" }, System.StringSplitOptions.None);
		
		if(parts[0] == "lvl"){
			nDice = level;
		}
		else{
			nDice = int.Parse(parts[0]);
		}
		
		dDice = int.Parse(parts2[0]);

		if(parts2[1] == "lvl"){
			modDice = level;
		}
		else{
			modDice = int.Parse(parts2[1]);
		}

		if(modDice == 0){
			// Shows the range without the modifier. Example: "2d6+0" is shown as "2-12", and "2d6+3"
			// below as "2-12 (+3)".
			return string.Format("{0}-{1}", nDice, (nDice * dDice));
		}
		
		return string.Format("{0}-{1} (+{2})", nDice, (nDice * dDice), modDice);
	}
	
	// https://unity3d.com/learn/tutorials/s/coordinates
	public static int AngleBetween(Vector3 v1, Vector3 v2){
		// Atan2 of the x and z differences gives the heading of v1 from v2, measured from +z
		// toward +x and rounded to whole degrees between -180 and 180. Example: v1 at (1,0,0) and
		// v2 at the origin gives 90.
		float angle = Mathf.Atan2(v1.x - v2.x, v1.z - v2.z) * 180 / Mathf.PI;
		return Mathf.RoundToInt(angle);
	}

	#region Combat

	public static int WeaponDamageMin(string dice){
		string[] parts = dice.Split(new string[] { "d" }, System.StringSplitOptions.None);
		string[] parts2 = parts[1].Split(new string[] { "+" }, System.StringSplitOptions.None);
		// Each die rolls at least 1, so "2d6+3" gives a minimum of 5 and a maximum of 15. These
		// two helpers require "+M" and do not accept "lvl".
		return int.Parse(parts[0]) + int.Parse(parts2[1]);
	}

	public static int WeaponDamageMax(string dice){
		string[] parts = dice.Split(new string[] { "d" }, System.StringSplitOptions.None);
		string[] parts2 = parts[1].Split(new string[] { "+" }, System.StringSplitOptions.None);
		return (int.Parse(parts[0]) * int.Parse(parts2[0]) + int.Parse(parts2[1]));
	}
	
	public static int RollD20(){
		// The upper bound is exclusive, so 21 yields 1 to 20. The other fixed dice follow the same
		// pattern.
		return UnityEngine.Random.Range(1,21);
	}
	
	public static int RollD12(){
		return UnityEngine.Random.Range(1,13);
	}
	
	public static int RollD10(){
		return UnityEngine.Random.Range(1,11);
	}
	
	public static int RollD8(){
		return UnityEngine.Random.Range(1,9);
	}
	
	public static int RollD6(){
		return UnityEngine.Random.Range(1,7);
	}
	
	public static int RollD4(){
		return UnityEngine.Random.Range(1,5);
	}
	
	public static int RollD3(){
		return UnityEngine.Random.Range(1,4);
	}
	
	public static int RollD100(){
		return UnityEngine.Random.Range(1,101);
	}
	
	public static int RollD14(){
		return UnityEngine.Random.Range(1, 15);
	}
	
	public static int GetAbilityModifier(int abilityScore, bool positiveOnly = false)
	{
		int result = 0;
		
		// Each pair of scores shares a modifier equal to score/2 - 5, rounded down, for scores 1
		// to 45. For example, 13 gives 1 and 14 gives 2. Scores of 0 or less, or 46 or more, fall
		// to the default of 0.
		switch(abilityScore){
			case 1:
				result = -5;
				break;
			case 2:
			case 3:
				result = -4;
				break;
			case 4:
			case 5:
				result = -3;
				break;
			case 6:
			case 7:
				result = -2;
				break;
			case 8:
			case 9:
				result = -1;
				break;
			case 10:
			case 11:
				result = 0;
				break;
			case 12:
			case 13:
				result = 1;
				break;
			case 14:
			case 15:
				result = 2;
				break;
			case 16:
			case 17:
				result = 3;
				break;
			case 18:
			case 19:
				result = 4;
				break;
			case 20:
			case 21:
				result = 5;
				break;
			case 22:
			case 23:
				result = 6;
				break;
			case 24:
			case 25:
				result = 7;
				break;
			case 26:
			case 27:
				result = 8;
				break;
			case 28:
			case 29:
				result = 9;
				break;
			case 30:
			case 31:
				result = 10;
				break;
			case 32:
			case 33:
				result = 11;
				break;
			case 34:
			case 35:
				result = 12;
				break;
			case 36:
			case 37:
				result = 13;
				break;
			case 38:
			case 39:
				result = 14;
				break;
			case 40:
			case 41:
				result = 15;
				break;
			case 42:
			case 43:
				result = 16;
				break;
			case 44:
			case 45:
				result = 17;
				break;
			default:
				result = 0;
				break;
		}

		if(result < 0 && positiveOnly){
			result = 0;
		}
		return result;
		
	}
	
	public static bool FiftyFifty()
	{
		// Range(0, 2) returns 0 or 1, so both results are equally likely.
		return UnityEngine.Random.Range(0, 2) == 0 ? false : true;
	}

	public static HitResult Hits(int myThaco, int targetsAc)
	{
		HitResult hitResult = new HitResult {hit = false, critical = false};

		// The roll must reach Thaco plus the target's AC. Example: Thaco 2 against AC 5 needs 7 or
		// more. A natural 1 always misses, and a natural 20 always hits as a critical.
		int hitTarget = myThaco + targetsAc;

		int hitRoll = RollD20();

		if(hitRoll == 1){
			hitResult.hit = false;
			hitResult.critical = false;
		}
		else if(hitRoll == 20){
			hitResult.hit = true;
			hitResult.critical = true;
		}
		else{
			hitResult.hit = hitRoll >= hitTarget ? true : false;
			hitResult.critical = false;
		}
		
		return hitResult;
	}
	
	#endregion
}
