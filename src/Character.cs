using UnityEngine;

public class Character {

	// Name in menu bar.
	public string Caption { get; set; }

	// If player is out of party, this should be false. Used to disable skill buttons.
	public bool IsPresentInParty { get; set; }

	// Gender and Portrait index correspond to indexes in the portraits texture array
	public int Gender { get; set; }
	public int PortraitIndex { get; set; }

	// Class / profession in the game
	public string Profession { get; set; }

	// Base and Effective stat fields. Base is BEFORE equipment and item bonus.
	public int BaseStrength { get; set; }
	public int EffectiveStrength { get; set; }

	public int BaseDexterity { get; set; }
	public int EffectiveDexterity { get; set; }

	public int BaseVitality { get; set; }
	public int EffectiveVitality { get; set; }

	public int BaseIntellect { get; set; }
	public int EffectiveIntellect { get; set; }

	// Armor class, EffectiveAc is used for combat and affected by equipment / items.
	// Upon caculation of Dexterity modifier, the result is ADDED to the BaseAc, ie a positive modifier increases effective Ac above Base Ac.
	public int BaseAc { get; set; }
	public int EffectiveAc { get; set; }

	// Thac0 = To hit Armor Class 0
	// This is based on character level and profession.
	public int Thaco { get; set; }
	public int EffectiveThaco { get; set; }

	// Weapon and Armor currently equiped in that slot. Reference to inventory item.
	public ItemData EquipmentArmour { get; set; }
	public ItemData EquipmentShield { get; set; }
	public ItemData EquipmentPrimary { get; set; }
	public ItemData EquipmentSecondary { get; set; }

	// Accessory slots
	public ItemData EquipmentRing { get; set; }
	public ItemData EquipmentNecklace { get; set; }

	// Current level
	public int Level { get; set; }

	// Current XP total
	public int Xp { get; set; }

	// HP and MP Totals, Base and Effective.
	public float BaseHpTotal { get; set; }
	public float EffectiveHpTotal { get; set; }
	public float BaseMpTotal { get; set; }
	public float EffectiveMpTotal { get; set; }
	
	// HP and MP current amounts, ie result of (hp or mp) total - damage.
	public float HpRemaining { get; set; }
	public float MpRemaining { get; set; }

	// When created, this manages how many skill and spell points the character can select from
	public int PointPool { get; set; }

	// status effects
	public bool IsBlinded { get; set; }
	public bool IsPoisoned { get; set; }
	public bool IsWeakened { get; set; }
	
	// General status such as CoolingDown after an attack
	public string Status { get; set; }

	public bool IsCoolingDown { get; set; }

	public int XpMultiplier { get; set; }

	public bool BoundPrimary { get; set; }

	// Are they alive or dead?
	public bool IsDead { get; set; }

