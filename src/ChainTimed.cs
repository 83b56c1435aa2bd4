using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Chain_ Timed.
/// </summary>
[RequireComponent(typeof(Recordable), typeof(BoxCollider))]
public class ChainTimed : MonoBehaviour
{
	#region Public
	/// <summary>
	/// The deactivation targets.
	/// </summary>
	public List<string> DeactivationTargets = new List<string>();

	/// <summary>
	/// The targets.
	/// </summary>
	public List<string> Targets = new List<string>();

	/// <summary>
	/// The timeout.
	/// </summary>
	public float Timeout;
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
		// Deactivated
		_isDeactivated = !_isDeactivated;
	}

	/// <summary>
	/// Deactivate this instance.
	/// </summary>
	public void Deactivate()
	{
		// Toggles; Action does the same, so the two calls cancel each other out.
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
			// Written once true, and from then on also when false, so a reactivated chain loads
			// active.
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
		// Same tap gates as Chain: the player is still, the hit is within 1 unit, interaction is
		// enabled, and no UI widget is under the touch.
		if ( !Player.Instance.IsMoving)
		{
			// Collider Check
			if ( gesture.Raycast.Hit3D.distance <= Global.TouchDistance &&
			    Global.Instance.IsInteractionEnabled())
			{
				// While busy the timer is running, so a second pull is refused with the same
				// message.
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
					else if ( MyRecordable.IsBusy )
					{
						// Play SFX
						SoundManager.PlaySFX("Negative", false, 0f, 1f, 1f, Player.Instance.MyTransform.position);

						// Feedback
						Location.Instance.Feedback.Add(string.Format("The [{0}]Chain[-] won't budge!", Global.Instance.ColorSecondary));
					}
					else
					{
						// Animate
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
		}
	}
	#endregion

	#region Protected Methods
	/// <summary>
	/// Raises the awake event.
	/// </summary>
	protected void Awake()
	{
		// "Prop_Chain_Actual" must be a direct child path or Awake throws.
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
		// Targets fire once in PostAction and again here when Timeout ends, so they toggle on the
		// pull and back when time runs out.
		MyRecordable.IsBusy = false;

		// Stop Tick
		CancelInvoke("PlayTick");

		// Target Obstructed
		if ( !Location.Instance.TargetObstructed(Targets) )
		{
			// Action Targets
			StartCoroutine(Location.Instance.ActionTargets(Targets, 0f));
		}

		// Deactivate Targets
		StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0f));
	}
	#endregion

	#region iTween
	/// <summary>
	/// Plays the tick.
	/// </summary>
	private void PlayTick()
	{
		// Tick
		SoundManager.PlaySFX("Tick", false, 0f, 1f, 1f, MyTransform.position);
	}

	/// <summary>
	/// Posts the action.
	/// </summary>
	private void PostAction()
	{
		// Unblock Interaction
		Global.Instance.UnblockInteraction("Chain Timed");

		// Action Targets
		StartCoroutine(Location.Instance.ActionTargets(Targets, 0f));

		// Begin Tick Loop
		InvokeRepeating("PlayTick", 1.0f, 1.0f);

		// Cancel Interaction
		Invoke("EndCooldown", Timeout);
	}

	/// <summary>
	/// Pres the action.
	/// </summary>
	private void PreAction()
	{
		// IsBusy stays true from here through Timeout seconds until EndCooldown, while the
		// interaction block ends at PostAction, so other props work during the countdown.
		MyRecordable.IsBusy = true;
		Global.Instance.BlockInteraction("Chain Timed");

		// Tick
		SoundManager.PlaySFX("Chain", false, 0f, 1f, 1f, MyTransform.position);
	}
	#endregion
}
