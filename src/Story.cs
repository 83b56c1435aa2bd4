/*
 * Handles the Story screen's Next button: after the click sound and delay, it deletes all saved
 * data and makes sure map "0" is listed once in Party.Instance.Maps. It then loads either
 * Global.Instance.DebugLevel, when that string is not empty, or location "0".
 */
using System;
using UnityEngine;

public class Story : MonoBehaviour
{
    #region Fields

    private GameObject _debugLevelControl = null;
    private Boolean _pressedButton = false;
    private static Story _privateInstance = null;
    private Boolean _showingDebugLevelControl = false;

    #endregion

    #region Properties

    public static Story Instance
    {
        get
        {
            // If the private instance isn't initialized, search the scene graph
            if (_privateInstance == null)
            {
                _privateInstance = (Story)FindObjectOfType(typeof(Story));
            }

            return _privateInstance;
        }
    }

    #endregion

    #region Methods

    public void Next_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;
            SoundManager.PlaySFX("Click");
            Invoke("Next_Action", Global.Instance.ButtonPressDelay);
        }
    }
    #endregion

    #region Events

    void Awake()
    {
        // The debug field is hidden at once; _showingDebugLevelControl is never set true here, so
        // Next_Action never reads the debug field.
        _debugLevelControl = GameObject.Find("TextDebugLevel");
        _debugLevelControl.SetActive(false);
    }

    private void Next_Action()
    {
        // Saved data is deleted before any location loads, so the new game does not mix with an
        // earlier save.
        SaveLoad.Instance.DeleteAllSavedData();
        
        if (_showingDebugLevelControl == true)
        {
            Global.Instance.DebugLevel = _debugLevelControl.GetComponent<UIInput>().value;
        }
        // The Contains check keeps "0" from being added twice if this runs more than once.
        if (!(Party.Instance.Maps.Contains("0")))
        {
            Party.Instance.Maps.Add("0");
        }

        // A non-empty DebugLevel replaces location "0", and the fourth argument passed with it
        // differs.
        if (Global.Instance.DebugLevel.Length > 0)
        {
            Global.Instance.LoadLocation(Global.Instance.DebugLevel, 1, "N", false);
        }
        else
        {
            Global.Instance.LoadLocation("0", 1, "E", false);
        }
    }
    #endregion
}
