/*
 * Gives a scene object a persisted GlobalId and a busy flag shared with its sibling components. It
 * relays Action, Deactivate and Save through SendMessage to any component on the same object that
 * defines those methods.
 */
using UnityEngine;
using System;

public class Recordable : MonoBehaviour
{
	// Declarations
	public string GlobalId = string.Empty;
	
	// Accessors
	public bool IsBusy
	{
		get;
		set;
	}
	
	public Transform MyTransform
	{
		get;
		set;
	}
	
	//  Methods
	public void AssignId (string parentGuid = "")
	{
		// An existing id is kept. Otherwise the id is the object name plus either a fresh GUID or
		// the given parentGuid, so an object named "Lever" gets "Lever-" followed by the GUID.
		if (GlobalId == string.Empty)
		{
			if (parentGuid == string.Empty)
				GlobalId = string.Format("{0}-{1}", gameObject.name, Guid.NewGuid().ToString());
			else
				GlobalId = string.Format("{0}-{1}", gameObject.name, parentGuid);
		}
	}
	
	public void CallAction ()
	{
		// DontRequireReceiver means an object with no Action method gets no error.
		SendMessage("Action", SendMessageOptions.DontRequireReceiver);
	}
	
	public void CallDeactivation ()
	{
		SendMessage("Deactivate", SendMessageOptions.DontRequireReceiver);
	}

	public void CallSave ()
	{
		SendMessage("Save", SendMessageOptions.DontRequireReceiver);
	}
	
	//  Messages
	void Awake ()
	{
		MyTransform = transform;
	}
}
