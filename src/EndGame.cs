/*
 * Fills the end-of-game screen and returns to the main menu. Start runs as a coroutine. It shows
 * the party's playtime, downloads four comma-separated totals and adds this finished run to them.
 * It then displays the result and posts the updated totals back. If the download fails or cannot
 * be parsed, every figure shows as Unknown and nothing is posted. MainMenu_Pressed guards the menu
 * button with a one-way flag, so only the first press schedules the scene load.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndGame : MonoBehaviour
{
    #region Variables

    private GameObject _debugLevelControl;
    /// <summary>
    /// Never reset, so only the first MainMenu_Pressed call schedules the scene load.
    /// </summary>
    private bool _pressedButton;
    private static EndGame _privateInstance = null;
    private bool _showingDebugLevelControl;

    #endregion Variables

    #region Properties

    /// <summary>
    /// Finds the scene's EndGame on first access and caches it; while none exists it stays null and
    /// the search repeats on the next access.
    /// </summary>
    public static EndGame Instance
    {
        get
        {
            if (_privateInstance == null)
            {
                _privateInstance = (EndGame)FindObjectOfType(typeof(EndGame));
            }
            return _privateInstance;
        }
    }

    #endregion Properties

    #region Methods

    public void MainMenu_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;
            SoundManager.PlaySFX("Click", false);
            Invoke("MainMenu_Action", Global.Instance.ButtonPressDelay);
        }
    }

    private void MainMenu_Action()
    {
        SceneManager.LoadScene("MainMenu");
    }

    private IEnumerator Start()
    {
        GameObject.Find("LabelTotalPlaytime").GetComponent<UILabel>().text = string.Format("Your Play Time: [F7D708]{0}[-]", Party.Instance.GetPlaytimeAsString());

        var completed = -1;
        var allstatues = -1;
        var allorbs = -1;
        var averageplaytime = -1;

        var wwwGetAllStats = new WWW("http://stats.example/php/tdp_getAllStats_ios.php");
        yield return wwwGetAllStats;
        // A network error or an empty body yields an empty array, which fails the length check
        // below and leads to the Unknown branch.
        string[] subStrings = wwwGetAllStats.error == null && wwwGetAllStats.text.Length > 0 ? wwwGetAllStats.text.Split(',') : new string[0];
        // Needs at least four fields, read in the order completed, all statues, all orbs, average
        // playtime; extra fields are ignored, and the first failed parse stops the chain and falls
        // to the Unknown text.
        if (subStrings.Length >= 4
            && int.TryParse(subStrings[0].Trim(), out completed)
            && int.TryParse(subStrings[1].Trim(), out allstatues)
            && int.TryParse(subStrings[2].Trim(), out allorbs)
            && int.TryParse(subStrings[3].Trim(), out averageplaytime))
        {
            // Add one to the current value to account for a [new] completed game.
            completed++;

            /* Statues! */
            if (Party.Instance.TotemCount == Global.TotemMaximum)
            {
                // Add one to the current value to account for a [new] completed game where the party found ALL statues.
                allstatues++;
            }

            /* Orbs! */
            if (Party.Instance.HasItem("Itm_Stone_Vitality") && Party.Instance.HasItem("Itm_Stone_Strength") && Party.Instance.HasItem("Itm_Stone_Mana") && Party.Instance.HasItem("Itm_Stone_Intellect") && Party.Instance.HasItem("Itm_Stone_Health") && Party.Instance.HasItem("Itm_Stone_Dexterity"))
            {
                // Add one to the current value to account for a [new] completed game where the party found ALL 6 STONES!
                allorbs++;
            }

            // Calculate average playtime: (Current + New) / 2.
            averageplaytime = Mathf.CeilToInt((averageplaytime + Party.Instance.Playtime) / 2f);

            if (completed > -1)
            {
                // The averaged playtime shown is half the sum of the stored average and this run,
                // rounded up; for example, a stored 1000 and this run's 3001 give ceil(2000.5) =
                // 2001.
                GameObject.Find("LabelInfo").GetComponent<UILabel>().text = string.Format("[{0}]{1}[-] Player(s) Completed The Game\n[{2}]{3}[-] Player(s) Found All [{4}]{5}[-] [{6}]Statues[-]\n[{7}]{8}[-] Player(s) Found All [{9}]6[-] [{10}]Xorbs[-]\nAverage Playtime [{11}]{12}[-]", Global.Instance.ColorPositive, completed, Global.Instance.ColorPositive, allstatues, Global.Instance.ColorPositive, Global.TotemMaximum, Global.Instance.ColorSecondary, Global.Instance.ColorPositive, allorbs, Global.Instance.ColorPositive, Global.Instance.ColorSecondary, Global.Instance.ColorSecondary, Party.Instance.GetPlaytimeAsStringByPlaytime(averageplaytime));
            }


            // Posts the incremented totals and the new average back as form fields, so the next
            // finished game builds on them; the response is awaited but not read.
            var formUpdateAllStats = new WWWForm();
            formUpdateAllStats.AddField("completed", completed);
            formUpdateAllStats.AddField("allstatues", allstatues);
            formUpdateAllStats.AddField("allorbs", allorbs);
            formUpdateAllStats.AddField("averageplaytime", averageplaytime);
            var wwwUpdateAllStats = new WWW("http://stats.example/php/tdp_updateAllStats_ios.php", formUpdateAllStats);
            yield return wwwUpdateAllStats;
        }
        else
        {
            // Same layout as the success text, with Unknown in place of each count and the
            // playtime; the statue maximum still comes from Global.
            GameObject.Find("LabelInfo").GetComponent<UILabel>().text = string.Format("[{0}]{1}[-] Player(s) Completed The Game\n[{2}]{3}[-] Player(s) Found All [{4}]{5}[-] [{6}]Statues[-]\n[{7}]{8}[-] Player(s) Found All [{9}]6[-] [{10}]Xorbs[-]\nAverage Playtime [{11}]{12}[-]", Global.Instance.ColorPositive, "Unknown", Global.Instance.ColorPositive, "Unknown", Global.Instance.ColorPositive, Global.TotemMaximum, Global.Instance.ColorSecondary, Global.Instance.ColorPositive, "Unknown", Global.Instance.ColorPositive, Global.Instance.ColorSecondary, Global.Instance.ColorSecondary, "Unknown");
        }
    }

    #endregion Methods
}
