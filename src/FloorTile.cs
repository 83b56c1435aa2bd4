/*
 * Tapping a floor tile drops the player's active inventory item onto it. The item prefab is
 * spawned near the tile, the item is removed from the inventory and the drag cursor is cleared,
 * unless the tile forbids drops.
 */
using System;

using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class FloorTile : MonoBehaviour {
	public bool PreventDrops;
	
	public BoxCollider MyCollider {
		get;
		set;
	}
	
	public Transform MyTransform {
		get;
		set;
	}
	
	/// <summary>
	/// Does nothing when ActiveItemIndex is -1. On a no-drop tile it plays "Negative" and keeps the
	/// item.
	/// </summary>
	public void DropActiveItem() {
		if (Player.Instance.ActiveItemIndex != -1) {
			if (PreventDrops) {
				SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position);
			}
			else {
				// Loads the prefab from Resources at "Items/<PrefabName>" and names the instance
				// after it.
				Transform item = Instantiate(Resources.Load(string.Format("Items/{0}", Party.Instance.Inventory[Player.Instance.ActiveItemIndex].PrefabName), typeof(Transform))) as Transform;
				item.name = Party.Instance.Inventory[Player.Instance.ActiveItemIndex].PrefabName;
				
				float startX;
				float startZ;
				
				// One axis gets an offset of 0.2 to 0.35 and the other 0 to 0.1, each with a
				// random sign, so the item lands off-center along one axis. The y rotation is
				// random.
				if (Utility.FiftyFifty()) {
					startX = Utility.FiftyFifty() ? UnityEngine.Random.Range(0.2f, 0.35f) : UnityEngine.Random.Range(-0.2f, -0.35f);
					startZ = Utility.FiftyFifty() ? UnityEngine.Random.Range(0.0f, 0.1f) : UnityEngine.Random.Range(-0.0f, -0.1f);
				}
				else {
					startX = Utility.FiftyFifty() ? UnityEngine.Random.Range(0.0f, 0.1f) : UnityEngine.Random.Range(-0.0f, -0.1f);
					startZ = Utility.FiftyFifty() ? UnityEngine.Random.Range(0.2f, 0.35f) : UnityEngine.Random.Range(-0.2f, -0.35f);
				}
			
				item.position = new Vector3(MyTransform.position.x + startX, 0, MyTransform.position.z + startZ);
				item.eulerAngles = new Vector3(MyTransform.eulerAngles.x, UnityEngine.Random.Range(0f, 360f), MyTransform.eulerAngles.z);
				
				SoundManager.PlaySFX("PutDown", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
				
				// The caption is read before RemoveAt below, since removal shifts the entry at
				// ActiveItemIndex.
				Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] put down a [{1}]{2}[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary, Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption));
				
				Party.Instance.Inventory.RemoveAt(Player.Instance.ActiveItemIndex);
				
				DragCursor.Instance.ClearCursor();
			}
		}
	}
	
	void Awake() {
		MyTransform = transform;
		MyCollider = GetComponent<BoxCollider>();
	}
	
	void OnTap(TapGesture gesture) {
		// A pending double-click marker swallows this tap: it is cleared and nothing is dropped.
		if (InterfaceResponse.Instance.DoubleClickObject.Length > 0) {
			InterfaceResponse.Instance.DoubleClickObject = string.Empty;
		}
		else if (!Player.Instance.IsMoving) {
			// Dropping needs a stationary player, a hit within Global.TouchDistance, interaction
			// enabled, and no UI element hovered other than the UI Root.
			if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance && Global.Instance.IsInteractionEnabled()) {
				if (UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root") {
					DropActiveItem();
				}
			}
		}
	}
}
