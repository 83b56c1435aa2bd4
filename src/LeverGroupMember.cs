/*
 * Runs a tappable lever that swings between +25 and -25 degrees on x and reports to the
 * LeverGroupParent on its parent transform. A valid tap calls Action, which uses _state and _isOn
 * to choose TurnOn or TurnOff. An animated swing has iTween call PreAction at its start, which
 * marks the Recordable busy and blocks interaction. At its end iTween calls PostAction, which
 * returns to idle, actions this lever's Targets, asks the parent to check the group and unblocks
 * half a second later. Start restores saved state and snaps the lever into place silently.
 */
using UnityEngine;

[RequireComponent(typeof(Recordable))]
[RequireComponent(typeof(BoxCollider))]

public class LeverGroupMember : MonoBehaviour
{
	public bool IsDeactivated { get; set; }
	public GameObject LeverActual { get; set; }
	public LeverGroupParent MyLeverGroupParent { get; set; }
	public Recordable MyRecordable { get; set; }
	public Transform MyTransform { get; set; }
	public string AlternateFailText = string.Empty;
	public bool ResolvesOff = false;
	public bool StartsOn = false;
	public System.Collections.Generic.List<string> Targets = new System.Collections.Generic.List<string>();
	/// <summary>
	/// Set when a swing begins, not when it ends, so during an animation it already holds the
	/// position being swung to.
	/// </summary>
	private bool _isOn = false;
	/// <summary>
	/// Stays null until Start sets it to "idle"; only the animated path sets "turningon" or
	/// "turningoff", and PostAction resets it.
	/// </summary>
	private string _state = null;
		
	public void Action()
	{
		if (_state == "idle")
		{
			if (_isOn)
			{
				TurnOff(false);
			}
			else
			{
				TurnOn(false);
			}
		}
		else if (_state == "turningon")
		{
			// Only the lever's own swing is stopped before it reverses.
			iTween.Stop(LeverActual);
			TurnOff(false);
		}
		else
		{
			// Reached for "turningoff", and for any other non-idle value, including null before
			// Start has run.
			iTween.Stop(LeverActual);
			TurnOn(false);
		}
	}
	
	public bool IsResolved()
	{
		// Example: with ResolvesOff false, an on lever is resolved and an off one is not; with
		// ResolvesOff true, it is the other way round.
		if (_isOn == ResolvesOff) return false;
		return true;
	}
	
	public void Save()
	{
		SaveLoad.Instance.SaveBool(MyRecordable.GlobalId + ":_isOn", _isOn, string.Empty);
		// Only a true flag is written, and a missing key makes Start fall back to false.
		if (IsDeactivated)
		{
			SaveLoad.Instance.SaveBool(MyRecordable.GlobalId + ":IsDeactivated", IsDeactivated, string.Empty);
		}
	}

	void Awake()
	{
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
		// Requires a child named Prop_Lever_Actual, and every tween rotates that child rather than
		// this object.
		LeverActual = MyTransform.Find("Prop_Lever_Actual").gameObject;
		// The parent must carry a LeverGroupParent, because PostAction calls it without a null
		// check.
		MyLeverGroupParent = MyTransform.parent.GetComponent<LeverGroupParent>();
	}
	
	void EndCooldown()
	{
		MyRecordable.IsBusy = false;
		Global.Instance.UnblockInteraction("LeverGroupMember");
	}

	void OnTap(TapGesture gesture)
	{
		if (!Player.Instance.IsMoving)
		{
			if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance)
			{
				if (Global.Instance.IsInteractionEnabled())
				{
					if (UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root")
					{
						if (IsDeactivated)
						{
							SoundManager.PlaySFX("Negative", false, 0f, 1f, 1f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
							if (AlternateFailText.Length == 0)
							{
								Location.Instance.Feedback.Add("The [" + Global.Instance.ColorSecondary + "]Lever[-] won't budge!");
							}
							else
							{
								Location.Instance.Feedback.Add("The [" + Global.Instance.ColorSecondary + "]Lever[-] won't budge! " + AlternateFailText);
							}
						}
						else
						{
							Action();
						}
					}
				}
			}
		}
	}

	void PostAction()
	{
		_state = "idle";

		if (Targets.Count > 0) {
			StartCoroutine(Location.Instance.ActionTargets(Targets, 0));
		}
				
		MyLeverGroupParent.IsGroupResolved();
				
		// Interaction stays blocked for another 0.5 s after the swing's own 0.5 s.
		Invoke("EndCooldown", 0.5f);
	}

	void PreAction()
	{
		MyRecordable.IsBusy = true;
		Global.Instance.BlockInteraction("LeverGroupMember");
	}
	
	void Start()
	{
		if (SaveLoad.Instance.KeyExistsBool(MyRecordable.GlobalId + ":_isOn")) {
			_isOn = SaveLoad.Instance.LoadBool(MyRecordable.GlobalId + ":_isOn");
		}
		else {
			_isOn = StartsOn;
		}
		
		if (SaveLoad.Instance.KeyExistsBool(MyRecordable.GlobalId + ":IsDeactivated")) {
			IsDeactivated = SaveLoad.Instance.LoadBool(MyRecordable.GlobalId + ":IsDeactivated");
		}
		else {
			IsDeactivated = false;
		}

		if (_isOn)
		{
			TurnOn(true);
		}
		else
		{
			TurnOff(true);
		}
		
		_state = "idle";
	}
	
	void TurnOff(bool silent)
	{
		if (silent)
		{
			// A zero-time tween with no callbacks snaps the lever into place, so Start neither
			// blocks interaction nor actions Targets.
			iTween.RotateTo(LeverActual, iTween.Hash("x", -25f, "time", 0f));
		}
		else
		{
			_state = "turningoff";
			SoundManager.PlaySFX("Lever", false, 0f, 1f, 1f, MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
			// PreAction and PostAction are looked up by name on this gameObject, so renaming
			// either method stops these callbacks.
			iTween.RotateTo(LeverActual, iTween.Hash("x", -25f, "time", 0.5f, "onstart", "PreAction", "onstarttarget", gameObject, "oncomplete", "PostAction", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeOutSine));
		}
		_isOn = false;
	}
	
	void TurnOn(bool silent)
	{
		if (silent)
		{
			iTween.RotateTo(LeverActual, iTween.Hash("x", 25f, "time", 0f));
		}
		else
		{
			_state = "turningon";
			SoundManager.PlaySFX("Lever", false, 0f, 1f, 1f, MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
			iTween.RotateTo(LeverActual, iTween.Hash("x", 25f, "time", 0.5f, "onstart", "PreAction", "onstarttarget", gameObject, "oncomplete", "PostAction", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeOutSine));
		}
		_isOn = true;
	}
}
