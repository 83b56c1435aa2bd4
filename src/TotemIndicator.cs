/*
 * Lights a child Light once the party holds at least TotemCountRequirement totems, checking every
 * three seconds from three seconds after Start and stopping after it lights.
 */
using UnityEngine;

public class TotemIndicator : MonoBehaviour
{
    public int TotemCountRequirement;

    private Light _myLight;

    private void Awake()
    {
        _myLight = transform.GetComponentInChildren<Light>();
    }

    private void Start()
    {
        InvokeRepeating("UpdateLightState", 3f, 3f);
    }

    private void UpdateLightState()
    {
        if (Party.Instance.TotemCount >= TotemCountRequirement)
        {
            _myLight.enabled = true;
            CancelInvoke("UpdateLightState");
        }
        else
            _myLight.enabled = false;
    }
}
