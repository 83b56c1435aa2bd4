using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Bullseye.
/// </summary>
[RequireComponent(typeof(Recordable), typeof(BoxCollider))]
public class Bullseye : MonoBehaviour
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
	#endregion


	#region Private
	/// <summary>
	/// Is the Part deactivated?
	/// </summary>
	private bool _isDeactivated;
	#endregion

	#region Properties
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
		_isDeactivated = true;

		// Play SFX
		SoundManager.PlaySFX("Bullseye", false, 0f, 1f, 1f, MyTransform.position);

		// Target
		StartCoroutine(Location.Instance.ActionTargets(Targets, 1f));

		// Deactivation Targets
		StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 1f));
	}

	/// <summary>
	/// Deactivate this instance.
	/// </summary>
	public void Deactivate()
	{
		// This toggles instead of setting, so a second deactivation turns the bullseye back on.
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
			// Written once true, and from then on also when false, so a later false replaces it.
			SaveLoad.Instance.SaveBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId), _isDeactivated, string.Empty);
		}
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// Raises the tap event.
	/// </summary>
	/// <param name="gesture">Gesture.</param>
	private void OnTap(TapGesture gesture)
	{
		// A tap counts only while the bullseye has not fired or been deactivated, and the player
		// is standing still within 1 unit of it.
		if ( !_isDeactivated && !Player.Instance.IsMoving && Vector3.Distance(MyTransform.position, Player.Instance.MyTransform.position) <= Global.TouchDistance)
		{
			// Feedback
			Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] manually triggered the [{1}]Bullseye[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));

			// Action
			Action();
		}
	}
	#endregion

	#region Protected Methods
	/// <summary>
	/// Raises the awake event.
	/// </summary>
	protected void Awake()
	{
		// Cached in Awake so Start and Save can read GlobalId.
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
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
}
