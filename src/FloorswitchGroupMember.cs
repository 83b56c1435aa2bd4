/*
 * One plate in a group of floor switches whose shared parent fires Targets once every member is
 * pressed. Like a single floorswitch it toggles on trigger enter and exit, but pressing or
 * releasing reports to the FloorswitchGroupParent instead of firing targets itself. Entering while
 * the player carries a Block leaves the block on the plate, which holds it pressed for good.
 */
using System;

using UnityEngine;

[RequireComponent(typeof(Recordable), typeof(CapsuleCollider))]
public class FloorswitchGroupMember : MonoBehaviour {
	public Block ActiveBlock {
		get;
		set;
	}
	
	public bool IsDeactivated {
		get;
		set;
	}

	public Collider MyCollider {
		get;
		set;
	}

	public FloorswitchGroupParent MyFloorswitchGroupParent {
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
	
	private bool _isOn;
	
	#region Interaction Methods
	
	/// <summary>
	/// A block resting here (ActiveBlock set) freezes the plate.
	/// </summary>
	public void Action() {
		if (ActiveBlock == null) {
			if (_isOn) {
				TurnOff();
			}
			else {
				TurnOn(true);
			}
		}
	}
	
	/// <summary>
	/// The group counts a member as resolved while it is pressed.
	/// </summary>
	public bool IsResolved() {
		return _isOn;
	}
	
	public void Save() {
		SaveLoad.Instance.SaveBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "_isOn"), _isOn, string.Empty);

		// The deactivated flag is saved only when true; Start reads a missing key as false.
		if (IsDeactivated) {
			SaveLoad.Instance.SaveBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "IsDeactivated"), IsDeactivated, string.Empty);
		}
	}
	
	#endregion
	
	#region Utility Methods
	
	private void Awake() {
		MyGameObject = gameObject;
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
		MyCollider = GetComponent<CapsuleCollider>();
		
		// Requires the member's direct transform parent to carry a FloorswitchGroupParent.
		MyFloorswitchGroupParent = MyTransform.parent.GetComponent<FloorswitchGroupParent>();
	}
	
	/// <summary>
	/// Action runs first, so the plate is toggled by the player's entry before any carried block is
	/// placed.
	/// </summary>
	private void OnTriggerEnter(Collider other) {
		if (!IsDeactivated) {
			Action();
			
			if (Player.Instance.CarriedBlock) {
				Player.Instance.CarriedBlock.MyCollider.enabled = false;
				// Detaching before moving places the block at the plate's world position. It is
				// then parented to the plate with zero rotation and its collider disabled.
				Player.Instance.CarriedBlock.MyTransform.parent = null;
				Player.Instance.CarriedBlock.MyTransform.position = MyTransform.position;
				Player.Instance.CarriedBlock.MyTransform.parent = MyTransform;
				Player.Instance.CarriedBlock.MyTransform.eulerAngles = Vector3.zero;
				Player.Instance.CarriedBlock.IsDeactivated = true;
				ActiveBlock = Player.Instance.CarriedBlock;
				Player.Instance.CarriedBlock = null;
				
				Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] put down the [{1}]Block[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
		
				// Deactivating the member means the player leaving the plate no longer triggers
				// Action, so the block keeps it pressed.
				IsDeactivated = true;
			}
		}
	}
	
	private void OnTriggerExit(Collider other) {
		if (!IsDeactivated) {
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
		
		if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "IsDeactivated"))) {
			IsDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "IsDeactivated"));
		}
		else {
			IsDeactivated = false;
		}
		
		// Restores the pressed position silently without notifying the group, so loading cannot
		// re-award the puzzle.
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

			// Release also reports to the group; it cannot resolve then, since this member is now
			// off.
			MyFloorswitchGroupParent.IsGroupResolved();
		}
	}
	
	private void TurnOn(bool withAction = false) {
		if (!_isOn) {
			if (withAction) {
				SoundManager.PlaySFX("Floorswitch_Down", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
			}
			
			iTween.StopByName(MyGameObject, MyRecordable.GlobalId);
			iTween.MoveTo(MyGameObject, iTween.Hash("name", MyRecordable.GlobalId, "y", -0.02f, "time", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
			
			_isOn = true;
			
			if (withAction) {
				MyFloorswitchGroupParent.IsGroupResolved();
			}
		}
	}
	
	#endregion
}
