/*
 * Implements a gold pickup. A tap is accepted only when the player is still, the hit is within
 * touch range, interaction is enabled and no UI other than the root is under the touch. It then
 * adds Quantity to the party's gold, reports the new total, tells its parent it was taken, and
 * destroys itself.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Gold : MonoBehaviour
{
	private bool _blockAdditionalTaps;
#region Properties

	public Transform MyTransform { get; set; }
	public int Quantity { get; set; }

#endregion // Properties

	// Called by: Code
	public void Action()
	{
		// This is set first because Destroy only takes effect at the end of the frame, so a second
		// tap in that frame must not add the gold twice.
		_blockAdditionalTaps = true;
		SoundManager.PlaySFX("Gold", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position);

		// This notifies the spawner that parented this pile, and DontRequireReceiver lets a parent
		// without SpawnTaken ignore it.
		if (MyTransform.parent != null)
			MyTransform.parent.SendMessage("SpawnTaken", "Gold", SendMessageOptions.DontRequireReceiver);

		Party.Instance.GoldCount += Quantity;

		Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] picked up [{1}]{2}[-] [{3}]Gold[-]. Now carrying [{4}]{5}[-].", Global.Instance.ColorPrimary, Global.Instance.ColorPositive, Quantity, Global.Instance.ColorSecondary, Global.Instance.ColorPositive, Party.Instance.GoldCount));

		Destroy(gameObject);
	}

	// Called by: Engine
	void Awake()
	{
		MyTransform = transform;
	}

	// Called by: Engine
	void OnTap(TapGesture gesture)
	{
		if (!Player.Instance.IsMoving)
		{
			if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance && Global.Instance.IsInteractionEnabled())
			{
				if (UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root") // Only if we're not tapping the UI.
				{
					if (!_blockAdditionalTaps)
					{
						Action();
					}
				}
			}
		}
	}
}
