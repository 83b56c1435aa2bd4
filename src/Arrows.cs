/// <summary>
/// This script is attached to any Arrows instance added to a scene prefab
/// </summary>
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Arrows : MonoBehaviour
{
	#region Private Variables
	private bool _blockAdditionalTaps;
	#endregion

	#region Properties
	public Transform MyTransform { get; set; }
	#endregion

	#region Methods
	/// <summary>
	/// Activate Arrows
	/// </summary>
	public void Action()
	{
		// Set first so a second tap before Destroy completes cannot add arrows twice.
		_blockAdditionalTaps = true;
		SoundManager.PlaySFX("Arrows", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position);
		// Each pickup always adds Global.ArrowsPerQuiver, and the feedback message shows the
		// same constant.
		Party.Instance.ArrowCount += Global.ArrowsPerQuiver;
		InterfaceResponse.Instance.UpdateCharacterBlockArrowCounts();
		Location.Instance.Feedback.Add(
			string.Format("The [{0}]Party[-] added [{1}]{2}[-] [{3}]Arrows[-] to their supply. Now carrying [{4}]{5}[-].",
			Global.Instance.ColorPrimary,
			Global.Instance.ColorPositive,
			Global.ArrowsPerQuiver,
			Global.Instance.ColorSecondary,
			Global.Instance.ColorPositive,
			Party.Instance.ArrowCount
			)
		);

		// Inform parent we've been collected
		if (MyTransform.parent != null)
		{
			// Lets a spawner parent know the arrows were taken; parents without a SpawnTaken
			// handler are ignored.
			MyTransform.parent.SendMessage("SpawnTaken", "Arrows", SendMessageOptions.DontRequireReceiver);
		}

		// Destroy this gameObject instance
		Destroy(gameObject);
	}

	/// <summary>
	/// Raises the awake event.
	/// </summary>
	private void Awake()
	{
		MyTransform = transform;
	}

	/// <summary>
	/// Player has tapped on the collider
	/// </summary>
	/// <param name="gesture">Gesture.</param>
	private void OnTap(TapGesture gesture)
	{
		if (!Player.Instance.IsMoving)
		{
			// Only reachable within one unit, the adjacent grid cell.
			if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance)
			{
				if (Global.Instance.IsInteractionEnabled())
				{
					// Ignores taps that land on an NGUI widget; the root object counts as no
					// widget.
					if ((UICamera.hoveredObject == null) || (UICamera.hoveredObject.name == "UI Root"))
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
	#endregion
}