	/// <summary>
	/// Rebuilds every Effective value from its Base value, so it can be called repeatedly without
	/// stacking bonuses. Dexterity must be finished before AC, Vitality before HP and Intellect
	/// before MP, since those read the effective scores.
	/// </summary>
	public void CalculateEffectiveStats()
	{
		// Effective Strength
		this.EffectiveStrength = this.BaseStrength;
		if(this.EquipmentNecklace != null && this.EquipmentNecklace.Stat == "Strength"){
			this.EffectiveStrength += this.EquipmentNecklace.StatBonus;
		}
		if(this.EquipmentRing != null && this.EquipmentRing.Stat == "Strength"){
			this.EffectiveStrength += this.EquipmentRing.StatBonus;
		}
		// Stone bonuses come from party inventory, so every character gets the same stone bonus
		// whoever carries the stone.
		if(Party.Instance.HasItem("Itm_Stone_Strength")){
			this.EffectiveStrength += Party.Instance.GetItemStatBonus("Itm_Stone_Strength");
		}

		// Effective Dexterity
		this.EffectiveDexterity = this.BaseDexterity;
		if(this.EquipmentNecklace != null && this.EquipmentNecklace.Stat == "Dexterity"){
			this.EffectiveDexterity += this.EquipmentNecklace.StatBonus;
		}
		if(this.EquipmentRing != null && this.EquipmentRing.Stat == "Dexterity"){
			this.EffectiveDexterity += this.EquipmentRing.StatBonus;
		}
		if(Party.Instance.HasItem("Itm_Stone_Dexterity")){
			this.EffectiveDexterity += Party.Instance.GetItemStatBonus("Itm_Stone_Dexterity");
		}

		// Effective Vitality
		this.EffectiveVitality = this.BaseVitality;
		if(this.EquipmentNecklace != null && this.EquipmentNecklace.Stat == "Vitality"){
			this.EffectiveVitality += this.EquipmentNecklace.StatBonus;
		}
		if(this.EquipmentRing != null && this.EquipmentRing.Stat == "Vitality"){
			this.EffectiveVitality += this.EquipmentRing.StatBonus;
		}
		if(Party.Instance.HasItem("Itm_Stone_Vitality")){
			this.EffectiveVitality += Party.Instance.GetItemStatBonus("Itm_Stone_Vitality");
		}

		// Effective Intellect
		this.EffectiveIntellect = this.BaseIntellect;
		if(this.EquipmentNecklace != null && this.EquipmentNecklace.Stat == "Intellect"){
			this.EffectiveIntellect += this.EquipmentNecklace.StatBonus;
		}
		if(this.EquipmentRing != null && this.EquipmentRing.Stat == "Intellect"){
			this.EffectiveIntellect += this.EquipmentRing.StatBonus;
		}
		if(Party.Instance.HasItem("Itm_Stone_Intellect")){
			this.EffectiveIntellect += Party.Instance.GetItemStatBonus("Itm_Stone_Intellect");
		}

		// Effective AC
		this.EffectiveAc = this.BaseAc;
		// The Dexterity modifier is added, not subtracted, so higher EffectiveAc means better
		// protection. Negative modifiers are kept here, e.g. Dexterity 7 gives -2.
		this.EffectiveAc += Utility.GetAbilityModifier(this.EffectiveDexterity, false);
		if(this.EquipmentArmour != null){
			this.EffectiveAc += this.EquipmentArmour.Protection;
		}
		if(this.EquipmentShield != null){
			this.EffectiveAc += this.EquipmentShield.Protection;
		}

		// Effective Hp Total
		switch(this.Profession){
			case "Fighter":
				// Base Hp
				BaseHpTotal = Level > 1 ? 20 + (5 * (Level - 1)) : 20;
				break;
			case "Rogue":
				BaseHpTotal = Level > 1 ? 16 + (4 * (Level - 1)) : 16;
				break;
			case "Mage":
				BaseHpTotal = Level > 1 ? 12 + (3 * (Level - 1)) : 12;
				break;
		}
		EffectiveHpTotal = BaseHpTotal;
		// Vitality adds its modifier once per level, clamped at zero so low Vitality never lowers
		// HP.
		EffectiveHpTotal += Level * Utility.GetAbilityModifier(EffectiveVitality, true);
		int hpBonus = 0;
		if(this.EquipmentNecklace != null && this.EquipmentNecklace.Stat == "Health"){
			hpBonus += this.EquipmentNecklace.StatBonus;
		}
		if(this.EquipmentRing != null && this.EquipmentRing.Stat == "Health"){
			hpBonus += this.EquipmentRing.StatBonus;
		}
		if(Party.Instance.HasItem("Itm_Stone_Health")){
			hpBonus += Party.Instance.GetItemStatBonus("Itm_Stone_Health");
		}
		// The HP bonus is a percentage of the total after Vitality. Example: 40 HP with a 15 bonus
		// gives 40 * 15 / 100 = 6, then CeilToInt gives 6, for 46 total.
		if(hpBonus > 0){
			EffectiveHpTotal += Mathf.CeilToInt(EffectiveHpTotal * hpBonus / 100);
		}

		// Base Mp
		switch(this.Profession){
			case "Fighter":
				BaseMpTotal = 0;
				break;
			case "Rogue":
				BaseMpTotal = 0;
				break;
			case "Mage":
				BaseMpTotal = Global.MpBase * Level;
				break;
		}
		if(Profession == "Mage"){
			EffectiveMpTotal = BaseMpTotal;
			// Intellect adds its modifier once per level, clamped at zero like Vitality does for
			// HP.
			EffectiveMpTotal += Level * Utility.GetAbilityModifier(EffectiveIntellect, true);
			int mpBonus = 0;
			if(this.EquipmentNecklace != null && this.EquipmentNecklace.Stat == "Mana"){
				mpBonus += this.EquipmentNecklace.StatBonus;
			}
			if(this.EquipmentRing != null && this.EquipmentRing.Stat == "Mana"){
				mpBonus += this.EquipmentRing.StatBonus;
			}
			if(Party.Instance.HasItem("Itm_Stone_Mana")){
				mpBonus += Party.Instance.GetItemStatBonus("Itm_Stone_Mana");
			}
			if(mpBonus > 0){
				EffectiveMpTotal += Mathf.CeilToInt(EffectiveMpTotal * mpBonus / 100);
			}
		}
		else{
			EffectiveMpTotal = 0;
		}

		// XP multiplier
		XpMultiplier = Party.Instance.TotemCount;
		if(EquipmentNecklace != null && EquipmentNecklace.Stat == "XP"){
			XpMultiplier += EquipmentNecklace.StatBonus;
		}
		if(EquipmentRing != null && EquipmentRing.Stat == "XP"){
			XpMultiplier += EquipmentRing.StatBonus;
		}

		// Attacks Per Round && Tac0
		Thaco = Profession == "Fighter" ? 3 - Mathf.CeilToInt(Level / 2f) : 5 - Mathf.CeilToInt(Level / 2f);
		EffectiveThaco = Thaco;
	}

	/// <summary>
	/// Returns a percentage-style chance made of 5 points per modifier step. Rogues also add
	/// Dexterity. Negative modifiers are kept, so the result can be below zero.
	/// </summary>
	public int DetectionChance(){
		int detect;
		if(Profession == "Rogue"){
			detect = (Utility.GetAbilityModifier(EffectiveIntellect, false) * 5) + (Utility.GetAbilityModifier(EffectiveDexterity, false) * 5);
		}
		else{
			detect = Utility.GetAbilityModifier(EffectiveIntellect, false) * 5;
		}
		return detect;
	}

	/// <summary>
	/// The cost rises by one per character level. Example: a level 3 caster with expense 2 pays 5.
	/// </summary>
	public int GetSpellCost(int expense){
		return this.Level + expense;
	}

	/// <summary>
	/// Matches the first letter of Profession against the usability list, e.g. "Mage" matches "M"
	/// in "F,R,M". An empty Profession throws.
	/// </summary>
	public bool IsItemUsable(string itemUsability)
	{
		if(Utility.CommaDelimitedStringContains(itemUsability, Profession.Substring(0,1)))
			return true;
		return false; 
	}
}
