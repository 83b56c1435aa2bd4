/*
 * Makes a set of books act as a hidden switch: a tap turns them a small step about the y axis with
 * iTween, toggling between on and off. The animated turn calls PreAction at its start, which marks
 * the Recordable busy and blocks global interaction. It calls PostAction at its end, which fires
 * Targets and DeactivationTargets through Location, grants secret XP once, and lifts the block
 * half a second later. _state lets a tap during the animation stop it and reverse direction, and
 * _isOn, _isDeactivated and _awardedXp are saved under the GlobalId and restored in Start.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent (typeof(Recordable))]
[RequireComponent (typeof(BoxCollider))]
public class Books : MonoBehaviour
{
    #region Public Variables
    /// <summary>
    /// When set, the first Action marks the books deactivated, so later taps only get the
    /// won't-budge message.
    /// </summary>
    public bool IsOneShot;
    public List<string> DeactivationTargets = new List<string>();
    /// <summary>
    /// An empty list makes the books inert: taps only report nothing unusual, and Save writes
    /// nothing.
    /// </summary>
    public List<string> Targets = new List<string>();
    #endregion

    #region Private Variables
    private bool _awardedXp;
    private bool _isDeactivated;
    private bool _isOn;
    /// <summary>
    /// Holds idle, turningon or turningoff. Only PostAction and Start set it back to idle.
    /// </summary>
    private string _state;
    #endregion

    #region Properties
    public GameObject MyGameObject { get; set; }
    public Recordable MyRecordable { get; set; }
    public Transform MyTransform { get; set; }
    #endregion

    #region Methods
	public void Action()
	{
        if (IsOneShot)
        {
            _isDeactivated = true;
        }

		// Tapping mid-animation stops the books' tweens and reverses direction; _state tracks which
		// way it was heading.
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
			// Mid-animation, the running tween is stopped before the opposite turn starts, so the
			// two rotations don't overlap.
			iTween.Stop(MyGameObject);
			TurnOff(false);
		}
		else
		{
			iTween.Stop(MyGameObject);
			TurnOn(false);
		}
	}

	public void Deactivate()
	{
		// Flips rather than sets, so two calls cancel out.
		_isDeactivated = !_isDeactivated;
	}

	public void Save()
	{
		// Only books with targets persist state, matching OnTap, where books without targets never
		// turn.
		if (Targets.Count > 0)
		{
			SaveLoad.Instance.SaveBool(MyRecordable.GlobalId + ":_isOn", _isOn);
			SaveLoad.Instance.SaveBool(MyRecordable.GlobalId + ":_isDeactivated", _isDeactivated);
			SaveLoad.Instance.SaveBool(MyRecordable.GlobalId + ":_awardedXp", _awardedXp);
		}
	}

	private void Awake()
	{
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
		MyGameObject = gameObject;
	}

	private void EndCooldown()
	{
		MyRecordable.IsBusy = false;
		Global.Instance.UnblockInteraction("Books");
	}

	private void OnTap(TapGesture gesture)
	{
        if (!Player.Instance.IsMoving)
        {
            if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance)
            {
                if (Global.Instance.IsInteractionEnabled())
                {
                    if ((UICamera.hoveredObject == null) || (UICamera.hoveredObject.name == "UI Root"))
                    {
                        if (Targets.Count > 0)
                        {
                            if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance)
                            {
                                if (Global.Instance.IsInteractionEnabled())
                                {
                                    if ((UICamera.hoveredObject == null) || (UICamera.hoveredObject.name == "UI Root"))
                                    {
                                        // Deactivated books play the Negative sound and show a
                                        // message instead of turning.
                                        if (_isDeactivated)
                                        {
                                            SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position);
                                            Location.Instance.Feedback.Add(string.Format("The [{0}]Books[-] won't budge!", Global.Instance.ColorSecondary)); 
                                        }
                                        else
                                        {	
                                            Action();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Location.Instance.Feedback.Add(string.Format("There's nothing unusual about these particular [{0}]Books[-].", Global.Instance.ColorSecondary));
                        }
                    }
                }
            }
        }
	}

	private void PostAction()
	{
		_state = "idle";
		StartCoroutine(Location.Instance.ActionTargets(Targets, 0.0f));
		StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0.0f));
		// _awardedXp is saved, so the secret XP is granted once per save, not once per turn.
		if (!_awardedXp)
		{
			_awardedXp = true;
			Party.Instance.AwardXp(Global.XpAward_Secret, true, -1);
		}
		// Interaction stays blocked for 0.5 s after the turn ends, giving a short cooldown before
		// the next tap.
		Invoke("EndCooldown", 0.5f);
	}

	private void PreAction()
	{
		MyRecordable.IsBusy = true;
		Global.Instance.BlockInteraction("Books");
	}

	private void Start()
	{
		if (SaveLoad.Instance.KeyExistsBool(MyRecordable.GlobalId + ":_isOn"))
		{
			_isOn = SaveLoad.Instance.LoadBool(MyRecordable.GlobalId + ":_isOn");
		}
        else
        {
            _isOn = false;
        }
		if (SaveLoad.Instance.KeyExistsBool(MyRecordable.GlobalId + ":_isDeactivated"))
		{
			_isDeactivated = SaveLoad.Instance.LoadBool(MyRecordable.GlobalId + ":_isDeactivated");
		}
        else
        {
            _isDeactivated = false;
        }
		if (SaveLoad.Instance.KeyExistsBool(MyRecordable.GlobalId + ":_awardedXp"))
		{
			_awardedXp = SaveLoad.Instance.LoadBool(MyRecordable.GlobalId + ":_awardedXp");
		}
        else
        {
            _awardedXp = false;
        }
        // A saved on state is re-applied as an instant, silent turn with no callbacks, so targets
        // are not fired again on load. _state is then set to idle here because no PostAction will
        // run.
        if (_isOn)
        {
            TurnOn(true);
        }
        _state = "idle";
	}

	private void TurnOff(bool silent)
	{
		_state = "turningoff";
		if (silent)
		{
			// iTween's RotateBy counts in full turns, so 0.05 is 18 degrees. With time 0 and no
			// onstart or oncomplete, PreAction and PostAction are skipped.
			iTween.RotateBy(MyGameObject, iTween.Hash("y", -0.05f, "time", 0.0f));
		}
		else
		{
			SoundManager.PlaySFX("BooksTurn", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
			iTween.RotateBy(MyGameObject, iTween.Hash("y", -0.05f, "time", 1.0f, "onstart", "PreAction", "onstarttarget", gameObject, "oncomplete", "PostAction", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeOutSine));
		}
		// _isOn flips as the tween starts, not when it ends, which is why a mid-animation tap is
		// steered by _state instead.
		_isOn = false;
	}

	private void TurnOn(bool silent)
	{
		_state = "turningon";
		if (silent)
		{
			iTween.RotateBy(MyGameObject, iTween.Hash("y", 0.05f, "time", 0.0f));
		}
		else
		{
			SoundManager.PlaySFX("BooksTurn", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
			iTween.RotateBy(MyGameObject, iTween.Hash("y", 0.05f, "time", 1.0f, "onstart", "PreAction", "onstarttarget", gameObject, "oncomplete", "PostAction", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeOutSine));
		}
		_isOn = true;
	}
	#endregion
}
