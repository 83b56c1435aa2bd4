using UnityEngine;

/// <summary>
/// Generic tooltip that will do the job of telling armour players can't use
/// </summary>
public class EquipArmourTooltip : MonoBehaviour
{
	/// <summary>
	/// NGUI sends OnTooltip while the pointer hovers this slot. ActiveItemIndex is -1 when nothing
	/// is held; any other value must index Party.Instance.Inventory, and _characterSheetIndex must
	/// index Party.Instance.Characters.
	/// </summary>
	void OnTooltip(bool show)
	{
		//Not holding an item so show default
		if (Player.Instance.ActiveItemIndex == -1)
		{
			//Nothing equiped so show default
			if (Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentArmour == null)
			{
				UITooltip.Show("Armour");
			}
			else
			{
				// In NGUI markup, [colour]text[-] tints a span and [-] restores the previous
				// colour, so each opened colour needs its own [-]. A Protection of 5 prints as
				// "+5".
				UITooltip.Show(string.Format("[{0}]{1}[-]\nProtection : [{2}]+{3}[-]\n\n[{4}]Click: Unequip[-]", 
				                             Global.Instance.ColorSecondary, 
				                             Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentArmour.Caption, 
				                             Global.Instance.ColorPositive, 
				                             Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentArmour.Protection,
				                             Global.Instance.ColorTutorial));
			}
		}
		//These pieces of equipment are not currently Applicable (they can't be equiped to anywhere) so show this tooltip
		else if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category != "Armour")
		{
			UITooltip.Show("Not Applicable");
		}
		//Armour can only be useable by certain character types
		else if (!Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].IsItemUsable(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].UseableBy))
		{
			UITooltip.Show(string.Format("Cannot Use [{0}]{1}[-]", 
			                             Global.Instance.ColorSecondary,
			                             Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption));
		}
		//Item currently equiped so show protection stat
		else if (Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentArmour != null)
		{
			//Added protection
			if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Protection >
			    Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentArmour.Protection)
			{	
				// The three checks cover higher, equal and lower. Held 4 against equipped 6 gives
				// "Protection -" in the negative colour.
				UITooltip.Show(string.Format("Protection [{0}]+[-]", Global.Instance.ColorPositive));
			}
			
			//Same protection
			if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Protection ==
			    Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentArmour.Protection)
			{
				UITooltip.Show("Protection ~");
			}
			
			//Removed protection
			if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Protection <
			    Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentArmour.Protection)
			{
				UITooltip.Show(string.Format("Protection [{0}]-[-]", Global.Instance.ColorNegative));
			}
		}

		//Nothing currently equiped so show positive protection
		else
		{
			// With the armour slot empty, any usable armour counts as a gain.
			UITooltip.Show(string.Format("Protection [{0}]+[-]", Global.Instance.ColorPositive));
		}
	}
}
