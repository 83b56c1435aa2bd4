/*
 * A trigger that, the first time the player enters it or Action is called, sets which of the four
 * party characters are present. It marks each of them Active or Absent, refreshes party presence
 * and actions its Targets. It works only while Global.AllowPartySeparation is on, and it locks
 * itself after firing. The lock is saved and restored like the buttons' lock. With
 * IsTriggeredManually set, Start disables the collider, so Action must come from elsewhere, such
 * as Recordable.CallAction.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Recordable))]
[RequireComponent(typeof(CapsuleCollider))]

public class Roster : MonoBehaviour
{
	// Declarations
	private bool _isDeactivated;
	
	public bool Character0Present = true;
	public bool Character1Present = true;
	public bool Character2Present = true;
	public bool Character3Present = true;
	
	public bool IsTriggeredManually;
	
	public List<string> Targets = new List<string>();
	
	// Accessors
	public Recordable MyRecordable
	{
		get;
		set;
	}
	
	//  Methods
	public void Action ()
	{
		// The lock is set before any change, so every later Action or trigger entry returns here.
		if (_isDeactivated || !Global.Instance.AllowPartySeparation)
			return;
		
		_isDeactivated = true;
		
		// Indexes 0 to 3 need the party to hold at least four characters.
		Party.Instance.Characters[0].IsPresentInParty = Character0Present;
		Party.Instance.Characters[0].Status = Character0Present ? "Active" : "Absent";
		
		Party.Instance.Characters[1].IsPresentInParty = Character1Present;
		Party.Instance.Characters[1].Status = Character1Present ? "Active" : "Absent";
		
		Party.Instance.Characters[2].IsPresentInParty = Character2Present;
		Party.Instance.Characters[2].Status = Character2Present ? "Active" : "Absent";
		
		Party.Instance.Characters[3].IsPresentInParty = Character3Present;
		Party.Instance.Characters[3].Status = Character3Present ? "Active" : "Absent";
		
		Party.Instance.UpdatePartyPresence();

		if (Targets.Count > 0)
			StartCoroutine(Location.Instance.ActionTargets(Targets, 0.0f));
	}
	
	public void Save ()
	{
		if (_isDeactivated)
			SaveLoad.Instance.SaveBool(string.Format("{0}{1}", MyRecordable.GlobalId, ":_isDeactivated"), _isDeactivated, string.Empty);
	}

	//  Messages
	void Awake ()
	{
		MyRecordable = GetComponent(typeof(Recordable)) as Recordable;
	}
	
	void OnTriggerEnter (Collider other)
	{
		// The player is matched by the object name "_Player", not by its tag.
		if (!_isDeactivated && other.name == "_Player" && !IsTriggeredManually)
			Action();
	}
	
	void Start ()
	{
		if (SaveLoad.Instance.KeyExistsBool(MyRecordable.GlobalId + ":_isDeactivated"))
			_isDeactivated = SaveLoad.Instance.LoadBool(MyRecordable.GlobalId + ":_isDeactivated");
		else
			_isDeactivated = false;
	
		if (IsTriggeredManually)
			GetComponent<Collider>().enabled = false;
	}
}
