/*
 * Owns a set of child FloorswitchGroupMember plates. On each report, if every child is pressed, it
 * awards Global.XpAward_Puzzle, fires Targets after 0.5 s and deactivates all members so they stop
 * responding.
 */
using System.Collections.Generic;

using UnityEngine;

public class FloorswitchGroupParent : MonoBehaviour {
	public List<string> Targets = new List<string>();

	public Transform MyTransform {
		get;
		set;
	}
	
	#region Utility Methods
	
	public void GroupDeactivate() {
		FloorswitchGroupMember[] floorswitches = MyTransform.GetComponentsInChildren<FloorswitchGroupMember>();
		
		foreach(FloorswitchGroupMember member in floorswitches) {
			member.IsDeactivated = true;
		}
	}
	
	/// <summary>
	/// Returns true when every child member reports IsResolved; one unpressed child stops the scan
	/// early.
	/// </summary>
	public bool IsGroupResolved() {
		bool resolved = true;
		
		FloorswitchGroupMember[] floorswitches = MyTransform.GetComponentsInChildren<FloorswitchGroupMember>();
		
		foreach(FloorswitchGroupMember member in floorswitches) {
			if (!member.IsResolved()) {
				resolved = false;
				break;
			}
		}
		
		if (resolved) {
			Party.Instance.AwardXp(Global.XpAward_Puzzle, true, -1);
			
			StartCoroutine(Location.Instance.ActionTargets(Targets, 0.5f));
			
			// Deactivating every member stops further trigger events, so the reward cannot be
			// granted again by leaving and re-entering.
			GroupDeactivate();
		}
		
		return resolved;
	}
	
	void Awake() {
		MyTransform = transform;
	}
	
	#endregion
}
