// Stand-in for the FingerGestures touch kit: the tap and drag gestures the host sends as OnTap/OnDrag, carrying the real raycast hit.
using UnityEngine;

/// <summary>The phases of a gesture that lasts (a drag).</summary>
public enum ContinuousGesturePhase
{
    None,
    Started,
    Updated,
    Ended,
}

/// <summary>What the ray from the screen point hit.</summary>
public struct ScreenRaycastData
{
    public RaycastHit Hit3D;
}

/// <summary>
/// Base of the gestures. The host fills Raycast with the physics hit under the pointer and
/// Selection with the object hit, then sends the gesture to that object.
/// </summary>
public class Gesture
{
    public ScreenRaycastData Raycast;

    /// <summary>The object under the pointer now.</summary>
    public GameObject Selection { get; set; }

    /// <summary>The object under the pointer when the gesture began.</summary>
    public GameObject StartSelection { get; set; }
}

/// <summary>A tap, sent as OnTap(TapGesture).</summary>
public class TapGesture : Gesture
{
}

/// <summary>A drag, sent as OnDrag(DragGesture) once per phase.</summary>
public class DragGesture : Gesture
{
    public ContinuousGesturePhase Phase { get; set; }
}
