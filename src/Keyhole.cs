/*
 * Implements a lock opened by using the matching key as the active inventory item. With nothing
 * active, or once unlocked, a tap only reports the state. Items that are neither keys nor toolkits
 * get a refusal, and toolkits are told the lock cannot be picked. The right key is consumed and
 * the lock marked unlocked; one second later Unlock fires Targets and DeactivationTargets. Half a
 * second after that, EndCooldown clears the busy flag and interaction block set at the moment of
 * unlocking. The unlocked flag is persisted by GlobalId.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Recordable), typeof(BoxCollider))]
public class Keyhole : MonoBehaviour
{
	public List<string> DeactivationTargets = new List<string>();
	public string RequiredKey = string.Empty;
	public List<string> Targets = new List<string>();
	/// <summary>
	/// True means the keyhole is unlocked.
	/// </summary>
	private bool _isDeactivated;

#region Properties

	public Recordable MyRecordable { get; set; }
	public Transform MyTransform { get; set; }

#endregion // Properties

	// Called by: Code
	public void Deactivate()
	{
		// This toggles rather than sets, so two calls cancel out.
		_isDeactivated = !_isDeactivated;
	}

	public void Save()
	{
		// An unlocked keyhole writes its state, and so does one that wrote it before, so a relocked
		// keyhole overwrites the earlier saved true.
		if (_isDeactivated || SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)))
			SaveLoad.Instance.SaveBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId), _isDeactivated, string.Empty);
	}

	// Called by: Engine
	void Awake()
	{
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
	}

	// Called by: Code
	void EndCooldown()
	{
		MyRecordable.IsBusy = false;
		// This uses the same "Keyhole" tag passed to BlockInteraction when the key was used.
		Global.Instance.UnblockInteraction("Keyhole");
	}

	// Called by: Engine
	void OnTap(TapGesture gesture)
	{
		if (!Player.Instance.IsMoving)
		{
			if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance && Global.Instance.IsInteractionEnabled())
			{
				if (UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root") // Only if we're not tapping the UI.
				{
					// An ActiveItemIndex of -1 means no inventory item is held.
					if (Player.Instance.ActiveItemIndex == -1)
					{
						if (_isDeactivated)
							Location.Instance.Feedback.Add(string.Format("The [{0}]Keyhole[-] is unlocked.", Global.Instance.ColorSecondary));
						else
							Location.Instance.Feedback.Add(string.Format("The [{0}]Keyhole[-] is locked.", Global.Instance.ColorSecondary));
					}
					else // Click w/ active item
					{
						if (_isDeactivated) // Already unlocked
						{
							Location.Instance.Feedback.Add(string.Format("The [{0}]Keyhole[-] is unlocked.", Global.Instance.ColorSecondary));
						}
						else
						{
							// A toolkit is any item whose Caption contains "Toolkit", and only
							// keys or toolkits get past this check.
							if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category != "Key" && !Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption.Contains("Toolkit")) // Neither key nor lockpick toolkit
							{
								Location.Instance.Feedback.Add(string.Format("That's not going to work."));
							}
							else
							{
								if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category == "Key")
								{
									// PrefabName is the pickup's object name, so RequiredKey must
									// equal the key prefab's name.
									if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].PrefabName == RequiredKey)
									{
										MyRecordable.IsBusy = true;
										Global.Instance.BlockInteraction("Keyhole");
										SoundManager.PlaySFX("KeyUnlock", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
										Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] unlocked the [{1}]Keyhole[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
										// The lock is marked unlocked at once, so a tap during the
										// one-second wait reports it unlocked instead of using a
										// key again.
										_isDeactivated = true;
										Invoke("Unlock", 1.0f);
										// The removal comes after every read through
										// ActiveItemIndex in this branch, and the cursor for the
										// held key is then cleared.
										Party.Instance.Inventory.RemoveAt(Player.Instance.ActiveItemIndex);
										DragCursor.Instance.ClearCursor();
									}
									else
									{
										SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
										Location.Instance.Feedback.Add(string.Format("That [{0}]Key[-] doesn't fit the [{1}]Keyhole[-].", Global.Instance.ColorSecondary, Global.Instance.ColorSecondary));
									}
								}
								else if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption.Contains("Toolkit"))
								{
									Location.Instance.Feedback.Add(string.Format("This [{0}]Keyhole[-] cannot be picked.", Global.Instance.ColorSecondary));
								}
							}					
						}
					}
				}
			}
		}
	}

	// Called by: Engine
	void Start()
	{
		// A keyhole with no saved entry starts locked.
		if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)))
			_isDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId));
		else
			_isDeactivated = false;
	}

	// Called by: Code
	void Unlock()
	{
		// This runs one second after the key is used, and EndCooldown follows half a second later,
		// so interaction stays blocked for about 1.5 seconds.
		StartCoroutine(Location.Instance.ActionTargets(Targets, 0.0f));
		StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0.0f));
		Invoke("EndCooldown", 0.5f);
	}
}
