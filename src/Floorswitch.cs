/*
 * A pressure plate that toggles on both trigger enter and trigger exit, sinking to y -0.02 when on
 * and rising to y 0 when off. Pressing always fires Targets and DeactivationTargets after 0.5 s;
 * releasing does so only for toggle switches. Each firing blocks "Floorswitch" interaction and
 * marks the Recordable busy for one second. The on and deactivated flags persist through Save and
 * are restored in Start.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(Recordable), typeof(CapsuleCollider))]
public class Floorswitch : MonoBehaviour {
	public List<string> DeactivationTargets = new List<string>();

	public Block ActiveBlock {
		get;
		set;
	}
	
	public bool IsOneShot;
	
	public bool IsToggle;
	
	public List<string> Targets = new List<string>();

	public Collider MyCollider {
		get;
		set;
	}

	public GameObject MyGameObject {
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
	
	private bool _isDeactivated;
	
	private bool _isOn;
	
	#region Interaction Methods
	
	/// <summary>
	/// Nothing happens while a Block rests on the switch. A one-shot switch is deactivated before
	/// toggling, so later trigger events are ignored.
	/// </summary>
	public void Action() {
		if (ActiveBlock == null) {
			if (IsOneShot) {
				_isDeactivated = true;
			}
			
			if (_isOn) {
				TurnOff();
			}
			else {
				TurnOn(true);
			}
		}
	}
	
	/// <summary>
	/// Inverts the flag rather than setting it, so calling it twice re-enables the switch.
	/// </summary>
	public void Deactivate() {
		_isDeactivated = !_isDeactivated;
	}
	
	public void Save() {
		SaveLoad.Instance.SaveBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "_isOn"), _isOn, string.Empty);

		// _isDeactivated is written when true, or when a key already exists. This lets a
		// re-enabled switch overwrite an earlier saved true with false.
		if (_isDeactivated || SaveLoad.Instance.KeyExistsBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "_isDeactivated"))) {
			SaveLoad.Instance.SaveBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "_isDeactivated"), _isDeactivated, string.Empty);
		}
	}
	
	#endregion
	
	#region Utility Methods
	
	private void Awake() {
		MyGameObject = gameObject;
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
		MyCollider = GetComponent<CapsuleCollider>();
	}
	
	/// <summary>
	/// Ends the one-second cooldown started by TurnOn or TurnOff.
	/// </summary>
	private void EndCooldown() {
		MyRecordable.IsBusy = false;
		Global.Instance.UnblockInteraction("Floorswitch");
	}
	
	private void OnTriggerEnter(Collider other) {
		if (!_isDeactivated) {
			Action();
		}
	}
	
	/// <summary>
	/// Exit also calls Action, so stepping off flips the switch back.
	/// </summary>
	private void OnTriggerExit(Collider other) {
		if (!_isDeactivated) {
			Action();
		}
	}
	
	private void Start() {
		if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "_isOn"))) {
			_isOn = SaveLoad.Instance.LoadBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "_isOn"));
		}
		else {
			_isOn = false;
		}
		
		if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "_isDeactivated"))) {
			_isDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "_isDeactivated"));
		}
		else {
			_isDeactivated = false;
		}
		
		// A saved pressed switch is redrawn down with no sound or targets. _isOn is cleared first
		// because TurnOn returns early when already on.
		if (_isOn) {
			_isOn = false;
			TurnOn(false);
		}
	}
	
	private void TurnOff() {
		if (_isOn) {
			SoundManager.PlaySFX("Floorswitch_Up", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
			
			iTween.StopByName(MyGameObject, MyRecordable.GlobalId);
			iTween.MoveTo(MyGameObject, iTween.Hash("name", MyRecordable.GlobalId, "y", 0.0f, "time", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
			
			_isOn = false;
			
			// Only toggle switches act on release; plain switches just rise.
			if (IsToggle) {
				MyRecordable.IsBusy = true;
				Global.Instance.BlockInteraction("Floorswitch");
			
				StartCoroutine(Location.Instance.ActionTargets(Targets, 0.5f));
				StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0.5f));
				
				Invoke("EndCooldown", 1f);
			}
		}
	}
	
	/// <summary>
	/// withAction false is used on load to restore the pressed position without sound, target
	/// firing or cooldown.
	/// </summary>
	private void TurnOn(bool withAction = false) {
		if (!_isOn) {
			if (withAction) {
				SoundManager.PlaySFX("Floorswitch_Down", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
			}
			
			iTween.StopByName(MyGameObject, MyRecordable.GlobalId);
			iTween.MoveTo(MyGameObject, iTween.Hash("name", MyRecordable.GlobalId, "y", -0.02f, "time", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
			
			_isOn = true;

			if (withAction) {
				MyRecordable.IsBusy = true;
				Global.Instance.BlockInteraction("Floorswitch");

				// Targets fire 0.5 s after the press, as the plate finishes its 0.5 s move, while
				// the cooldown lasts 1 s.
				StartCoroutine(Location.Instance.ActionTargets(Targets, 0.5f));
				StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0.5f));
				
				if (IsOneShot) {
					_isDeactivated = true;
				}
				
				Invoke("EndCooldown", 1f);
			}
		}
	}
	
	#endregion
}
