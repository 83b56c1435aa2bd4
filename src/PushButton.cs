/*
 * A tappable button that passes range, interaction and UI checks, plays a short punch animation,
 * and then fires its Targets and DeactivationTargets through Location. The iTween punch calls
 * PreAction at its start, which marks the Recordable busy and blocks interaction. At its end it
 * calls PostAction, which triggers the targets and schedules EndCooldown half a second later to
 * lift the block. A totem count can gate presses. The locked flag is kept in SaveLoad under the
 * Recordable's GlobalId and read back in Start.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Recordable))]
[RequireComponent(typeof(BoxCollider))]

public class PushButton : MonoBehaviour
{
	// Declarations
	public bool IsOneShot = false;
	/// <summary>
	/// A value of zero or less means no totem gate; above zero, a press needs at least this many
	/// totems in the party.
	/// </summary>
	public int TotemCountRequirement;
	private bool _isDeactivated;
	
	public string AlternateFailText = string.Empty;
	
	public List<string> DeactivationTargets = new List<string>();
	public List<string> Targets = new List<string>();
	
	// Accessors
	public Recordable MyRecordable
	{
		get;
		set;
	}
	
	public Transform MyTransform
	{
		get;
		set;
	}
	
	public GameObject PushButtonActual
	{
		get;
		set;
	}
	
	//  Methods
	public void Action ()
	{
		// Nothing happens while Location reports a target obstructed. A one-shot button, or a
		// gated button whose requirement is met, locks itself before the animation, so later taps
		// get the fail message.
		if (!Location.Instance.TargetObstructed(Targets))
		{
			if (IsOneShot || (TotemCountRequirement > 0 && Party.Instance.TotemCount >= TotemCountRequirement))
				_isDeactivated = true;
			
			// Skipping while busy keeps a second tap from restarting the tween during the
			// cooldown.
			if (!MyRecordable.IsBusy)
				iTween.PunchPosition(PushButtonActual, iTween.Hash("z", -0.01f, "time", 1.0f, "onstart", "PreAction", "onstarttarget", gameObject, "oncomplete", "PostAction", "oncompletetarget", gameObject));
		}
	}
	
	public void Deactivate ()
	{
		// This toggles rather than sets, so two deactivation calls return the button to its
		// earlier state.
		_isDeactivated = !_isDeactivated;
	}
	
	public void Save ()
	{	
		// A locked state is written, and so is an unlocked one once a key was written; a button
		// never locked leaves no key and Start falls back to false.
		if (_isDeactivated || SaveLoad.Instance.KeyExistsBool(string.Format("{0}{1}", MyRecordable.GlobalId, ":_isDeactivated")))
			SaveLoad.Instance.SaveBool(string.Format("{0}{1}", MyRecordable.GlobalId, ":_isDeactivated"), _isDeactivated, string.Empty);
	}
	
	//  Messages
	void Awake ()
	{
		MyRecordable = GetComponent(typeof(Recordable)) as Recordable;
		
		MyTransform = transform;
		
		PushButtonActual = MyTransform.Find("Prop_Push_Button_Actual").gameObject;
	}
	
	void EndCooldown ()
	{
		MyRecordable.IsBusy = false;
		
		Global.Instance.UnblockInteraction("Push Button");
	}
	
	/// <summary>
	/// Taps are ignored while the player moves, beyond Global.TouchDistance, while interaction is
	/// blocked, or when a UI element other than the root is under the pointer.
	/// </summary>
	void OnTap (TapGesture gesture)
	{
		if (Player.Instance.IsMoving)
			return;
		
		if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance)
		{
			if (!Global.Instance.IsInteractionEnabled())
				return;
			
			if (UICamera.hoveredObject != null && UICamera.hoveredObject.name != "UI Root")
				return;
			
			if (_isDeactivated)
			{
				SoundManager.PlaySFX("Negative", false, 0, 1.0f, 1.0f, Player.Instance.MyTransform.position);
				
				if (AlternateFailText.Length > 0)
					Location.Instance.Feedback.Add(string.Format("The [{0}]Button[-] won't budge! {1}", Global.Instance.ColorSecondary, AlternateFailText));
				else
					Location.Instance.Feedback.Add(string.Format("The [{0}]Button[-] won't budge!", Global.Instance.ColorSecondary));
				
				return;
			}

			// Example: with TotemCountRequirement 3 and 2 totems, the negative sound and fail text
			// play; with 3 totems, Action runs.
			if (TotemCountRequirement > 0)
			{
				if (Party.Instance.TotemCount >= TotemCountRequirement)
					Action();
				else
				{
					SoundManager.PlaySFX("Negative", false, 0, 1.0f, 1.0f, Player.Instance.MyTransform.position);
				
					if (AlternateFailText.Length > 0)
						Location.Instance.Feedback.Add(string.Format("The [{0}]Button[-] won't budge! {1}", Global.Instance.ColorSecondary, AlternateFailText));
					else
						Location.Instance.Feedback.Add(string.Format("The [{0}]Button[-] won't budge!", Global.Instance.ColorSecondary));
				}
			}
			else
				Action();
		}
	}
	
	void PostAction ()
	{
		StartCoroutine(Location.Instance.ActionTargets(Targets, 0.0f));
		StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0.0f));
		
		// The half-second delay keeps interaction blocked a little longer after the targets start.
		Invoke("EndCooldown", 0.5f);
	}
	
	void PreAction ()
	{
		MyRecordable.IsBusy = true;
		
		Global.Instance.BlockInteraction("Push Button");
		
		SoundManager.PlaySFX("PushButton", false, 0, 1.0f, 1.0f, MyTransform.position);
	}
	
	void Start ()
	{
		// Start runs after Awake, so MyRecordable is already set when the key is built.
		if (SaveLoad.Instance.KeyExistsBool(MyRecordable.GlobalId + ":_isDeactivated"))
			_isDeactivated = SaveLoad.Instance.LoadBool(MyRecordable.GlobalId + ":_isDeactivated");
		else
			_isDeactivated = false;
	}
}
