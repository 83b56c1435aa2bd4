/*
 * Removes its own object half a second after it starts.
 */
using UnityEngine;

public class WeaponSlash : MonoBehaviour
{
    #region Methods

    private void Start()
    {
        Destroy(gameObject, 0.5f);
    }

    #endregion Methods
}
