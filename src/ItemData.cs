/// <summary>
/// Item definition that is shared by inventory, equipment and stat calculations.
/// </summary>
public class ItemData {
	
	public string Caption { get; set; }
	public string Category { get; set; }
	public bool IsStackable { get; set; }
	public bool IsEquipped { get; set; }
	public string PrefabName { get; set; }
	public string UseableBy { get; set; } // comma delimited 'F,R,M' for Fighter, Rogue, Mage
	public int Protection { get; set; } // How much Ac it protects
	public string Description { get; set; }
	public string DamageDice { get; set; }
	public bool IsBlunt { get; set; }
	public string Effect { get; set; }
	public string Range { get; set; }
	/// <summary>
	/// Character compares this with exact case-sensitive strings, so any other spelling adds no
	/// bonus.
	/// </summary>
	public string Stat { get; set; } // Strength, Dexterity, Vitality, Intellect, Health, Mana, XP
	public int StatBonus { get; set; } // Bonus for equipment gear if equipped
	public int Value { get; set; }
}
