using UnityEngine;

/// <summary>
/// Tooltip hook for an inventory slot that points to its item by index.
/// </summary>
public class InventoryItem : MonoBehaviour {

	// lets item functions know the inventory index of the item they are consuming, equipping, etc
	public int InventoryIndex { get; set; }

	// Done on hover over
	private void OnTooltip(bool show)
	{
		InterfaceResponse.Instance.InventoryItemHoverOver(InventoryIndex);
	}
}
