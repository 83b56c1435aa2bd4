/*
 * Checks its child levers each time one finishes a swing. Once every LeverGroupMember under this
 * transform is resolved, it awards puzzle XP, actions Targets after 0.5 s and deactivates
 * DeactivationTargets. It then sets IsDeactivated on every member, so taps no longer move them.
 */
using UnityEngine;

public class LeverGroupParent : MonoBehaviour
{
	public System.Collections.Generic.List<string> DeactivationTargets = new System.Collections.Generic.List<string>();
	public System.Collections.Generic.List<string> Targets = new System.Collections.Generic.List<string>();
	public Transform MyTransform { get; set; }
	
	public void GroupDeactivate()
	{
		LeverGroupMember[] _members = MyTransform.GetComponentsInChildren<LeverGroupMember>();
		foreach (LeverGroupMember _member in _members)
		{
			_member.IsDeactivated = true;
		}
	}
	
	public void IsGroupResolved()
	{
		bool _allResolved = true;
		
		// The default GetComponentsInChildren skips inactive children, so their levers are not
		// checked; with no members the group counts as resolved.
		LeverGroupMember[] _members = MyTransform.GetComponentsInChildren<LeverGroupMember>();
		foreach (LeverGroupMember _member in _members)
		{
			if (!_member.IsResolved())
			{
				_allResolved = false;
				break;
			}
		}
		
		if (_allResolved)
		{
			Party.Instance.AwardXp(Global.XpAward_Puzzle, true, -1);
			StartCoroutine(Location.Instance.ActionTargets(Targets, 0.5f));
			StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, .0f));
			GroupDeactivate();
		}
	}
	
	void Awake()
	{
		MyTransform = transform;
	}
}
