using UnityEngine;

/// <summary>
/// Same flow as the other slot tooltips: the slot name when empty-handed, "Not Applicable" for
/// other categories, and "Cannot Use" for necklaces this character can't use.
/// </summary>
public class EquipNecklaceTooltip : MonoBehaviour
{
	void OnTooltip(bool show)
	{
		//Not holding an item so show default
		if(Player.Instance.ActiveItemIndex == -1)
		{
			//Nothing equiped so show default
			if(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentNecklace == null)
			{
				UITooltip.Show("Necklace");
			}
			else
			{
				// Necklaces have no stat line, so only the caption and the unequip hint are shown.
				UITooltip.Show(string.Format("[{0}]{1}[-]\n\n[{2}]Click: Unequip[-]", 
				                             Global.Instance.ColorSecondary,
				                             Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentNecklace.Caption,
				                             Global.Instance.ColorTutorial));
			}
		}
		//These pieces of equipment are not currently Applicable (they can't be equiped to anywhere) so show this tooltip
		else if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category != "Necklace")
		{
			UITooltip.Show("Not Applicable");
		}
		//Necklaces can only be useable by certain character types
		else if (!Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].IsItemUsable(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].UseableBy))
		{
			UITooltip.Show(string.Format("Cannot Use [{0}]{1}[-]", 
			                             Global.Instance.ColorSecondary,
			                             Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption));
		}
	}
}
