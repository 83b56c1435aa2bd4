using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Decoration that shows one random caption and fires its targets each time it is tapped, with no
/// saved state.
/// </summary>
[RequireComponent (typeof (BoxCollider))]
public class Ornamentation : MonoBehaviour
{
  #region Public Variables

  public List<string> Captions = new List<string>();
  public List<string> Targets = new List<string>();

  #endregion

  #region Event Functions

  // When you tap this object's collider.
  void OnTap(TapGesture gesture)
  {
    if (!Player.Instance.IsMoving)
    {
      // This will ensure we tapped closely to this collider, rather than through it or somewhere near it
      // Hits farther than 1 unit away are ignored, so taps through or near the decoration do
      // nothing.
      if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance && Global.Instance.IsInteractionEnabled())
      {
        if (UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root")
        {
          if (Captions.Count > 0)
          {
            // Int Random.Range excludes Captions.Count, so any caption can be picked.
            Location.Instance.ShowNarration(Captions[Random.Range(0, Captions.Count)]);
          }
          if (Targets.Count > 0)
          {
            // Targets fire on every tap, not only once.
            StartCoroutine(Location.Instance.ActionTargets(Targets, 0f));
          }
        }
      }
    }
  }
  
  #endregion
}
