/*
 * One button in a sequence puzzle. A press plays the punch animation, fires this button's own
 * Targets, and reports its ButtonString to the PushButtonGroupParent on the parent transform. The
 * parent appends these strings and, once the right sequence appears, locks every member through
 * IsDeactivated. The Recordable's busy flag and the "Push Button" interaction block last from
 * PreAction until EndCooldown, half a second after PostAction. Save writes the flag only while the
 * button is locked, and Start reads it back.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Recordable))]
[RequireComponent(typeof(BoxCollider))]

public class PushButtonGroupMember : MonoBehaviour
{
	// Declarations
	public string AlternateFailText = string.Empty;
	
	public string ButtonString = string.Empty;
	
	public List<string> Targets = new List<string>();
	
	// Accessors
	public bool IsDeactivated
	{
		get;
		set;
	}
	
	public PushButtonGroupParent MyPushButtonGroupParent
	{
		get;
		set;
	}
	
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
		// A tap during the busy window does nothing and gives no fail message.
		if (!MyRecordable.IsBusy)
			iTween.PunchPosition(PushButtonActual, iTween.Hash("z", -0.01f, "time", 1.0f, "onstart", "PreAction", "onstarttarget", gameObject, "oncomplete", "PostAction", "oncompletetarget", gameObject));
	}
	
	public void Save ()
	{
		if (IsDeactivated)
			SaveLoad.Instance.SaveBool(string.Format("{0}{1}", MyRecordable.GlobalId, ":IsDeactivated"), IsDeactivated, string.Empty);
	}
	
	//  Messages
	void Awake ()
	{
		MyRecordable = GetComponent(typeof(Recordable)) as Recordable;
		
		MyTransform = transform;
		
		PushButtonActual = MyTransform.Find("Prop_Push_Button_Actual").gameObject;
		
		// The immediate parent must carry a PushButtonGroupParent, because PostAction calls into
		// this reference directly.
		MyPushButtonGroupParent = MyTransform.parent.GetComponent<PushButtonGroupParent>();
	}
	
	void EndCooldown ()
	{
		MyRecordable.IsBusy = false;
		
		Global.Instance.UnblockInteraction("Push Button");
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
			
			if (IsDeactivated)
			{
				SoundManager.PlaySFX("Negative", false, 0, 1.0f, 1.0f, Player.Instance.MyTransform.position);
				
				if (AlternateFailText.Length > 0)
					Location.Instance.Feedback.Add(string.Format("The [{0}]Button[-] won't budge! {1}", Global.Instance.ColorSecondary, AlternateFailText));
				else
					Location.Instance.Feedback.Add(string.Format("The [{0}]Button[-] won't budge!", Global.Instance.ColorSecondary));
			}
			else
				Action();
		}
	}
	
	/// <summary>
	/// The string is reported when the animation ends, not on the tap, so the parent records
	/// presses in completion order.
	/// </summary>
	void PostAction ()
	{
		if (Targets.Count > 0)
			StartCoroutine(Location.Instance.ActionTargets(Targets, 0.0f));
		
		MyPushButtonGroupParent.IsGroupResolved(ButtonString);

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
		// A missing key leaves the member unlocked.
		if (SaveLoad.Instance.KeyExistsBool(MyRecordable.GlobalId + ":IsDeactivated"))
			IsDeactivated = SaveLoad.Instance.LoadBool(MyRecordable.GlobalId + ":IsDeactivated");
		else
			IsDeactivated = false;
	}
}
