/*
 * Runs a pay-once coin slot. A tap, when the slot is neither jammed nor busy and the party holds
 * at least GoldRequired, marks it busy, blocks interaction under the "CoinSlot" key and calls
 * Action. Action takes the gold, jams the slot and schedules EndCooldown after three seconds.
 * EndCooldown triggers Targets, deactivates DeactivationTargets, clears busy and unblocks
 * interaction. Start restores the jammed flag and writes the price onto child Ornamentation and
 * Sign components, and Save persists the flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Recordable), typeof(BoxCollider))]
public class CoinSlot : MonoBehaviour
{
    #region Public

    #region C# API

    public Recordable MyRecordable { get; set; }
    public Transform MyTransform { get; set; }

    #endregion

    #region Unity

    /// <summary>
    /// Price checked in OnTap, subtracted in Action and shown on the sign.
    /// </summary>
    public int GoldRequired;
    /// <summary>
    /// Names passed to Location.DeactivateTargets when the cooldown ends.
    /// </summary>
    public List<string> DeactivationTargets = new List<string>();
    /// <summary>
    /// Names passed to Location.ActionTargets when the cooldown ends.
    /// </summary>
    public List<string> Targets = new List<string>();
    #endregion

    #endregion


    #region Private

    #region C# API

    private void Awake()
    {
        MyRecordable = GetComponent<Recordable>();
        MyTransform = transform;
    }

    /// <summary>
    /// Called by name through Invoke, so renaming it breaks the delayed trigger; it unblocks the
    /// same "CoinSlot" key that OnTap blocked.
    /// </summary>
    private void EndCooldown()
    {
        StartCoroutine(Location.Instance.ActionTargets(Targets));
        StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets));

        MyRecordable.IsBusy = false;
        Global.Instance.UnblockInteraction("CoinSlot");
    }

    #endregion

    #region API Events

    private void OnTap(TapGesture gesture)
    {
        if (Player.Instance.IsMoving == true)
        {
            return;
        }

        if (gesture.Raycast.Hit3D.distance > Global.TouchDistance)
        {
            return;
        }
        if (Global.Instance.IsInteractionEnabled() == false)
        {
            return;
        }

        if (UICamera.hoveredObject != null && UICamera.hoveredObject.name != "UI Root")  // We're probably over the HUD
        {
            return;
        }

        // If it's deactivated, prompt the user
        if (_isDeactivated == true)
        {
            SoundManager.PlaySFX("Negative", false, 0, 1, 1, Player.Instance.MyTransform.position);
            Location.Instance.Feedback.Add(string.Format("The [{0}]Coin Slot[-] is jammed.", Global.Instance.ColorSecondary));
        }
        else if(MyRecordable.IsBusy == false)
        {
            // Make sure party has enough gold
            if (Party.Instance.GoldCount < GoldRequired)
            {
                // With GoldRequired 20 and 15 gold carried, the tap is refused and nothing is
                // spent.
                SoundManager.PlaySFX("Negative", false, 0, 1, 1, MyTransform.position);
                Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] does not have [{1}]{2}[-] [{3}]Gold[-].", Global.Instance.ColorPrimary, Global.Instance.ColorPositive, GoldRequired, Global.Instance.ColorSecondary,
                                                             Global.Instance.ColorPositive, Party.Instance.GoldCount));
            }
            else
            {
                // Busy is cleared by EndCooldown, so taps during the wait fail the IsBusy check
                // and give no feedback.
                MyRecordable.IsBusy = true;
                Global.Instance.BlockInteraction("CoinSlot");

                Action();
            }
        }
    }

    #endregion

    #endregion


    #region Protected



    #endregion


    #region Internal

    #region C# API

    public void Action()
    {
        // The slot jams before anything else, so it works once until Deactivate flips the flag
        // back.
        _isDeactivated = true;

        SoundManager.PlaySFX("CoinSlot", false, 0, 1, 1, MyTransform.position);
        Party.Instance.GoldCount -= GoldRequired;
        Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] inserted [{1}]{2}[-] [{3}]Gold[-]. Now carrying [{4}]{5}[-].", Global.Instance.ColorPrimary, Global.Instance.ColorNegative, GoldRequired, Global.Instance.ColorSecondary,
                                                     Global.Instance.ColorPositive, Party.Instance.GoldCount));

        // Three-second delay before the targets fire.
        Invoke("EndCooldown", 3);
    }

    public void Deactivate()
    {
        // Toggles rather than sets, so two calls restore the earlier state.
        _isDeactivated = !_isDeactivated;
    }

    public void Save()
    {
        // A jammed slot writes its state, and so does one that wrote it before, so an unjammed
        // slot overwrites the earlier saved true.
        if (_isDeactivated == true || SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)) == true)
        {
            SaveLoad.Instance.SaveBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId), _isDeactivated);
        }
    }

    #endregion


    #region Events

    #endregion

    #endregion


    #region Event Handlers



    #endregion


    #region Types

    #endregion


    #region Data



    #endregion


    #region Fields



    #endregion


    #region Properties



    #endregion

    private bool _isDeactivated;

    private void Start()
    {
        if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)) == true)
        {
            _isDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId));
        }
        else
        {
            _isDeactivated = false;
        }

        // Start expects both an Ornamentation and a Sign beneath this object; e.g. a GoldRequired
        // of 50 adds the caption "`50 GOLD`" and sets the sign text to six line breaks followed by
        // "50 GOLD".
        var ornamentation = MyTransform.GetComponentInChildren<Ornamentation>();
        ornamentation.Captions.Add(string.Format("`{0} GOLD`", GoldRequired));

        var sign = MyTransform.GetComponentInChildren<Sign>();
        sign.Caption = string.Format("\n\n\n\n\n\n{0} GOLD", GoldRequired);
    }
}
