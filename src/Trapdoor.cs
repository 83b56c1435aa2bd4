using UnityEngine;

/// <summary>
/// Requires a Recordable, whose GlobalId keys the saved state. The capsule collider drives the
/// creak trigger.
/// </summary>
[RequireComponent(typeof(Recordable), typeof(CapsuleCollider))]
public class Trapdoor : MonoBehaviour
{
    #region Variables

    public bool DoesNotSaveState; // Default to false, determines whether or not this object does not store its current state on entering or leaving a location.
    public float AutoInterval = 3;
    public bool IsAuto;
    public bool IsStaggered;
    public float StaggeredDownTime;
    public float StaggeredUpTime;
    public float StartDelay;
    public bool StartsOpen;

    private bool _isDeactivated;
    private bool _isOpen;
    private GameObject _myGameObject;
    private Transform _myTransform;

    #endregion Variables

    #region Properties

    public Recordable MyRecordable { get; set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Toggles the trapdoor with sound and feedback. Any tween on this object or its leaves is
    /// stopped first, so a running animation does not fight the new state.
    /// </summary>
    public void Action()
    {
        iTween.Stop(_myGameObject, true);
        if (_isOpen)
        {
            Close(false);
        }
        else
        {
            Open(false);
        }
    }

    public void Deactivate()
    {
        CancelInvoke();
        CloseDeactivate();
    }

    /// <summary>
    /// The deactivated flag is only written once it is true, so an existing key always reads true.
    /// Open state is not written when DoesNotSaveState is set.
    /// </summary>
    public void Save()
    {
        if (_isDeactivated)
        {
            SaveLoad.Instance.SaveBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId), _isDeactivated);
        }

