/*
 * Implements a two-position lever whose child "Prop_Lever_Actual" iTween rotates to x +25 (on) or
 * -25 (off). A tap calls Action unless the lever is locked, in which case it gives fail feedback.
 * An animated throw marks the Recordable busy and blocks interaction when the tween starts
 * (PreAction). When the tween completes, PostAction returns to idle, fires Targets and
 * DeactivationTargets, and unblocks a second later. On/off and locked states persist by GlobalId,
 * and Start snaps the lever silently to its saved position.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Recordable), typeof(BoxCollider))]
public class Lever : MonoBehaviour
{
	public string AlternateFailText = string.Empty;
	public List<string> DeactivationTargets = new List<string>();
	public bool IsOneShot = false;
	public List<string> Targets = new List<string>();
	private bool _isDeactivated;
	private bool _isOn;
	/// <summary>
	/// Holds "idle", "turningon" or "turningoff". TurnOn and TurnOff set the turning values, and
	/// PostAction and Start reset it to idle.
	/// </summary>
	private string _state;

#region Properties

	public GameObject LeverActual { get; set; }
	public Recordable MyRecordable { get; set; }
	public Transform MyTransform { get; set; }

#endregion // Properties

	// Called by: Code
	public void Action()
	{
		// Nothing happens, not even the one-shot lock, while Location reports the targets
		// obstructed.
		if (!Location.Instance.TargetObstructed(Targets))
		{
			// A one-shot lever locks itself on this throw, but the throw still goes ahead.
			if (IsOneShot)
				_isDeactivated = true;

			if (_state == "idle")
			{
				if (_isOn)
					TurnOff(false);
				else
					TurnOn(false);
			}
			else if (_state == "turningon")
			{
				iTween.Stop(LeverActual);
				TurnOff(false);
			}
			else
			{
				iTween.Stop(LeverActual);
				TurnOn(false);
			}
		}
	}

	public void Deactivate()
	{
		// This toggles rather than sets, so two calls cancel out.
		_isDeactivated = !_isDeactivated;
	}

	public void Save()
	{
		SaveLoad.Instance.SaveBool(string.Format("{0}:_isOn", MyRecordable.GlobalId), _isOn, string.Empty);

		// A locked lever writes the flag, and so does one that wrote it before, so unlocking later
		// overwrites the earlier saved true.
		if (_isDeactivated || SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)))
			SaveLoad.Instance.SaveBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId), _isDeactivated, string.Empty);
	}

	// Called by: Engine
	void Awake()
	{
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
		// Awake throws if no child named "Prop_Lever_Actual" exists.
		LeverActual = MyTransform.Find("Prop_Lever_Actual").gameObject;
	}

	// Called by: Code
	void EndCooldown()
	{
		MyRecordable.IsBusy = false;
		Global.Instance.UnblockInteraction("Lever");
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
					if (_isDeactivated)
					{
						SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position);
						if (AlternateFailText.Length == 0)
							Location.Instance.Feedback.Add(string.Format("The [{0}]Lever[-] won't budge!", Global.Instance.ColorSecondary));
						else
							Location.Instance.Feedback.Add(string.Format("The [{0}]Lever[-] won't budge! {1}", Global.Instance.ColorSecondary, AlternateFailText));
					}
					else
					{
						Action();
					}
				}
			}
		}
	}

	// Called by: Code
	void PostAction()
	{
		// This is called by the tween's oncomplete, so targets fire only after the lever finishes
		// moving.
		_state = "idle";
		StartCoroutine(Location.Instance.ActionTargets(Targets, 0.0f));
		StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0.0f));
		// Interaction stays blocked for one second after the throw completes.
		Invoke("EndCooldown", 1.0f);
	}

	// Called by: Code
	void PreAction()
	{
		MyRecordable.IsBusy = true;
		Global.Instance.BlockInteraction("Lever");
	}

	// Called by: Engine
	void Start()
	{
		if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isOn", MyRecordable.GlobalId)))
			_isOn = SaveLoad.Instance.LoadBool(string.Format("{0}:_isOn", MyRecordable.GlobalId));
		else
			_isOn = false;

		if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)))
			_isDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId));
		else
			_isDeactivated = false;

		if (_isOn)
			TurnOn(true);
		else
			TurnOff(true);

		// The silent TurnOn or TurnOff calls leave _state as turning, so it is reset here.
		_state = "idle";
	}

	// Called by: Code
	void TurnOff(bool silent)
	{
		_state = "turningoff";

		if (silent)
			iTween.RotateTo(LeverActual, iTween.Hash("x", -25f, "time", 0f));
		else
		{
			SoundManager.PlaySFX("Lever", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
			iTween.RotateTo(LeverActual, iTween.Hash("x", -25f, "time", 0.5f, "onstart", "PreAction", "onstarttarget", gameObject, "oncomplete", "PostAction", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeOutSine));
		}

		// _isOn changes when the throw begins, not when it completes.
		_isOn = false;
	}

	// Called by: Code
	void TurnOn(bool silent)
	{
		_state = "turningon";

		if (silent)
			iTween.RotateTo(LeverActual, iTween.Hash("x", +25f, "time", 0f));
		else
		{
			SoundManager.PlaySFX("Lever", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
			iTween.RotateTo(LeverActual, iTween.Hash("x", +25f, "time", 0.5f, "onstart", "PreAction", "onstarttarget", gameObject, "oncomplete", "PostAction", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeOutSine));
		}

		_isOn = true;
	}
}
