/*
 * A timed button. A press actions its Targets, ticks once a second, and after Timeout seconds
 * actions the same Targets a second time. While the timer runs, the Recordable is busy and taps
 * get the fail message. Unlike the other buttons, interaction is unblocked in PostAction, right
 * after the punch animation, instead of at the end of the timer. The locked flag persists through
 * SaveLoad in the same way as in PushButton.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Recordable))]
[RequireComponent(typeof(BoxCollider))]

public class PushButtonTimed : MonoBehaviour
{
	// Declarations
	private bool _isDeactivated;
	public float Timeout;
	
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
		// Action and Deactivate both toggle the lock, so an incoming action message locks an
		// unlocked button and unlocks a locked one.
		_isDeactivated = !_isDeactivated;
	}
	
	public void Deactivate ()
	{
		_isDeactivated = !_isDeactivated;
	}
	
	public void Save ()
	{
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
		
		// Stops the repeating tick started in PostAction before the second round of target
		// actions.
		CancelInvoke("PlayTick");
		
		StartCoroutine(Location.Instance.ActionTargets(Targets, 0.0f));
	}
	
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
				Location.Instance.Feedback.Add(string.Format("The [{0}]Button[-] won't budge!", Global.Instance.ColorSecondary));
			}
			else if (MyRecordable.IsBusy)
			{
				SoundManager.PlaySFX("Negative", false, 0, 1.0f, 1.0f, Player.Instance.MyTransform.position);
				Location.Instance.Feedback.Add(string.Format("The [{0}]Button[-] won't budge!", Global.Instance.ColorSecondary));
			}
			else
				iTween.PunchPosition(PushButtonActual, iTween.Hash("z", -0.01f, "time", 1.0f, "onstart", "PreAction", "onstarttarget", gameObject, "oncomplete", "PostAction", "oncompletetarget", gameObject));
		}
	}
	
	void PlayTick ()
	{
		SoundManager.PlaySFX("Tick", false, 0, 1.0f, 1.0f, MyTransform.position);
	}
	
	void PostAction ()
	{
		Global.Instance.UnblockInteraction("Push Button Timed");
		
		StartCoroutine(Location.Instance.ActionTargets(Targets, 0.0f));
		
		// Ticks repeat every second from the first second until EndCooldown at Timeout cancels
		// them. With Timeout 5 that is four or five ticks, depending on which call runs first at
		// the five-second mark.
		InvokeRepeating("PlayTick", 1.0f, 1.0f);
		Invoke("EndCooldown", Timeout);
	}
	
	void PreAction ()
	{
		MyRecordable.IsBusy = true;
		
		Global.Instance.BlockInteraction("Push Button Timed");
	
		SoundManager.PlaySFX("PushButton", false, 0, 1.0f, 1.0f, MyTransform.position);
	}
	
	void Start ()
	{
		if (SaveLoad.Instance.KeyExistsBool(MyRecordable.GlobalId + ":_isDeactivated"))
			_isDeactivated = SaveLoad.Instance.LoadBool(MyRecordable.GlobalId + ":_isDeactivated");
		else
			_isDeactivated = false;
	}
}
