// Stand-in for the PrismEffects post-processing plug-in: a camera component that is only switched on and off.
using UnityEngine;

public class PrismEffects : MonoBehaviour
{
}
