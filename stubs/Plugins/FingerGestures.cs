// Stand-in for the FingerGestures touch kit: the tap and drag gestures the host sends as OnTap/OnDrag, carrying the real raycast hit.
using UnityEngine;

/// <summary>The phases of a gesture that lasts (a drag).</summary>
public enum ContinuousGesturePhase
{
    Started,
    Ended,
}

/// <summary>What the ray from the screen point hit.</summary>
public struct ScreenRaycastData
{
    public RaycastHit Hit3D;
}

/// <summary>Base of the gestures; the host fills Raycast with the physics hit under the pointer.</summary>
public class Gesture
{
    public ScreenRaycastData Raycast;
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
