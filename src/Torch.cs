/*
 * A wall torch that works as a lever: a tap rotates it to z = 5 (on) or z = 0 (off) over one
 * second, and when the rotation ends it runs Location's ActionTargets on Targets and
 * DeactivateTargets on DeactivationTargets, granting 50 XP the first time. _state records whether
 * a rotation is running so a second action reverses it partway. From the start of a rotation until
 * one second after it ends, the Recordable is busy and Global interaction is blocked under
 * "Torch". A torch with no Targets acts as plain scenery and saves nothing.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Recordable), typeof(BoxCollider))]
public class Torch : MonoBehaviour
{
    public List<string> DeactivationTargets = new List<string>();
    public bool IsOneShot;
    public List<string> Targets = new List<string>();

    public GameObject MyGameObject { get; set; }
    public Recordable MyRecordable { get; set; }
    public Transform MyTransform { get; set; }

    private bool _awardedXp;
    private bool _isDeactivated;
    private bool _isOn;
    /// <summary>
    /// One of "idle", "turningon" or "turningoff"; it returns to "idle" in PostAction, or in Start
    /// after a silent restore.
    /// </summary>
    private string _state;

    public void Action()
    {
        // A one-shot torch still carries out this action; only later taps are refused.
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
            // Stops the running rotation, then sends the torch back toward off.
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
        // Toggles rather than sets, so two calls leave the torch usable again.
        _isDeactivated = !_isDeactivated;
    }

    public void Save()
    {
        // Torches without targets store no state and always start off.
        if (Targets.Count > 0)
        {
            SaveLoad.Instance.SaveBool(string.Format("{0}:_isOn", MyRecordable.GlobalId), _isOn);
            SaveLoad.Instance.SaveBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId), _isDeactivated);
            SaveLoad.Instance.SaveBool(string.Format("{0}:_awardedXp", MyRecordable.GlobalId), _awardedXp);
        }
    }

    private void Awake()
    {
        MyRecordable = GetComponent<Recordable>();
        MyTransform = transform;
        MyGameObject = gameObject;
    }

    /// <summary>
    /// Invoked one second after PostAction, ending the cooldown begun in PreAction.
    /// </summary>
    private void EndCooldown()
    {
        MyRecordable.IsBusy = false;
        Global.Instance.UnblockInteraction("Torch");
    }

    private void OnTap(TapGesture gesture)
    {
        if (!Player.Instance.IsMoving)
        {
            if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance && Global.Instance.IsInteractionEnabled())
            {
                if (UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root")
                {
                    // An empty Targets list marks the torch as scenery, so it only gives flavour
                    // feedback.
                    if (Targets.Count > 0)
                    {
                        if (_isDeactivated)
                        {
                            SoundManager.PlaySFX("Negative", position: Player.Instance.MyTransform.position);
                            Location.Instance.Feedback.Add(string.Format("The [{0}]Torch[-] won't budge!", Global.Instance.ColorSecondary));
                        }
                        else
                            Action();
                    }
                    else
                        Location.Instance.Feedback.Add(string.Format("There's nothing unusual about this particular [{0}]Torch[-].", Global.Instance.ColorSecondary));
                }
            }
        }
    }

    /// <summary>
    /// Completion callback of a non-silent rotation; silent restores never reach here, so loading a
    /// lit torch does not fire its targets again.
    /// </summary>
    private void PostAction()
    {
        _state = "idle";
        StartCoroutine(Location.Instance.ActionTargets(Targets, 0f));
        StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0f));
        // The flag is saved, so the 50 XP is granted once per torch across reloads.
        if (!_awardedXp)
        {
            _awardedXp = true;
            Party.Instance.AwardXp(50);
        }
        Invoke("EndCooldown", 1f);
    }

    private void PreAction()
    {
        MyRecordable.IsBusy = true;
        Global.Instance.BlockInteraction("Torch");
    }

    private void Start()
    {
        if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isOn", MyRecordable.GlobalId)))
            _isOn = SaveLoad.Instance.LoadBool(string.Format("{0}:_isOn", MyRecordable.GlobalId));
        else
            _isOn = false;

        if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)))
            _isDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId));
        else
            _isDeactivated = false;

        if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_awardedXp", MyRecordable.GlobalId)))
            _awardedXp = SaveLoad.Instance.LoadBool(string.Format("{0}:_awardedXp", MyRecordable.GlobalId));
        else
            _awardedXp = false;

        // A silent TurnOn snaps the rotation with no callbacks, leaving _state at "turningon".
        if (_isOn)
            TurnOn(true);

        // Set after the restore because the silent path never runs PostAction to reset it.
        _state = "idle";
    }

    private void TurnOff(bool silent)
    {
        _state = "turningoff";

        // A zero-time rotation with no callbacks, used only when restoring saved state.
        if (silent)
            iTween.RotateTo(MyGameObject, iTween.Hash("z", 0f,
                                                      "time", 0f));
        else
        {
            SoundManager.PlaySFX("TorchTurn", position: MyTransform.position);
            iTween.RotateTo(MyGameObject, iTween.Hash("z", 0f,
                                                      "time", 1f,
                                                      "onstart", "PreAction",
                                                      "onstarttarget", gameObject,
                                                      "oncomplete", "PostAction",
                                                      "oncompletetarget", gameObject,
                                                      "easetype", iTween.EaseType.easeOutSine));
        }

        // Set at once, before the rotation finishes, so a reverse midway flips from the target
        // state.
        _isOn = false;
    }

    private void TurnOn(bool silent)
    {
        _state = "turningon";

        if (silent)
            iTween.RotateTo(MyGameObject, iTween.Hash("z", 5f,
                                                      "time", 0f));
        else
        {
            SoundManager.PlaySFX("TorchTurn", position: MyTransform.position);
            iTween.RotateTo(MyGameObject, iTween.Hash("z", 5f,
                                                      "time", 1f,
                                                      "onstart", "PreAction",
                                                      "onstarttarget", gameObject,
                                                      "oncomplete", "PostAction",
                                                      "oncompletetarget", gameObject,
                                                      "easetype", iTween.EaseType.easeOutSine));
        }

        // As in TurnOff, the new state counts before the animation completes.
        _isOn = true;
    }
}
