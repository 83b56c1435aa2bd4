/*
 * Animates a sliding door between a closed height (y 0.5) and an open height (y 1.35) with named
 * iTween moves, and persists its open and actioned flags. Action toggles the door, or reverses it
 * mid-move by stopping the named tween. _state tracks idle, opening and closing. PreAction and
 * PostAction are iTween callbacks that mark the Recordable busy. When a door finishes opening,
 * PostAction checks every door sharing its SetId and fires the shared Targets once when all are
 * open.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(Recordable), typeof(BoxCollider))]
public class Door : MonoBehaviour {
	public bool DoesNotSaveState;

	public List<string> Targets = new List<string>();

	public bool IsDmDoor;

	public bool IsTotemDoor;

	public int SetId;

	public bool StartsOpen;
	
	/// <summary>
	/// Flips as soon as a move starts, not when it ends, so during "opening" it is already true.
	/// </summary>
	public bool IsOpen {
		get;
		set;
	}
	
	public Recordable MyRecordable {
		get;
		set;
	}

	public Transform MyTransform {
		get;
		set;
	}
	
	/// <summary>
	/// Shared by every door of a set once the set fires, so the set's Targets and XP are granted
	/// only once.
	/// </summary>
	private bool IsActioned {
		get;
		set;
	}
	
	private GameObject _myGameObject;
	
	private string _state;
	
	/// <summary>
	/// Mid-move, the named tween is stopped and the direction reversed. Because IsOpen already
	/// holds the target state, Close during "opening" passes its IsOpen check and Open during
	/// "closing" does too.
	/// </summary>
	public void Action() {
		if (_state == "idle") {
			if (IsOpen) {
				Close(false);
			}
			else {
				Open(false);
			}
		}
		else {
			iTween.StopByName(_myGameObject, MyRecordable.GlobalId);

			if (_state == "opening") {
				Close(false);
			}
			else {
				Open(false);
			}
		}
	}
	
	/// <summary>
	/// With DoesNotSaveState set nothing is written, and Start falls back to StartsOpen.
	/// </summary>
	public void Save() {
		if (!DoesNotSaveState) {
			SaveLoad.Instance.SaveBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "IsOpen"), IsOpen, string.Empty);
			SaveLoad.Instance.SaveBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "IsActioned"), IsActioned, string.Empty);
		}
	}
	
	#region Utility Methods
	
	void Awake() {
		_myGameObject = gameObject;
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
	}
	
	void Close(bool silent) {
		if (IsOpen) {
			_state = "closing";
			
			if (silent) {
				// A silent close is an instant, unnamed move with no callbacks, so it produces no
				// sound, feedback or busy state.
				iTween.MoveTo(gameObject, iTween.Hash("y", 0.5f, "time", 0f));
			}
			else {
				// Closing sound plays only within Global.AudioOcclusionLong of the player.
				if (Vector3.Distance(Player.Instance.MyTransform.position, MyTransform.position) <= Global.AudioOcclusionLong) {
					SoundManager.PlaySFX("Door", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
				}
				
				Location.Instance.Feedback.Add(string.Format("A [{0}]{1}[-] closed.", Global.Instance.ColorSecondary, (IsTotemDoor ? "Statue Door" : "Door")));

				// The tween is named with the GlobalId so that Action can stop it with
				// iTween.StopByName.
				iTween.MoveTo(gameObject, iTween.Hash("name", MyRecordable.GlobalId, "y", 0.5f, "time", 3f, "onstart", "PreAction", "onstarttarget", gameObject, "oncomplete", "PostAction", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeInOutQuad));
			}
			
			IsOpen = false;
		}
	}
	
	void Open(bool silent) {
		if (!IsOpen) {
			_state = "opening";
			
			if (silent) {
				iTween.MoveTo(gameObject, iTween.Hash("y", 1.35f, "time", 0f));
			}
			else {
				if (IsDmDoor) {
					// DM doors play their own sound regardless of distance; ordinary doors only
					// within range.
					SoundManager.PlaySFX("DM_Door", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
				}
				else if (Vector3.Distance(Player.Instance.MyTransform.position, MyTransform.position) <= Global.AudioOcclusionLong) {
					SoundManager.PlaySFX("Door", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
				}
				
				Location.Instance.Feedback.Add(string.Format("A [{0}]{1}[-] opened.", Global.Instance.ColorSecondary, (IsTotemDoor ? "Statue Door" : "Door")));

				iTween.MoveTo(gameObject, iTween.Hash("name", MyRecordable.GlobalId, "y", 1.35f, "time", 3f, "onstart", "PreAction", "onstarttarget", gameObject, "oncomplete", "PostAction", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeInOutQuad));
			}
			
			IsOpen = true;
		}
	}
	
	private void PostAction() {
		MyRecordable.IsBusy = false;
		
		// Only a completed opening can fire the set, and only when Targets exist and the set has
		// not fired yet.
		if (_state == "opening" && Targets.Count > 0 && !IsActioned) {
			bool opened = true;
		
			// Scans every door in the location; a single closed member of the same SetId blocks
			// the reward.
			foreach(Door d in Location.Instance.Doors) {
				if (d.SetId == SetId && d.IsOpen == false) {
					opened = false;
					break;
				}
			}
			
			if (opened) {
				IsActioned = true;
			
				StartCoroutine(Location.Instance.ActionTargets(Targets, 0));
				
				Party.Instance.AwardXp(50, true, -1);
				
				foreach(Door d in Location.Instance.Doors) {
					if (d.SetId == SetId) {
						d.IsActioned = true;
					}
				}
			}
		}
		
		_state = "idle";
	}
	
	/// <summary>
	/// Runs at tween start; PostAction clears the busy flag again.
	/// </summary>
	private void PreAction() {
		MyRecordable.IsBusy = true;
	}
	
	private void Start() {
		// The open state is restored only when saving is enabled, but IsActioned below is restored
		// whenever its key exists.
		if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "IsOpen")) && !DoesNotSaveState) {
			IsOpen = SaveLoad.Instance.LoadBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "IsOpen"));
		}
		else {
			IsOpen = StartsOpen;
		}
		
		if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "IsActioned"))) {
			IsActioned = SaveLoad.Instance.LoadBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "IsActioned"));
		}
		else {
			IsActioned = false;
		}

		// IsOpen is cleared first because Open returns early on an open door; Open(true) then
		// snaps it to the open height silently. _state is set to idle afterwards, overriding the
		// "opening" that Open leaves behind.
		if (IsOpen) {
			IsOpen = false;
			Open(true);
		}
		
		_state = "idle";
	}
	
	#endregion
}
