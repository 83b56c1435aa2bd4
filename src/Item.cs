using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Item : MonoBehaviour
{
	public string Caption;
	public string Category;
	public string DamageDice;
	public string Description;
	public string Effect;
	public bool IsBlunt;
	public bool IsStackable;
	public int Protection;
	public string Range = "Short";
	public string Stat;
	public int StatBonus;
	public bool UseAn;
	public string UseableBy = "F,R,M";
	public int Value;

#region Properties

	/// <summary>
	/// True only between a drag start accepted within range and its end; the end branch ignores
	/// drags that started out of range.
	/// </summary>
	public bool IsBeingDragged { get; set; }
	public bool IsDeactivated { get; set; }
	public BoxCollider MyCollider { get; set; }
	public Transform MyTransform { get; set; }
	private Renderer _myRenderer { get; set; }

#endregion // Properties

	// Called by: Engine
	void Awake()
	{
		MyTransform = transform;
		MyCollider = GetComponent<BoxCollider>();
		_myRenderer = GetComponent<Renderer>();
	}

	// Called by: Engine
	void OnDrag(DragGesture gesture)
	{
		if (!IsDeactivated)
		{
			if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance && Global.Instance.IsInteractionEnabled())
			{
				if (UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root")	// Only if we're not tapping the UI.
				{
					// OnDropCharacterPortraitIndex is reset to -1 here so a stale drop from an
					// earlier drag is not taken as a target.
					if (gesture.Phase == ContinuousGesturePhase.Started)
					{
						InterfaceResponse.Instance.OnDropCharacterPortraitIndex = -1;
						// The world model is hidden while the cursor shows the item; every failure
						// path below must re-enable it.
						_myRenderer.enabled = false;
						DragCursor.Instance.SetCursor(string.Format("{0}_Trans", gameObject.name));
						IsBeingDragged = true;
					}
				}
			}

			if (gesture.Phase == ContinuousGesturePhase.Ended)
			{
				if (IsBeingDragged)
				{
					IsBeingDragged = false;
					UITooltip.Hide();
					if (InterfaceResponse.Instance.OnDropCharacterPortraitIndex == -1)
						_myRenderer.enabled = true; // Didn't get dropped on a party member.
					else
					{
#region Inventory Full
						// If inventory is full and this item isn't stackable and it can't be stacked, fail the operation.
						if (Party.Instance.IsInventoryFull() && (!IsStackable || !Party.Instance.HasItem(name)))
						{
							SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position);
							Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] cannot carry any more items!", Global.Instance.ColorPrimary));
							_myRenderer.enabled = true;
						}
						else
						{
#endregion // Inventory Full

							// Otherwise, succeed.
							if (Party.Instance.Characters[InterfaceResponse.Instance.OnDropCharacterPortraitIndex].IsPresentInParty == true)
							{	
								Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] picked up {1} [{2}]{3}[-].", Global.Instance.ColorPrimary, UseAn == true ? "an" : "a", Global.Instance.ColorSecondary, Caption));

								if (MyTransform.parent != null)
									MyTransform.parent.SendMessage("SpawnTaken", "Item", SendMessageOptions.DontRequireReceiver);

								ItemData newItemData = new ItemData();
								newItemData.Caption = Caption;
								newItemData.Category = Category;
								newItemData.DamageDice = DamageDice;
								newItemData.Description = Description;
								newItemData.Effect = Effect;
								newItemData.IsBlunt = IsBlunt;
								newItemData.IsEquipped = false;
								newItemData.IsStackable = IsStackable;
								// PrefabName is taken from the object name, which ItemSpawner sets
								// to the resource name so it can be reloaded and matched against
								// keyholes.
								newItemData.PrefabName = name;
								newItemData.Protection = Protection;
								newItemData.Range = Range;
								newItemData.Stat = Stat;
								newItemData.StatBonus = StatBonus;
								newItemData.UseableBy = UseableBy;
								newItemData.Value = Value;							
								// The spawner is told before the item is added so it is marked
								// taken even if later effects fail.
								Party.Instance.Inventory.Add(newItemData);
	
								// If the item is a Xorb, briefly spawn a particle effect on the Player and recalculate the party's stats.
								if (Caption.Contains("Xorb"))
								{
									Transform stoneEffect = Instantiate(Resources.Load(string.Format("Effects/Effect_Stone_{0}", Stat), typeof(Transform)), Player.Instance.MyTransform.position, Quaternion.identity) as Transform;
									stoneEffect.eulerAngles = new Vector3(-90.0f, 0.0f, 0.0f);
									stoneEffect.position = new Vector3(Player.Instance.MyTransform.position.x, 0.01f, Player.Instance.MyTransform.position.z); // Anything other than a really tiny number though, and it messes up the Player's reflection on the ground.
									stoneEffect.parent = Player.Instance.MyTransform;
									SoundManager.PlaySFX("Stone", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position);
									// Stat bonuses of carried stones apply at once, so stats are
									// recalculated after the inventory change.
									Party.Instance.RecalcAllCharacterEffectiveStats();
								}
								else
								{
									SoundManager.PlaySFX("TakeItem", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position);									
								}

								// If it's a potion adjust the counts in the dialog boxes for potions, if they're up.
								if (Caption.Contains("Potion"))
								{
									// An empty shortcut label means the dialog is closed; only
									// visible counts are refreshed.
									if (InterfaceResponse.Instance.LabelHealthPotionShortcutCount.text.Length > 0)
										InterfaceResponse.Instance.LabelHealthPotionShortcutCount.text = string.Format("{0}", Party.Instance.CountItemByCaption("Potion Of Health"));
									if (InterfaceResponse.Instance.LabelManaPotionShortcutCount.text.Length > 0)
										InterfaceResponse.Instance.LabelManaPotionShortcutCount.text = string.Format("{0}", Party.Instance.CountItemByCaption("Potion Of Mana"));
								}

								// On lantern pickup, bring up the tutorial.
								if (Category == "Lantern")
									Location.Instance.ShowNarration("Press the Lantern icon to toggle the Lantern on and off.", true);

								Destroy(gameObject);
							}
							else
								_myRenderer.enabled = true; // Dropped on an absent party member.
						}			
					}
					// Runs for every drag end that had started, including failures.
					DragCursor.Instance.ClearCursor();
				}
			}
		}
	}

	// Called by: Engine
	void OnTap(TapGesture gesture)
	{
		if (!Player.Instance.IsMoving)
		{
			if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance && Global.Instance.IsInteractionEnabled())
			{
				if (UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root")	// Only if we're not tapping the UI.
				{
					if (!IsDeactivated)
					{
						Location.Instance.Feedback.Add(string.Format("It's {0} [{1}]{2}[-].", UseAn == true ? "an" : "a", Global.Instance.ColorSecondary, Caption));
					}
				}
			}
		}
	}
}
