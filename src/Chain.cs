using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Chain.
/// </summary>
[RequireComponent(typeof(Recordable), typeof(BoxCollider))]
public class Chain : MonoBehaviour
{
	#region Public
	/// <summary>
	/// The deactivation targets.
	/// </summary>
	public List<string> DeactivationTargets = new List<string>();

	/// <summary>
	/// The is one shot.
	/// </summary>
	public bool IsOneShot;

	/// <summary>
	/// The targets.
	/// </summary>
	public List<string> Targets = new List<string>();
	#endregion

	#region Private

	/// <summary>
	/// Is the Chain deactivated?
	/// </summary>
	private bool _isDeactivated;
	#endregion

	#region Properties
	/// <summary>
	/// Gets the chain actual.
	/// </summary>
	/// <value>The chain actual.</value>
	public GameObject ChainActual { get; set; }

	/// <summary>
	/// Gets or sets my recordable.
	/// </summary>
	/// <value>My recordable.</value>
	public Recordable MyRecordable { get; set; }

	/// <summary>
	/// Gets or sets my transform.
	/// </summary>
	/// <value>My transform.</value>
	public Transform MyTransform { get; set; }
	#endregion

	#region Public Methods
	/// <summary>
	/// Action this instance.
	/// </summary>
	public void Action()
	{
		// Target Obstructed
		if ( !Location.Instance.TargetObstructed(Targets))
		{
			// Deactivated
			if ( IsOneShot )
			{
				// A one-shot chain deactivates before the pull animation, so a save during it
				// already marks it spent.
				_isDeactivated = true;
			}
			
			// Not Busy
			if ( !MyRecordable.IsBusy )
			{
				// The IsBusy check stops a second pull while the 1 second punch and the following
				// 1 second cooldown are running.
				iTween.PunchPosition(ChainActual,
				                     iTween.Hash("y", -0.1f,
				            "time", 1.0f,
				            "onstart", "PreAction",
				            "onstarttarget", gameObject,
				            "oncomplete", "PostAction",
				            "oncompletetarget", gameObject));
			}
		}
	}

	/// <summary>
	/// Deactivate this instance.
	/// </summary>
	public void Deactivate()
	{
		// This toggles instead of setting, so linked objects can switch the chain back on.
		_isDeactivated = !_isDeactivated;
	}

	/// <summary>
	/// Save this instance.
	/// </summary>
	public void Save()
	{
		// Deactivated
		if ( _isDeactivated || SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)) )
		{
			// Written once true, and from then on also when false, so a chain later toggled back
			// on loads as active.
			SaveLoad.Instance.SaveBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId), _isDeactivated, string.Empty);
		}
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// Raises the tap event.
	/// </summary>
	/// <param name="gesture">Gesture.</param>
	private void OnTap (TapGesture gesture)
	{
		// Tap only works while the player is still, the hit is within 1 unit, and interaction is
		// not blocked.
		if ( !Player.Instance.IsMoving)
		{
			// Collider Check
			if ( gesture.Raycast.Hit3D.distance <= Global.TouchDistance &&
			    Global.Instance.IsInteractionEnabled())
			{
				// Taps over any NGUI widget other than the root are treated as UI taps and
				// ignored.
				if ( UICamera.hoveredObject == null ||
				    UICamera.hoveredObject.name == "UI Root" )
				{
					// Deactivated
					if ( _isDeactivated )
					{
						// Play SFX
						SoundManager.PlaySFX("Negative", false, 0f, 1f, 1f, Player.Instance.MyTransform.position);

						// Feedback
						Location.Instance.Feedback.Add(string.Format("The [{0}]Chain[-] won't budge!", Global.Instance.ColorSecondary));
					}
					else
					{
						// Obstructed targets make Action do nothing, without a sound or message.
						Action();
					}
				}
			}
		}
	}
	#endregion

	#region Protected Methods
	/// <summary>
	/// Raises the awake event.
	/// </summary>
	protected void Awake()
	{
		// Recordable comes from RequireComponent; the child "Prop_Chain_Actual" must exist or Find
		// returns null and .gameObject throws.
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
		ChainActual = MyTransform.Find("Prop_Chain_Actual").gameObject;
	}

	/// <summary>
	/// Raises the start event.
	/// </summary>
	protected void Start()
	{
		// Deactivated
		_isDeactivated = (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId))) ?
			SaveLoad.Instance.LoadBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)) :
				false;
	}
	#endregion

	#region Cooldown
	/// <summary>
	/// Ends the cooldown.
	/// </summary>
	private void EndCooldown()
	{
		// Runs 1 second after targets fire, clearing busy and the block set in PreAction; the key
		// "Chain" must match that call.
		MyRecordable.IsBusy = false;
		Global.Instance.UnblockInteraction("Chain");
	}
	#endregion

	#region iTween
	/// <summary>
	/// Posts the action.
	/// </summary>
	private void PostAction()
	{
		// Action Targets
		StartCoroutine(Location.Instance.ActionTargets(Targets, 0f));
	
		// Deactivation Targets
		StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0f));

		// Cancel Interaction
		Invoke("EndCooldown", 1f);
	}


	/// <summary>
	/// Pres the action.
	/// </summary>
	private void PreAction()
	{
		// Set at tween start so taps during the punch are ignored until EndCooldown.
		MyRecordable.IsBusy = true;
		Global.Instance.BlockInteraction("Chain");
		
		// Tick
		SoundManager.PlaySFX("Chain", false, 0f, 1f, 1f, MyTransform.position);
	}
	#endregion
}
