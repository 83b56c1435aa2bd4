using UnityEngine;

/// <summary>
/// Responsible for displaying a huge array of data on the equips while showing equipment stats. Difficult piece of code to keep track of
/// </summary>
public class EquipPrimaryTooltip : MonoBehaviour
{
	/// <summary>
	/// This slot accepts both the Primary and Secondary categories, but a Secondary item passes
	/// only for a Mage. The checks run in order: category, then usability, then the Mage rule.
	/// </summary>
	void OnTooltip(bool show)
	{
		//Not holding an item so show default
		if (Player.Instance.ActiveItemIndex == -1)
		{
			//Nothing equiped so show default
			if (Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentPrimary == null)
			{
				UITooltip.Show("Primary");
			}
			else
			{
				// The damage line shows the equipped weapon's DamageDice as rendered by
				// Utility.DiceTranslate.
				UITooltip.Show(string.Format("[{0}]{1}[-]\nDamage : [{2}]{3}[-]\n\n[{4}]Click: Unequip[-]", 
				                             Global.Instance.ColorSecondary, 
				                             Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentPrimary.Caption, 
				                             Global.Instance.ColorPositive, 
				                             Utility.DiceTranslate(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentPrimary.DamageDice, 1),
				                             Global.Instance.ColorTutorial));
			}
		}
		//These pieces of equipment are not currently Applicable (they can't be equiped to anywhere) so show this tooltip
		else if (!Utility.CommaDelimitedStringContains("Primary,Secondary", Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category))
		{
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
		//Only mages can put secondary weapons in this slot
		else if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category == "Secondary" &&
		         Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].Profession != "Mage")
		{
			// This is reached only by a usable Secondary item held over a non-Mage's primary slot.
			UITooltip.Show("Not Applicable");
		}

		//Primary weapons
		else if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category == "Primary")
		{
			//Primary armed so compare against it
			if (Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentPrimary != null)
			{
				//To variables will be two text sculptures holding the arrows and what not
				string minText = string.Empty;
				// Min and max are compared separately and can disagree. Held min 2 and max 8
				// against equipped min 3 and max 6 gives "Min - / Max +".
				string maxText = string.Empty;

				//Check the minumun of both weapons and arrow accordingly
				if (Utility.WeaponDamageMin(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].DamageDice) < 
				    Utility.WeaponDamageMin(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentPrimary.DamageDice))
				{
					// Each chain sets its text to one of "-", "~" or "+", with the minus and plus
					// in the negative and positive colours.
					minText = string.Format("[{0}]-[-]", Global.Instance.ColorNegative);
				}

				//Are equal
				else if (Utility.WeaponDamageMin(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].DamageDice) == 
				         Utility.WeaponDamageMin(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentPrimary.DamageDice))
				{
					minText = "~";
				}

				//Is more
				else if (Utility.WeaponDamageMin(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].DamageDice) >
				         Utility.WeaponDamageMin(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentPrimary.DamageDice))
				{
					minText = string.Format("[{0}]+[-]", Global.Instance.ColorPositive);
				}

				//Check the maximum of both weapons and arrow accordingly
				if (Utility.WeaponDamageMax(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].DamageDice) < 
				    Utility.WeaponDamageMax(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentPrimary.DamageDice))
				{
					maxText = string.Format("[{0}]-[-]", Global.Instance.ColorNegative);
				}
				//Are equal
				else if (Utility.WeaponDamageMax(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].DamageDice) == 
				         Utility.WeaponDamageMax(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentPrimary.DamageDice))
				{
					maxText = "~";
				}
				//Is more
				else if (Utility.WeaponDamageMax(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].DamageDice) >
				         Utility.WeaponDamageMax(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentPrimary.DamageDice))
				{
					maxText = string.Format("[{0}]+[-]", Global.Instance.ColorPositive);
				}

				//Show tootlip
				UITooltip.Show(string.Format("Min {0} / Max {1}", minText, maxText));
			}
			else
			{
				// With no primary equipped, both ends of the damage range count as gains.
				UITooltip.Show(string.Format("Min [{0}]+[-] / Max [{1}]+[-]", Global.Instance.ColorPositive, Global.Instance.ColorPositive));
			}
		}
	}
}
