using UnityEngine;

/// <summary>
/// Responsible for displaying a huge array of data on the equips while showing equipment stats. Difficult piece of code to keep track of
/// </summary>
public class EquipSecondaryTooltip : MonoBehaviour
{
	/// <summary>
	/// Wands are told apart by the text "Wand" in Caption, using a case-sensitive ordinal match,
	/// not by their category. A wand has no damage to show or compare.
	/// </summary>
	void OnTooltip(bool show)
	{
		//Not holding an item so show default
		if (Player.Instance.ActiveItemIndex == -1)
		{
			//Nothing equiped so show default
			if (Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentSecondary == null)
			{
				UITooltip.Show("Secondary");
			}
			else if (Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentSecondary.Caption.Contains("Wand"))
			{
				// An equipped wand shows only its caption and the unequip hint, with no damage
				// line.
				UITooltip.Show(string.Format("[{0}]{1}[-]\n\n[{2}]Click: Unequip[-]", 
				                             Global.Instance.ColorSecondary,
				                             Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentSecondary.Caption,
				                             Global.Instance.ColorTutorial));
			}
			else
			{
				UITooltip.Show(string.Format("[{0}]{1}[-]\nDamage : [{2}]{3}[-]\n\n[{4}]Click: Unequip[-]", 
				                             Global.Instance.ColorSecondary, 
				                             Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentSecondary.Caption, 
				                             Global.Instance.ColorPositive, 
				                             Utility.DiceTranslate(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentSecondary.DamageDice, 1),
				                             Global.Instance.ColorTutorial));
			}
		}
		//These pieces of equipment are not currently Applicable (they can't be equiped to anywhere) so show this tooltip
		//Inventory item is not a secondary weapon
		else if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category != "Secondary")
		{
			// Unlike the primary slot, only the Secondary category is accepted here, and there is
			// no profession check.
			UITooltip.Show("Not Applicable");
		}
		//Weapon is not useable by this character so show this tooltip
		else if (!Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].IsItemUsable(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].UseableBy))
		{
			//<Item> is not applicable because it is not useable by <character>
			UITooltip.Show(string.Format("Cannot Use [{0}]{1}[-]", 
			                             Global.Instance.ColorSecondary,
			                             Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption));
		}
		//Secondary weapons
		else if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category == "Secondary")
		{
			//Secondary IS equiped
			if (Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentSecondary != null)
			{
				//If the core secondary weapon is a wand, ignore this for showing loot stats, there are none to show
				if (!Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentSecondary.Caption.Contains("Wand"))
				{
					
					//To variables will be two text sculptures holding the arrows and what not
					string minText = string.Empty;
					// Damage is compared only when the equipped secondary is not a wand. With a
					// wand equipped, this branch shows no stat line.
					string maxText = string.Empty;
					
					//Check the minumun of both weapons and arrow accordingly
					if (Utility.WeaponDamageMin(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].DamageDice) < 
					    Utility.WeaponDamageMin(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentSecondary.DamageDice))
					{
						// Held min 1 and max 4 against equipped min 1 and max 6 reads "Min ~ / Max
						// -".
						minText = string.Format("[{0}]-[-]", Global.Instance.ColorNegative);
					}
					
					//Are equal
					else if (Utility.WeaponDamageMin(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].DamageDice) == 
					         Utility.WeaponDamageMin(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentSecondary.DamageDice))
					{
						minText = "~";
					}
					
					//Is more
					else if (Utility.WeaponDamageMin(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].DamageDice) >
					         Utility.WeaponDamageMin(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentSecondary.DamageDice))
					{
						minText = string.Format("[{0}]+[-]", Global.Instance.ColorPositive);
					}
					
					//Check the maximum of both weapons and arrow accordingly
					if (Utility.WeaponDamageMax(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].DamageDice) < 
					    Utility.WeaponDamageMax(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentSecondary.DamageDice))
					{
						maxText = string.Format("[{0}]-[-]", Global.Instance.ColorNegative);
					}
					//Are equal
					else if (Utility.WeaponDamageMax(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].DamageDice) == 
					         Utility.WeaponDamageMax(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentSecondary.DamageDice))
					{
						maxText = "~";
					}
					//Is more
					else if (Utility.WeaponDamageMax(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].DamageDice) >
					         Utility.WeaponDamageMax(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentSecondary.DamageDice))
					{
						maxText = string.Format("[{0}]+[-]", Global.Instance.ColorPositive);
					}
					
					//Show tootlip
					UITooltip.Show(string.Format("Min {0} / Max {1}", minText, maxText));
				}
			}
			//Else no secondary is equiped, so every stat is a gain
			else
			{
				//Held item is a wand, so don't show tooltip stats for it
				if (!Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption.Contains("Wand"))
				{
					// With no secondary equipped, a non-wand item gains on both ends. A held wand
					// gets no stat line.
					UITooltip.Show(string.Format("Min [{0}]+[-] / Max [{1}]+[-]", Global.Instance.ColorPositive, Global.Instance.ColorPositive));
				}
			}
		}
	}
}
