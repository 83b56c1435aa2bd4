/*
 * Tapping the letter within touch range, while the player is still and not over UI, opens it
 * through InterfaceResponse.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Letter : MonoBehaviour
{
	public string Content;
	public string Target;

	// Called by: Engine
	void OnTap(TapGesture gesture)
	{
		if (!Player.Instance.IsMoving)
		{
			if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance && Global.Instance.IsInteractionEnabled())
			{
				if (UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root") // Only if we're not tapping the UI.
				{
					// Content and Target are set before Letter_Pressed so that call can read them.
					InterfaceResponse.Instance.LetterContent = Content;
					InterfaceResponse.Instance.LetterTarget = Target;
					InterfaceResponse.Instance.Letter_Pressed();
				}
			}
		}
	}
}