        if (!DoesNotSaveState)
        {
            SaveLoad.Instance.SaveBool(string.Format("{0}:_isOpen", MyRecordable.GlobalId), _isOpen);
        }
    }

    /// <summary>
    /// Runs from InvokeRepeating when AutoInterval is nonzero. When AutoInterval is 0 it
    /// reschedules itself every 2 to 5 seconds, because the int Random.Range excludes 6. A tick
    /// that lands while paused does not toggle, but still reschedules, so the cycle goes on after
    /// the pause.
    /// </summary>
    private void Auto()
    {
        if (!Global.Instance.GamePaused)
        {
            if (_isOpen)
            {
                Close(false);
            }
            else
            {
                Open(false);
            }
        }

        if (AutoInterval == 0)
        {
            Invoke("Auto", Random.Range(2, 6));
        }
    }

    private void Awake()
    {
        MyRecordable = GetComponent<Recordable>();
        _myGameObject = gameObject;
        _myTransform = transform;
    }

    /// <summary>
    /// Silent by default, so restoring state on load makes no sound and no feedback. Feedback is
    /// only written for trapdoors that are neither auto nor staggered. A staggered trapdoor
    /// schedules its next opening even if it was already closed, which keeps the cycle running.
    /// </summary>
    private void Close(bool silent = true)
    {
        if (_isOpen)
        {
            if (!silent)
            {
                if (Vector3.Distance(Player.Instance.MyTransform.position, _myTransform.position) <= Global.AudioOcclusionMedium)
                {
                    SoundManager.PlaySFX("Trapdoor_Close", false, 0, 0.5f, 1, _myTransform.position);
                }

                if (!IsAuto && !IsStaggered)
                {
                    Location.Instance.Feedback.Add(string.Format("A [{0}]Trapdoor[-] closed.", Global.Instance.ColorSecondary));
                }
            }

            foreach (Transform child in _myTransform)
            {
                if (child.name.Contains("Trapdoor_"))
                {
                    iTween.RotateTo(child.gameObject, iTween.Hash("x", 0, "time", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
                }
            }

            // Layer 0 while closed; Open moves it to layer 9.
            _myGameObject.layer = 0;
            _isOpen = false;
        }

        if (IsStaggered)
        {
            Invoke("StaggeredOpen", StaggeredUpTime);
        }
    }

    /// <summary>
    /// Called by Deactivate after CancelInvoke, so no pending Auto or staggered call can reopen it.
    /// Unlike Close, it always writes feedback and never schedules a reopen.
    /// </summary>
    private void CloseDeactivate()
    {
        if (_isOpen)
        {
            if (Vector3.Distance(Player.Instance.MyTransform.position, _myTransform.position) <= Global.AudioOcclusionMedium)
            {
                SoundManager.PlaySFX("Trapdoor_Close", false, 0, 0.5f, 1, _myTransform.position);
            }
            Location.Instance.Feedback.Add(string.Format("A [{0}]Trapdoor[-] closed.", Global.Instance.ColorSecondary));

            foreach (Transform child in _myTransform)
            {
                if (child.name.Contains("Trapdoor_"))
                {
                    iTween.RotateTo(child.gameObject, iTween.Hash("x", 0, "time", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
                }
            }

            _myGameObject.layer = 0;
            _isOpen = false;
        }

        _isDeactivated = true;
    }

    /// <summary>
    /// This trigger only plays a creak and drops no one; falling is handled by PerformDropCheck. A
    /// creak has a 15% chance, then a 50/50 pick between two clips. Flying monsters never creak.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player" || other.tag == "Monster")
        {
            var flying = false;
            if (other.tag == "Monster" && other.gameObject.GetComponent<Monster>().IsFlying)
            {
                flying = true;
            }

            if (Utility.RollD100() <= 15 && !flying)
            {
                SoundManager.PlaySFX(Utility.RollD100() <= 50 ? "FloorCreak1" : "FloorCreak2", false, 0.5f, 1, 1, _myTransform.position);
            }
        }
    }

    /// <summary>
    /// The leaves snap to ±90 degrees at once, while Close tweens them back. The drop check runs
    /// now and again after 0.5 s, to catch anyone who steps on while it is opening.
    /// </summary>
    private void Open(bool silent = true)
    {
        if (!_isOpen)
        {
            if (!silent)
            {
                if (Vector3.Distance(Player.Instance.MyTransform.position, _myTransform.position) <= Global.AudioOcclusionMedium)
                {
                    SoundManager.PlaySFX("Trapdoor_Open", false, 0, 0.5f, 1, _myTransform.position);
                }

                if (!IsAuto && !IsStaggered)
                {
                    Location.Instance.Feedback.Add(string.Format("A [{0}]Trapdoor[-] opened.", Global.Instance.ColorSecondary));
                }
            }

            foreach (Transform child in _myTransform)
            {
                if (child.name.Contains("Left"))
                {
                    child.localEulerAngles = new Vector3(-90, child.localEulerAngles.y, child.localEulerAngles.z);
                }

                if (child.name.Contains("Right"))
                {
                    child.localEulerAngles = new Vector3(90, child.localEulerAngles.y, child.localEulerAngles.z);
                }
            }

            // Layer 9 while open.
            _myGameObject.layer = 9;
            _isOpen = true;

            PerformDropCheck();
            Invoke("PerformDropCheck", 0.5f);
        }

        if (IsStaggered)
        {
            Invoke("StaggeredClose", StaggeredDownTime);
        }
    }

    /// <summary>
    /// Anyone within 0.75 units of the trapdoor centre falls, except flying monsters. Does nothing
    /// if the trapdoor has closed in the meantime.
    /// </summary>
    private void PerformDropCheck()
    {
        if (_isOpen)
        {
            // Check if the player is directly above ourselves when the trapdoor opens, or 0.5 seconds after it opens fully. :)
            if (Vector3.Distance(_myTransform.position, Player.Instance.MyTransform.position) < 0.75)
            {
                Player.Instance.Fall();
            }

            var monsters = FindObjectsOfType<Monster>();

            foreach (var monster in monsters)
            {
                if (Vector3.Distance(_myTransform.position, monster.MyTransform.position) < 0.75 && !monster.IsFlying)
                {
                    monster.Fall();
                }
            }
        }
    }

    private void StaggeredClose()
    {
        Close(false);
    }

    private void StaggeredOpen()
    {
        Open(false);
    }

    /// <summary>
    /// Restores state from the save. Auto trapdoors ignore both the saved open state and
    /// StartsOpen. For manual ones the flag is set to the opposite first, because Open and Close
    /// only act on a change.
    /// </summary>
    private void Start()
    {
        // If we're deactivated, don't run any code.
        if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)))
        {
            _isDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId));
        }
        else
        {
            _isDeactivated = false;
        }

        if (!_isDeactivated)
        {
            if (IsAuto)
            {
                if (AutoInterval == 0)
                {
                    Invoke("Auto", Random.Range(2, 6));
                }
                else
                {
                    // Allow us to use a start delay.
                    InvokeRepeating("Auto", StartDelay > 0 ? StartDelay : AutoInterval, AutoInterval);
                }
            }
            else
            {
                if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isOpen", MyRecordable.GlobalId)) && !DoesNotSaveState)
                {
                    _isOpen = SaveLoad.Instance.LoadBool(string.Format("{0}:_isOpen", MyRecordable.GlobalId));
                }
                else
                {
                    _isOpen = StartsOpen;
                }

                // Always set them to the opposite, so the silent "Open" and "Close" calls actually work when called (because they get silently Opened/Closed here).
                if (_isOpen)
                {
                    _isOpen = false;

                    // Check if we were saved to be open, but it's not our initial run (if we're using a time delay and weren't deactivated).
                    if (IsStaggered && StartDelay > 0)
                    {
                        // With a start delay, a staggered trapdoor stays in the inverted state
                        // until StaggeredOpen fires.
                        Invoke("StaggeredOpen", StartDelay);
                    }
                    else
                    {
                        Open();
                    }
                }
                else
                {
                    _isOpen = true;

                    // Check if we were saved to be closed, but it's not our initial run (if we're using a time delay and weren't deactivated).
                    if (IsStaggered && StartDelay > 0)
                    {
                        // Likewise, the close waits for StartDelay.
                        Invoke("StaggeredClose", StartDelay);
                    }
                    else
                    {
                        Close();
                    }
                }
            }
        }
    }

    #endregion Methods
}
