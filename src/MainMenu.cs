/*
 * Controls the main menu scene. Each button handler sets a shared flag, plays a click and invokes
 * its matching _Action method after Global.ButtonPressDelay, and that method clears the flag. The
 * load panel disables the main menu interface, fills a grid from SaveLoad's saves, and requires
 * two presses to delete a save. Start reads stored save entries, sets the Load Game button and
 * fetches the message of the day once, caching it in Global.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{
    GameObject _interfaceMainMenuLoad;
    /// <summary>
    /// _pressedButton allows only one pending delayed action at a time. _pressedLoadGameDelete
    /// records that Delete has been pressed once and now waits for the confirming press.
    /// </summary>
    bool _pressedButton, _pressedLoadGameDelete;

    // MainMenu class singleton
    private static MainMenu _privateInstance = null;
    public static MainMenu Instance
    {
        get
        {
            if (_privateInstance == null)
            {
                _privateInstance = (MainMenu)FindObjectOfType(typeof(MainMenu));
            }
            return _privateInstance;
        }
    }

    public UILabel LabelLoadGameDelete { get; set; }
    public UILabel LabelLoadGameName { get; set; }
    /// <summary>
    /// Empty means no save is selected. Grid entries are named with save Ids, and the load and
    /// delete actions pass this value to SaveLoad.
    /// </summary>
    public string SelectedLoadGameEntry { get; set; }

    /// <summary>
    /// DeleteAll removes every PlayerPrefs key, including the settings Global saves and the
    /// save-game entries.
    /// </summary>
    public void ClearGameData()
    {
        PlayerPrefs.DeleteAll();
    }

    // CLICK - CREDITS
    public void Credits_Pressed()
    {
        // Later presses are ignored until the delayed action clears _pressedButton. The delay lets
        // the click sound play before the action runs.
        if (!_pressedButton)
        {
            _pressedButton = true;
            SoundManager.PlaySFX("Click", false, 0f, 1f, 1f, Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            // Invoke finds the target by name, so each _Action method must keep the name used
            // here.
            Invoke("Credits_Action", Global.Instance.ButtonPressDelay);
        }
    }

    // CLICK - LOAD GAME
    public void LoadGame_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;
            SoundManager.PlaySFX("Click", false, 0f, 1f, 1f, Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            Invoke("LoadGame_Action", Global.Instance.ButtonPressDelay);
        }
    }

    // CLICK - LOAD GAME CLOSE
    public void LoadGameClose_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;
            SoundManager.PlaySFX("Click", false, 0f, 1f, 1f, Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            Invoke("LoadGameClose_Action", Global.Instance.ButtonPressDelay);
        }
    }

    // CLICK - LOAD GAME DELETE
    public void LoadGameDelete_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;
            SoundManager.PlaySFX("Click", false, 0f, 1f, 1f, Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            // Only schedules the delete action; the two-step confirmation happens in
            // LoadGameDelete_Action.
            Invoke("LoadGameDelete_Action", Global.Instance.ButtonPressDelay);
        }
    }

    // CLICK - LOAD GAME LOAD
    public void LoadGameLoad_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;
            SoundManager.PlaySFX("Click", false, 0f, 1f, 1f, Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            Invoke("LoadGameLoad_Action", Global.Instance.ButtonPressDelay);
        }
    }

    // CLICK - NEW GAME
    public void NewGame_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;
            SoundManager.PlaySFX("Click", false, 0f, 1f, 1f, Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            Invoke("NewGame_Action", Global.Instance.ButtonPressDelay);
        }
    }

    // CLICK - LORRITEC
    public void LorriTec_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;
            SoundManager.PlaySFX("Click", false, 0f, 1f, 1f, Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            Invoke("LorriTec_Action", Global.Instance.ButtonPressDelay);
        }
    }

    // CLICK - QUIT GAME
    public void QuitGame_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;
            SoundManager.PlaySFX("Click", false, 0f, 1f, 1f, Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
            Invoke("QuitGame_Action", Global.Instance.ButtonPressDelay);
        }
    }

    // Awaken before Start
    void Awake()
    {
        // GameObject.Find only finds active objects, so these lookups run while the load panel is
        // still active, before it is hidden below.
        _interfaceMainMenuLoad = GameObject.Find("InterfaceLoad");
        LabelLoadGameName = GameObject.Find("LabelLoadGameName").GetComponent<UILabel>();
        LabelLoadGameDelete = GameObject.Find("LabelLoadDelete").GetComponent<UILabel>();

        // hide the interfaces
        NGUITools.SetActive(_interfaceMainMenuLoad, false);

        // Clear the selected game name
        SelectedLoadGameEntry = string.Empty;
    }

    // CLICK - CREDITS (delayed)
    private void Credits_Action()
    {
        // The flag is cleared before leaving the scene, like every other _Action method.
        _pressedButton = false;
        SceneManager.LoadScene("Credits");
    }
    // CLICK - LORRITEC (delayed)
    private void LorriTec_Action()
    {
        _pressedButton = false;
        // Opens the page in the system browser while the menu stays loaded.
        Application.OpenURL("http://www.publisher.example/wordpress/other-games/");
    }

    // Remove all entries from the Load Game List
    private void DestroyLoadGameList()
    {
        // Destroy removes objects at the end of the frame, so the old entries still exist during
        // the current frame.
        GameObject loadGrid = GameObject.Find("GridLoadGames");
        foreach (Transform child in loadGrid.transform)
        {
            Destroy(child.gameObject);
        }
    }

    // CLICK - LOAD GAME (delayed)
    private void LoadGame_Action()
    {
        _pressedButton = false;
        LoadGameShow();
    }
    // CLICK - LOAD GAME CLOSE (delayed)
    private void LoadGameClose_Action()
    {
        _pressedButton = false;
        ResetLoadGameDeleteButton();
        LoadGameHide();
    }
    // CLICK - LOAD GAME DELETE (delayed)
    private void LoadGameDelete_Action()
    {
        _pressedButton = false;
        // With no selection, only a negative sound plays. The first press arms deletion and
        // changes the label to "Confirm". The second press deletes, rebuilds the list and resets
        // the label.
        if (SelectedLoadGameEntry.Length > 0)
        {
            if (_pressedLoadGameDelete)
            {
                SaveLoad.Instance.DeleteGame(SelectedLoadGameEntry);
                DestroyLoadGameList();
                PopulateLoadGameList();
                ResetLoadGameDeleteButton();
            }
            else
            {
                _pressedLoadGameDelete = true;
                LabelLoadGameDelete.text = "Confirm";
            }
        }
        else
        {
            SoundManager.PlaySFX("Negative", false, 0f, 1f, 1f, Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        }
    }
    private void LoadGameHide()
    {
        // The main menu is made interactive again before the panel is deactivated.
        DestroyLoadGameList();
        Global.Instance.SetInterfaceIsInteractive("InterfaceMainMenu", true);
        NGUITools.SetActive(_interfaceMainMenuLoad, false);
    }

    // CLICK - LOAD GAME LOAD (delayed)
    private void LoadGameLoad_Action()
    {
        _pressedButton = false;
        // Any armed delete confirmation is dropped so it cannot carry over to the next visit to
        // the panel.
        ResetLoadGameDeleteButton();
        if (SelectedLoadGameEntry.Length > 0)
        {
            // The panel is closed and the main menu restored before SaveLoad takes over the load.
            LoadGameHide();
            SaveLoad.Instance.ExecuteLoadGame(SelectedLoadGameEntry);
        }
        else
        {
            SoundManager.PlaySFX("Negative", false, 0f, 1f, 1f, Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        }
    }
    private void LoadGameShow()
    {
        // The main menu's controls are disabled first so only the load panel responds while it is
        // open.
        Global.Instance.SetInterfaceIsInteractive("InterfaceMainMenu", false);
        NGUITools.SetActive(_interfaceMainMenuLoad, true);
        PopulateLoadGameList();
    }

    // CLICK - NEW GAME (delayed)
    private void NewGame_Action()
    {
        _pressedButton = false;
        // Clearing the current save id and resetting the party keeps a previously loaded game out
        // of the new one.
        SaveLoad.Instance.CurrentSaveGuid = string.Empty;
        Party.Instance.PartyReset();
        SceneManager.LoadScene("PartyBuilder");
    }

    // Populate the Load Game List (SCROLLVIEW)
    private void PopulateLoadGameList()
    {
        GameObject loadGrid = GameObject.Find("GridLoadGames");
        UIGrid gridLoadGames = loadGrid.GetComponent<UIGrid>();
        GameObject loadScrollView = GameObject.Find("ScrollViewLoadGames");
        UIScrollView scrollLoadGames = loadScrollView.GetComponent<UIScrollView>();
        // LoadGameEntry is the template that NGUITools.AddChild clones under the grid, so it must
        // be active when this runs.
        GameObject loadEntry = GameObject.Find("LoadGameEntry");
        SaveLoad.Instance.SortSavedGames();
        foreach (SaveGame thisSave in SaveLoad.Instance.SaveGames)
        {
            GameObject newEntry = NGUITools.AddChild(loadGrid, loadEntry);
            // Each entry shows "Caption (Playtime)" and is named with the save's Id, which is the
            // value used as SelectedLoadGameEntry.
            newEntry.GetComponent<UILabel>().text = string.Format("{0} ({1})", thisSave.Caption, thisSave.Playtime);
            newEntry.name = thisSave.Id;
        }
        // Reposition lays out the new children in the grid, and ResetPosition scrolls the view
        // back to its start.
        gridLoadGames.Reposition();
        scrollLoadGames.ResetPosition();
        // Entries were rebuilt, so any earlier selection is cleared.
        LabelLoadGameName.text = string.Empty;
        SelectedLoadGameEntry = string.Empty;
    }

    // CLICK - QUIT GAME (delayed)
    private void QuitGame_Action()
    {
        _pressedButton = false;
        Application.Quit();
    }

    /// <summary>
    /// Restores the Delete label and disarms the confirmation step.
    /// </summary>
    private void ResetLoadGameDeleteButton()
    {
        LabelLoadGameDelete.text = "Delete";
        _pressedLoadGameDelete = false;
    }

    IEnumerator Start()
    {
        // Entering the menu empties the party's character list.
        Party.Instance.Characters.Clear();
        // Save entries are read only when the key exists; otherwise SaveGames keeps whatever it
        // held.
        if (PlayerPrefs.HasKey("SaveGameEntries"))
        {
            SaveLoad.Instance.ReadSaveGameEntries();
        }
        if (SaveLoad.Instance.SaveGames.Count == 0)
        {
            GameObject.Find("ButtonLoadGame").GetComponent<UIButton>().isEnabled = false;
        }
        else
        {
            GameObject.Find("ButtonLoadGame").GetComponent<UIButton>().isEnabled = true;
        }

        // populate the LiveInfo directly from dl (cache the motd on first success)
        if (Global.Instance.CachedMotd.Length == 0)
        {
            WWW www = new WWW("http://www.gamestudio.example/motd/the_deep_paths_android.txt");
            yield return www;

            // Only a successful response is shown and cached.
            if (www.error == null)
            {
                GameObject.Find("LabelLiveInfo").GetComponent<UILabel>().text = www.text;
                Global.Instance.CachedMotd = www.text;
            }
            else
            {
                GameObject.Find("LabelLiveInfo").GetComponent<UILabel>().text = "Unable to reach the server.";
            }
        }
        else
        {
            GameObject.Find("LabelLiveInfo").GetComponent<UILabel>().text = Global.Instance.CachedMotd;
        }
    }
}
