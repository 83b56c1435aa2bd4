using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Sign : MonoBehaviour
{
	public string Caption;
	public List<string> Targets = new List<string>();

	// Called by: Engine
	void OnTap(TapGesture gesture)
	{
		if (!Player.Instance.IsMoving)
		{
			if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance && Global.Instance.IsInteractionEnabled())
			{
				if (UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root") // Only if we're not tapping the UI.
				{
					// The targets are set before SignShow; they fire when the sign is closed.
					Global.Instance.SignTargets = Targets;
					InterfaceResponse.Instance.SignShow(Caption);
				}
			}
		}
	}
}
