/*
 * Returns from the credits screen to the main menu: the first Previous call plays a click and,
 * after the global press delay, loads the MainMenu scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Credits : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Set on the first press and never cleared, so repeated clicks during the delay schedule only
    /// one scene load.
    /// </summary>
    private bool _pressedPrevious;
    private static Credits _privateInstance = null;

    #endregion Variables

    #region Properties

    public static Credits Instance
    {
        get
        {
            if (_privateInstance == null)
            {
                _privateInstance = (Credits)FindObjectOfType(typeof(Credits));
            }
            return _privateInstance;
        }
    }

    #endregion Properties

    #region Methods

    public void Previous()
    {
        if (!_pressedPrevious)
        {
            _pressedPrevious = true;
            SoundManager.PlaySFX("Click", false);
            Invoke("PreviousAction", Global.Instance.ButtonPressDelay);
        }
    }

    private void PreviousAction()
    {
        SceneManager.LoadScene("MainMenu");
    }

    #endregion Methods
}
