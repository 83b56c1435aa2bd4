/*
 * Shows a loading scene for a fixed time: Start frees assets no longer referenced, then after
 * seven seconds loads the scene named by Global's LoaderLocation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FinalLoader : MonoBehaviour
{
    #region Variables

    private static FinalLoader _privateInstance = null;

    #endregion Variables

    #region Properties

    public static FinalLoader Instance
    {
        get
        {
            if (_privateInstance == null)
            {
                _privateInstance = (FinalLoader)FindObjectOfType(typeof(FinalLoader));
            }
            return _privateInstance;
        }
    }

    #endregion Properties

    #region Methods

    public void Start()
    {
        // Cleanup leftover assets!
        Resources.UnloadUnusedAssets();

        // Invoke waits in scaled game time, so a time scale of zero holds the load.
        Invoke("LoadNewLocation", 7f);
    }

    private void LoadNewLocation()
    {
        SceneManager.LoadScene(Global.Instance.LoaderLocation);
    }

    #endregion Methods
}
