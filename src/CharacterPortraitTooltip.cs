/*
 * Builds the hover tooltip for one party portrait. It shows the character's name and hit points as
 * floored remaining over effective total. For a Mage it also shows mana in the same form. It ends
 * with the view and attack key hints. The public CharacterIndex field selects both the party
 * member and the hints.
 */
using UnityEngine;

public class CharacterPortraitTooltip : MonoBehaviour {

	// Done on hover over
	public int CharacterIndex; 
	private void OnTooltip(bool show)
	{
		string attackKey = string.Empty;
		
		// Slots 0 to 3 map to Z, X, C and V, and any other index leaves the attack hint empty. The
		// view hint is the slot plus one in both branches.
		switch(CharacterIndex){
			case 0:
				attackKey = "Z";
				break;
			case 1:
				attackKey = "X";
				break;
			case 2:
				attackKey = "C";
				break;
			case 3:
				attackKey = "V";
				break;
		}
		if(Party.Instance.Characters[CharacterIndex].Profession == "Mage"){
			UITooltip.Show(
				"[" + Global.Instance.ColorPrimary + "]" + Party.Instance.Characters[CharacterIndex].Caption + "[-]\n" + 
				"[" + Global.Instance.ColorNegative + "]" + Mathf.FloorToInt(Party.Instance.Characters[CharacterIndex].HpRemaining) + "/" + Party.Instance.Characters[CharacterIndex].EffectiveHpTotal + "[-]" + " ~ " + 
				"[" + Global.Instance.ColorNarration + "]" + Mathf.FloorToInt(Party.Instance.Characters[CharacterIndex].MpRemaining) + "/" + Party.Instance.Characters[CharacterIndex].EffectiveMpTotal + "[-]\n" + 
				"View (" + (CharacterIndex + 1) + ")\nAttack (" + attackKey + ")");
		}
		else{
			UITooltip.Show(
				"[" + Global.Instance.ColorPrimary + "]" + Party.Instance.Characters[CharacterIndex].Caption + "[-]\n" + 
				"[" + Global.Instance.ColorNegative + "]" + Mathf.FloorToInt(Party.Instance.Characters[CharacterIndex].HpRemaining) + "/" + Party.Instance.Characters[CharacterIndex].EffectiveHpTotal + "[-]" + "[-]\n" + 
				"View (" + (CharacterIndex + 1) + ")\nAttack (" + attackKey + ")");
		}
	}
}
