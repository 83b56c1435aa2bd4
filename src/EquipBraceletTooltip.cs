using UnityEngine;

/// <summary>
/// The bracelet slot reads the character's EquipmentRing and accepts only items whose Category is
/// "Ring".
/// </summary>
public class EquipBraceletTooltip : MonoBehaviour
{
	void OnTooltip(bool show)
	{
		//Not holding an item so show default
		if(Player.Instance.ActiveItemIndex == -1)
		{
			//Nothing equiped so show default
			if(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentRing == null)
			{
				UITooltip.Show("Bracelet");
			}
			else
			{
				UITooltip.Show(string.Format("[{0}]{1}[-]\n\n[{2}]Click: Unequip[-]", 
				                             Global.Instance.ColorSecondary,
				                             Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EquipmentRing.Caption,
				                             Global.Instance.ColorTutorial));
			}
		}
		//These pieces of equipment are not currently Applicable (they can't be equiped to anywhere) so show this tooltip
		else if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category != "Ring")
		{
			UITooltip.Show("Not Applicable");
		}
		//Bracelets can only be useable by certain character types
		else if (!Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].IsItemUsable(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].UseableBy))
		{
			// The category test runs first, so "Cannot Use" appears only for rings that
			// IsItemUsable rejects for this character.
			UITooltip.Show(string.Format("Cannot Use [{0}]{1}[-]", 
			                             Global.Instance.ColorSecondary,
			                             Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption));
		}
	}
}
