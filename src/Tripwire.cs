/*
 * Fires a one-shot trap when the object named _Player enters its trigger. It marks itself
 * deactivated, plays a sound at the player, posts feedback, blocks interaction under the Tripwire
 * key and starts Location's coroutines over its target and deactivation lists. One second later
 * EndCooldown clears the busy flag and unblocks interaction. The deactivated state is saved and
 * restored under the Recordable's GlobalId, so a sprung wire stays sprung.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Recordable), typeof(CapsuleCollider))]
public class Tripwire : MonoBehaviour
{
    #region Variables

    public List<string> DeactivationTargets = new List<string>();
    public List<string> Targets = new List<string>();

    #endregion Variables

    #region Properties

    public bool IsDeactivated { get; set; }

    public Recordable MyRecordable { get; set; }

    #endregion Properties

    #region Methods

    public void Action()
    {
        IsDeactivated = true;
        SoundManager.PlaySFX("Tripwire", false, 0, 1, 1, Player.Instance.MyTransform.position);
        Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] hit a [{1}]Tripwire[-]!", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
        MyRecordable.IsBusy = true;
        Global.Instance.BlockInteraction("Tripwire");
        StartCoroutine(Location.Instance.ActionTargets(Targets));
        StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets));
        // Nothing else in this class clears IsBusy or unblocks Tripwire interaction, so
        // EndCooldown must run.
        Invoke("EndCooldown", 1);
    }

    public void Deactivate()
    {
        IsDeactivated = true;
    }

    public void Save()
    {
        // Only a true value is written; a live wire leaves no key, and Start then defaults to
        // false.
        if (IsDeactivated)
        {
            SaveLoad.Instance.SaveBool(string.Format("{0}:IsDeactivated", MyRecordable.GlobalId), IsDeactivated);
        }
    }

    private void Awake()
    {
        MyRecordable = GetComponent<Recordable>();
    }

    private void EndCooldown()
    {
        MyRecordable.IsBusy = false;
        Global.Instance.UnblockInteraction("Tripwire");
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!IsDeactivated && other.name == "_Player")
        {
            Action();
        }
    }

    private void Start()
    {
        if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:IsDeactivated", MyRecordable.GlobalId)))
        {
            IsDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:IsDeactivated", MyRecordable.GlobalId));
        }
        else
        {
            IsDeactivated = false;
        }
    }

    #endregion Methods
}
