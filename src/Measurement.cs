/*
 * Pairs a float surface distance with a RaycastHit value.
 */
using UnityEngine;

public class Measurement {
	public float DistanceFromSurface { get; set; }
	public RaycastHit OriginalHitInfo { get; set; }
}
