using UnityEngine;

/// <summary>
/// Mirrors the armour slot, but reads EquipmentShield and accepts only the "Shield" category.
/// </summary>
public class EquipShieldTooltip : MonoBehaviour
{
	void OnTooltip(bool show)
	{
		//Not holding an item so show default
		if(Player.Instance.ActiveItemIndex == -1)
		{
			//Nothing equiped so show default
			if(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentShield == null)
			{
				UITooltip.Show("Shield");
			}
			else
			{
				// Protection is printed after a literal "+", so 3 shows as "+3".
				UITooltip.Show(string.Format("[{0}]{1}[-]\nProtection : [{2}]+{3}[-]\n\n[{4}]Click: Unequip[-]", 
				                             Global.Instance.ColorSecondary,
				                             Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentShield.Caption,
				                             Global.Instance.ColorPositive,
				                             Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentShield.Protection,
				                             Global.Instance.ColorTutorial));
			}
		}
		//These pieces of equipment are not currently Applicable (they can't be equiped to anywhere) so show this tooltip
		else if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category != "Shield")
		{
			UITooltip.Show("Not Applicable");
		}
		//Shields can only be useable by certain character types
		else if (!Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].IsItemUsable(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].UseableBy))
		{
			// Usability is tested only after the category test, so other item kinds never show
			// "Cannot Use" here.
			UITooltip.Show(string.Format("Cannot Use [{0}]{1}[-]", 
			                             Global.Instance.ColorSecondary,
			                             Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption));
		}
		//Item currently equiped so show protection stat
		else if (Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentShield != null)
		{
			//Added protection
			if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Protection >
			    Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentShield.Protection)
			{	
				// Held 5 against equipped 5 matches only the equality check and reads "Protection
				// ~".
				UITooltip.Show(string.Format("Protection [{0}]+[-]", Global.Instance.ColorPositive));
			}
			
			//Same protection
			if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Protection ==
			    Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentShield.Protection)
			{
				UITooltip.Show("Protection ~");
			}
			
			//Removed protection
			if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Protection <
			    Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentShield.Protection)
			{
				UITooltip.Show(string.Format("Protection [{0}]-[-]", Global.Instance.ColorNegative));
			}
		}
		//Nothing currently equiped so show positive protection
		else
		{
			// With the shield slot empty, any usable shield is shown as a protection gain.
			UITooltip.Show(string.Format("Protection [{0}]+[-]", Global.Instance.ColorPositive));
		}
	}
}
