/*
 * Collects the ButtonString of each member pressed into a running string. When that string
 * contains CorrectString, it awards puzzle XP, fires Targets after 0.5 seconds and locks all child
 * members.
 */
using UnityEngine;
using System.Collections.Generic;

public class PushButtonGroupParent : MonoBehaviour
{
	// Declarations
	private string _currentString;
	
	public string CorrectString = string.Empty;
	
	public List<string> Targets = new List<string>();
	
	// Accessors
	public Transform MyTransform
	{
		get;
		set;
	}
	
	//  Methods
	public void GroupDeactivate ()
	{
		PushButtonGroupMember[] allGroupMembers = MyTransform.GetComponentsInChildren<PushButtonGroupMember>();
	
		foreach (PushButtonGroupMember member in allGroupMembers)
			member.IsDeactivated = true;
	}
	
	public void IsGroupResolved (string incomingString)
	{
		// The string only grows, so a match can start anywhere: with CorrectString "BAC", the
		// presses B, B, A, C give "BBAC", which contains "BAC" and resolves the puzzle.
		_currentString += incomingString;
		
		if (_currentString.Contains(CorrectString) == true)
		{
			Party.Instance.AwardXp(Global.XpAward_Puzzle, true);
			StartCoroutine(Location.Instance.ActionTargets(Targets, 0.5f));
			GroupDeactivate();
		}
	}
	
	//  Messages
	void Awake ()
	{
		MyTransform = transform;
	}
	
	void Start ()
	{
		_currentString = string.Empty;
	}
}
