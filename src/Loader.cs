/*
 * Drives the loading screen. Start shows a random tip and removes it from Global's tip list, shows
 * the destination's image and the playtime, flushes PlayerPrefs and posts a snapshot of party
 * statistics to a web server. After the request finishes, the scene named by Global.LoaderLocation
 * loads after a short delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Loader : MonoBehaviour
{
    // Loader class singleton
    private static Loader _privateInstance = null;
    public static Loader Instance
    {
        get
        {
            if (_privateInstance == null)
            {
                _privateInstance = (Loader)FindObjectOfType(typeof(Loader));
            }
            return _privateInstance;
        }
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, which lets it yield on the web request.
    /// </summary>
    public IEnumerator Start()
    {
        // Refills only once every tip has been shown and removed.
        if (Global.Instance.Tips.Count == 0)
        {
            Global.Instance.FillTips();
        }
        // The int overload of Random.Range excludes the upper bound, so with 14 tips the index
        // runs from 0 to 13.
        int tipIndex = UnityEngine.Random.Range(0, Global.Instance.Tips.Count);
        GameObject.Find("LabelTip").GetComponent<UILabel>().text = Global.Instance.Tips[tipIndex];
        Global.Instance.Tips.RemoveAt(tipIndex);
        // The sprite name is the destination scene name, so the atlas needs one sprite named after
        // each location.
        GameObject.Find("SpriteLoaderImage").GetComponent<UISprite>().spriteName = Global.Instance.LoaderLocation;
        GameObject.Find("LabelPlaytime").GetComponent<UILabel>().text = Party.Instance.GetPlaytimeAsString();

        // Flushes pending PlayerPrefs changes to disk on every loading screen.
        PlayerPrefs.Save();

        WWWForm form = new WWWForm();
        form.AddField("destscene", Global.Instance.LoaderLocation);
        form.AddField("destspawn", Global.Instance.LoaderSpawnPoint);
        form.AddField("averagelevel", Party.Instance.AverageCharacterLevel());
        form.AddField("arrows", Party.Instance.ArrowCount);
        form.AddField("gold", Party.Instance.GoldCount);
        form.AddField("totems", Party.Instance.TotemCount);
        form.AddField("hpotions", Party.Instance.CountItemByPrefabName("Itm_Potion_Health"));
        form.AddField("mpotions", Party.Instance.CountItemByPrefabName("Itm_Potion_Mana"));
        form.AddField("epotions", Party.Instance.CountItemByPrefabName("Itm_Potion_Empty"));
        form.AddField("rreeds", Party.Instance.CountItemByPrefabName("Itm_Reed_Red"));
        form.AddField("breeds", Party.Instance.CountItemByPrefabName("Itm_Reed_Blue"));
        form.AddField("pickaxes", Party.Instance.CountItemByPrefabName("Itm_Pickaxe"));
        form.AddField("roguetools", Party.Instance.CountItemByPrefabName("Itm_Thieves_Tools"));
        form.AddField("playtime", Party.Instance.Playtime);
        form.AddField("party", Party.Instance.GetPartySummaryString());

        // The form carries the destination, the average level and the counts of arrows, gold,
        // totems, potions, reeds, pickaxes and tools, plus playtime and the party summary.
        WWW www = new WWW("http://www.gamestudio.example/php/tdp_insertLevelComplete.php", form);
        yield return www;

        // The next scene follows 1 second after the response in debug mode and 5 seconds after it
        // otherwise.
        if (Global.Instance.DebugModeBase) { Invoke("LoadNewLocation", 1f); }
        else { Invoke("LoadNewLocation", 5f); }
    }

    private void LoadNewLocation()
    {
        // The location name must match a scene included in the build.
        UnityEngine.SceneManagement.SceneManager.LoadScene(Global.Instance.LoaderLocation);
    }
}
