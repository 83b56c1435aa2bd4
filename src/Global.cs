/*
 * Shared singleton component that holds the game's tuning constants, NGUI color codes, user
 * settings, loading-screen hand-off values and two string lists, one that gates interaction and
 * one that records conditional triggers. Start fills the tip list, loads settings from
 * PlayerPrefs, may halve the screen resolution, plays the intro movie and then schedules the main
 * menu scene. LoadLocation writes the destination into the Loader properties before it switches to
 * a loader scene, and that scene reads them back afterwards. Interaction stays enabled only while
 * no requester is registered, and conditional triggers round-trip through a pipe-separated string.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Global : MonoBehaviour
{
    // Constants
    public const float AudioVariationLowThreshold = 0.85f;
    public const int BackstabBlindedAcPenalty = 6;
    public const int CombatBumpTorchChance = 25;
    public const int ConsumableBreakChanceFlask = 50;
    public const int ConsumableBreakChanceLockpick = 50;
    public const int ConsumableBreakChancePickaxe = 40;
    public const int FallingDamage = 500;
    public const int FighterHitDice = 10;
    public const int FrontRowAttackChance = 60;
    /// <summary>
    /// Gold amounts come in minimum and maximum pairs per size: small 8 to 13, medium 18 to 23,
    /// large 28 to 33, each range five wide.
    /// </summary>
    public const int GoldMaximumLarge = 33;
    public const int GoldMaximumMedium = 23;
    public const int GoldMaximumSmall = 13;
    public const int GoldMinimumLarge = 28;
    public const int GoldMinimumMedium = 18;
    public const int GoldMinimumSmall = 8;
    public const int InventoryLimit = 40;
    public const int MageHitDice = 6;
    /// <summary>
    /// FillTips quotes this value in a tip, so the tip text follows it if it changes.
    /// </summary>
    public const int MaximumAutoSaveGames = 3;
    public const int MonsterAoeChance = 25;
    public const int MonsterDropChance = 25;
    public const int MonsterHPMultiplier = 3;
    public const int MonsterSpellCastChance = 70;
    public const int MonsterStatusChanceBase = 20;
    public const int MonsterTeleportChance = 10;
    public const int MpBase = 10;
    public const int NonPrimaryStatCap = 16;
    /// <summary>
    /// FillTips shows this as a percentage ("below 50%"), so it is read as a percent of a
    /// character's Health or Mana.
    /// </summary>
    public const int PotionShortcutThreshold = 50;
    public const int ProjectileLightDistance = 8;
    public const int ProjectileSpeedCast = 200;
    public const int ProjectileSpeedMask = 100;
    public const int RedReedRatio = 60;
    public const int RogueHitDice = 8;
    public const int SecondaryAttackRangeLong = 7;
    public const int SecondaryAttackRangeMedium = 5;
    public const int SecondaryAttackRangeShort = 3;
    public const float TorchLitDistance = 2f;
    public const int TotemMaximum = 14;
    public const int TotemXpGainPercent = 1;
    public const float TouchDistance = 1f;
    public const int WaterHoleSpawnChance = 40;
    public const int XpAward_Bullseye = 25;
    public const int XpAward_Discovery = 25;
    public const int XpAward_Puzzle = 75;
    public const int XpAward_Secret = 50;
    public const int XpAward_SkillUse = 15;
	public const int XpPerLevel = 1100;
	
    public const int AudioOcclusionLong = 7;
    public const int AudioOcclusionMedium = 5;
    public const int AudioOcclusionShort = 3;
    public const int ArrowsPerQuiver = 6;

    // Options
    public float ButtonPressDelay = 0.25f;
    /// <summary>
    /// Six hex digits with no leading '#'. FillTips wraps them as "[RRGGBB]text[-]", the NGUI label
    /// markup that colors text up to the "[-]" closing tag.
    /// </summary>
    public string ColorLetter = "111111";
    public string ColorNarration = "38CCF8";
    public string ColorNegative = "CE0000";
    public string ColorPositive = "9CCF31";
    public string ColorPrimary = "FF9E00";
    public string ColorSecondary = "F7D708";
	public string ColorTutorial = "BB85FF";

    /// <summary>
    /// Kept free of duplicates by AddConditionalTrigger. It is saved by ConditionalTriggers_ToCsv
    /// and restored by ConditionalTriggers_Reconstitute, so an entry must not contain '|', which is
    /// the separator.
    /// </summary>
    public List<string> ConditionalTriggers = new List<string>();
    /// <summary>
    /// Names of requesters that currently block interaction. Interaction is enabled only while this
    /// list is empty.
    /// </summary>
    public List<string> InteractionDisablers = new List<string>();
    public List<string> SignTargets = new List<string>();
    /// <summary>
    /// Rebuilt by FillTips. The loading screen removes each tip it shows and refills the list once
    /// it is empty, so no tip repeats until all have been shown.
    /// </summary>
    public List<string> Tips = new List<string>();

    public bool AllowPartySeparation = false;
    public bool DebugModeBase = false;
    public bool DebugModeMonsters = false;
    public bool DoNotLoadGame = false;

    // Global class singleton (http://unity3d.com/learn/tutorials/projects/2d-roguelike/starting-new-gamesession)
    private static Global _privateInstance = null;
    /// <summary>
    /// Looks the component up with FindObjectOfType on first access and caches it. If no Global
    /// exists in the loaded scenes, this returns null and the lookup is retried on the next access.
    /// </summary>
    public static Global Instance
    {
        get
        {
            if (_privateInstance == null)
            {
                _privateInstance = (Global)FindObjectOfType(typeof(Global));
            }
            return _privateInstance;
        }
    }

    /// <summary>
    /// Empty until the main menu downloads the message of the day. It then holds that text, so
    /// later menu visits skip the request.
    /// </summary>
    public string CachedMotd { get; set; }
    public string DebugLevel { get; set; }
    public bool GamePaused { get; set; }
    /// <summary>
    /// LoaderFacing, LoaderLocation and LoaderSpawnPoint are written by LoadLocation and read by
    /// the loader scene after the scene switch.
    /// </summary>
    public string LoaderFacing { get; set; }
    public string LoaderLocation { get; set; }
    public int LoaderScreenTipIndex { get; set; }
    public int LoaderSpawnPoint { get; set; }
    public bool LockForwardMovementOnly { get; set; }
    public bool MapIsShowing { get; set; }
    public bool SettingAdvancedEffects { get; set; }
    public bool IsRecording { get; set; }
    public bool SettingFeedbackUnderlay { get; set; }
    public string SettingLastInventorySortOrder { get; set; }
    public bool SettingMuteAmbience { get; set; }
    public bool SettingMuteSfx { get; set; }
    public bool SettingOnScreenControls { get; set; }
    public bool SettingReducedDifficulty { get; set; }
    public bool SettingLowResolution { get; set; }
    public enum Statuses { Blind = 0, Poisoned = 1, Weakened = 2 };
    public bool Teleporting { get; set; }

    /// <summary>
    /// Sets the string properties to empty rather than null, because callers such as MainMenu.Start
    /// read CachedMotd.Length directly.
    /// </summary>
    void Awake()
    {
        CachedMotd = string.Empty;
        DebugLevel = string.Empty;
        LoaderScreenTipIndex = 0;
    }

    /// <summary>
    /// Adding a trigger that is already present does nothing, so the list stays a set.
    /// </summary>
    public void AddConditionalTrigger(string newTrigger)
    {
        if (!ConditionalTriggers.Contains(newTrigger)) { ConditionalTriggers.Add(newTrigger); }
    }

    /// <summary>
    /// Any movement in progress is cancelled first. A requester is recorded once however often it
    /// blocks, so a single UnblockInteraction call from it releases its block.
    /// </summary>
    public void BlockInteraction(string requester)
    {
        InterfaceResponse.Instance.CancelMovement();
        if (!InteractionDisablers.Contains(requester)) { InteractionDisablers.Add(requester); }
    }

    /// <summary>
    /// Drops every block at once, whoever registered it.
    /// </summary>
    public void ClearInteractionBlockers()
    {
        InteractionDisablers.Clear();
    }

    // Fill the TIP array
    public void FillTips()
    {
        // Clearing first lets FillTips be called again, as Loader does once the list runs out,
        // without duplicating tips.
        Tips.Clear();
        Tips.Add(string.Format("[{0}]AutoSave[-] entries are automatically deleted whenever you save your game manually.", ColorSecondary));
        // The same format index {1} can appear several times; here it colors both "AutoSave"
        // words.
        Tips.Add(string.Format("A maximum of {0} [{1}]AutoSave[-] entries are maintained. Older [{1}]AutoSave[-] entries are automatically deleted.", MaximumAutoSaveGames, ColorSecondary));
        Tips.Add(string.Format("The game is effectively paused while viewing all dialogs other than your [{0}]Character Sheet[-].", ColorSecondary));
        Tips.Add(string.Format("[{0}]Andokost's[-] home holds many secrets. Be sure to keep your eyes open!", ColorPrimary));
        Tips.Add("Save your game!");
        Tips.Add(string.Format("[{0}]Health[-] and [{1}]Mana[-] regenerate slowly. A defeated character will recover naturally, given time.", ColorSecondary, ColorSecondary));
        Tips.Add(string.Format("The [{0}]Potion Shortcuts[-] appear on the left side of the screen if any character's [{1}]Health[-] or [{2}]Mana[-] falls below {3}%.", ColorSecondary, ColorSecondary, ColorSecondary, PotionShortcutThreshold));
        Tips.Add(string.Format("The [{0}]Potion Shortcuts[-] apply to all characters that require them, so long as there are available [{1}]Potions[-].", ColorSecondary, ColorSecondary));
        Tips.Add(string.Format("Strange [{0}]Reeds[-] are known to sometimes grow around dungeon [{1}]Waterholes[-].", ColorSecondary, ColorSecondary));
        Tips.Add("Melee attacks from the back row suffer a small penalty to hit. Use Ranged attacks when possible.");
        Tips.Add(string.Format("A character or monster afflicted with [{0}]Poison[-] suffers damage every turn until the effect expires.", ColorSecondary));
        Tips.Add(string.Format("A character or monster afflicted with [{0}]Weakness[-] causes less damage when attacking, takes more damage when attacked, and loses their [F7D708]Resistance[-], until the effect expires.", ColorSecondary));
        Tips.Add(string.Format("A character or monster afflicted with [{0}]Blindness[-] misses more often, and is easier to hit, until the effect expires.", ColorSecondary));
        Tips.Add(string.Format("The [{0}]Map[-] automatically aligns to the [{1}]Party's[-] facing.", ColorSecondary, ColorPrimary));
    }

    /// <summary>
    /// Loads the prefab from Resources/Items/&lt;itemPrefab&gt;, creates a temporary instance and
    /// copies its Item fields into a plain ItemData. If the prefab is missing, Resources.Load
    /// returns null and Instantiate throws. The copy always starts unequipped and keeps the prefab
    /// name, so the item can be rebuilt from the data later.
    /// </summary>
    public ItemData CreateItemDataFromPrefab(string itemPrefab)
    {
        GameObject newItem = Instantiate(Resources.Load(string.Format("Items/{0}", itemPrefab), typeof(GameObject))) as GameObject;
        // The temporary instance is placed at (0, 50, 0) for the short time before its deferred
        // Destroy takes effect at the end of the frame.
        newItem.transform.position = new Vector3(0f, 50f, 0f);
        Item thisItem = newItem.GetComponent<Item>();
        ItemData thisData = new ItemData()
        {
            Caption = thisItem.Caption,
            Category = thisItem.Category,
            DamageDice = thisItem.DamageDice,
            Description = thisItem.Description,
            Effect = thisItem.Effect,
            IsBlunt = thisItem.IsBlunt,
            IsEquipped = false,
            IsStackable = thisItem.IsStackable,
            PrefabName = itemPrefab,
            Protection = thisItem.Protection,
            Range = thisItem.Range,
            Stat = thisItem.Stat,
            StatBonus = thisItem.StatBonus,
            UseableBy = thisItem.UseableBy,
            Value = thisItem.Value
        };
        Destroy(newItem);
        return thisData;
    }

    // Returns the current state of the Interaction Blockers
    public bool IsInteractionEnabled()
    {
        // Returns true only when no requester has a block registered; one remaining requester is
        // enough to disable interaction.
        bool isEnabled = true;
        if (InteractionDisablers.Count > 0)
        {
            isEnabled = false;
        }
        else
        {
            isEnabled = true;
        }
        return isEnabled;
    }

    // Cancels all lights in the parent and children
    public void LightsOff(Transform rootTransform)
    {
        // Enumerating a Transform yields only its direct children, so lights on grandchildren are
        // not touched.
        foreach (Transform child in rootTransform)
        {
            Light thisLight = child.GetComponent<Light>();
            if (thisLight)
            {
                thisLight.enabled = false;
            }
        }
        // check the parent
        Light rootLight = rootTransform.GetComponent<Light>();
        if (rootLight)
        {
            rootLight.enabled = false;
        }
    }
    // Activates all lights in the parent and children
    public void LightsOn(Transform rootTransform)
    {
        // Same scope as LightsOff: direct children plus the root only.
        foreach (Transform child in rootTransform)
        {
            Light thisLight = child.GetComponent<Light>();
            if (thisLight)
            {
                thisLight.enabled = true;
            }
        }
        // check the parent
        Light rootLight = rootTransform.GetComponent<Light>();
        if (rootLight)
        {
            rootLight.enabled = true;
        }
    }

    // Performs the entire process of loading a location
    public void LoadLocation(string locationName, int spawnPoint, string facing, bool alternateLoader = false)
    {
        // The destination is stored before the scene switch because the loader scene reads these
        // properties after the switch, to show the location image and to load the target scene.
        LoaderLocation = locationName;
        LoaderSpawnPoint = spawnPoint;
        LoaderFacing = facing;
        // alternateLoader selects the "FinalLoader" scene instead of the usual "Loader" scene. The
        // destination fields are set the same way in both cases.
        if (alternateLoader) { SceneManager.LoadScene("FinalLoader"); }
        else { SceneManager.LoadScene("Loader"); }
    }

    // Config settings from the user
    public void LoadSettings()
    {
        // Each bool is stored as an int, and only the value 1 reads as true. The defaults apply on
        // first run: FeedbackUnderlay and OnScreenControls start on, and the others start off.
        SettingAdvancedEffects = PlayerPrefs.GetInt("SettingAdvancedEffects", 0) == 1 ? true : false;
        SettingFeedbackUnderlay = PlayerPrefs.GetInt("SettingFeedbackUnderlay", 1) == 1 ? true : false;
        SettingMuteAmbience = PlayerPrefs.GetInt("SettingMuteAmbience", 0) == 1 ? true : false;
        SettingMuteSfx = PlayerPrefs.GetInt("SettingMuteSfx", 0) == 1 ? true : false;
        SettingOnScreenControls = PlayerPrefs.GetInt("SettingOnScreenControls", 1) == 1 ? true : false;
        // Stored as free text. "Sort By Equipped" is used until a sort order has been saved.
        SettingLastInventorySortOrder = PlayerPrefs.GetString("SettingLastInventorySortOrder", "Sort By Equipped");
        SettingReducedDifficulty = PlayerPrefs.GetInt("SettingReducedDifficulty", 0) == 1 ? true : false;
        SettingLowResolution = PlayerPrefs.GetInt("SettingLowResolution", 0) == 1 ? true : false;
    }

    // Cancels all particle systems in the parent and children
    public void ParticlesOff(Transform rootTransform)
    {
        // Stop(false) stops only that system and not its child systems. Direct children are
        // handled one by one here and the root below, and deeper descendants are not reached.
        foreach (Transform child in rootTransform)
        {
            ParticleSystem thisObjectPs = child.GetComponent<ParticleSystem>();
            if (thisObjectPs)
            {
                thisObjectPs.Stop(false);
            }
        }

        // check the parent
        ParticleSystem rootPs = rootTransform.GetComponent<ParticleSystem>();
        if (rootPs)
        {
            rootPs.Stop(false);
        }
    }

    // Activates all particle systems in the parent and children
    public void ParticlesOn(Transform rootTransform)
    {
        // Play(false) starts only each system itself. Coverage matches ParticlesOff: direct
        // children and the root.
        foreach (Transform child in rootTransform)
        {
            ParticleSystem thisObjectPs = child.GetComponent<ParticleSystem>();
            if (thisObjectPs)
            {
                thisObjectPs.Play(false);
            }
        }

        // check the parent
        ParticleSystem rootPs = rootTransform.GetComponent<ParticleSystem>();
        if (rootPs)
        {
            rootPs.Play(false);
        }
    }

    // Cancels all renderers in the parent and children
    public void RenderersOff(Transform rootTransform)
    {
        // Disables renderers on direct children and on the root; deeper descendants keep their
        // state.
        foreach (Transform child in rootTransform)
        {
            Renderer thisRenderer = child.GetComponent<Renderer>();
            if (thisRenderer)
            {
                thisRenderer.enabled = false;
            }
        }
        // check the parent
        Renderer rootRenderer = rootTransform.GetComponent<Renderer>();
        if (rootRenderer)
        {
            rootRenderer.enabled = false;
        }
    }
    // Activates all renderers in the parent and children
    public void RenderersOn(Transform rootTransform)
    {
        // Enables renderers on direct children and on the root only, matching RenderersOff.
        foreach (Transform child in rootTransform)
        {
            Renderer thisRenderer = child.GetComponent<Renderer>();
            if (thisRenderer)
            {
                thisRenderer.enabled = true;
            }
        }

        // check the parent
        Renderer rootRenderer = rootTransform.GetComponent<Renderer>();
        if (rootRenderer)
        {
            rootRenderer.enabled = true;
        }
    }

    // Save the user settings
    public void SaveSettings()
    {
        // Uses the same keys and 1/0 encoding that LoadSettings reads. PlayerPrefs writes to disk
        // on PlayerPrefs.Save, which the loading screen calls, or when the application quits.
        PlayerPrefs.SetInt("SettingAdvancedEffects", SettingAdvancedEffects ? 1 : 0);
        PlayerPrefs.SetInt("SettingFeedbackUnderlay", SettingFeedbackUnderlay ? 1 : 0);
        PlayerPrefs.SetInt("SettingMuteAmbience", (SettingMuteAmbience ? 1 : 0));
        PlayerPrefs.SetInt("SettingMuteSfx", (SettingMuteSfx ? 1 : 0));
        PlayerPrefs.SetInt("SettingOnScreenControls", SettingOnScreenControls ? 1 : 0);
        PlayerPrefs.SetString("SettingLastInventorySortOrder", SettingLastInventorySortOrder);
        PlayerPrefs.SetInt("SettingReducedDifficulty", SettingReducedDifficulty ? 1 : 0);
        PlayerPrefs.SetInt("SettingLowResolution", SettingLowResolution ? 1 : 0);
    }

    // Find all objects of the interface and adjust their visible and/or active state
    public void SetInterfaceIsInteractive(string interfaceTag, bool state)
    {
        // Resources.FindObjectsOfTypeAll also returns inactive objects, so controls in hidden
        // panels with the tag change state too. Buttons use NGUI's isEnabled, while toggles and
        // inputs switch their component's enabled flag.
        UIButton[] buttons = Resources.FindObjectsOfTypeAll<UIButton>();
        foreach (UIButton currentButton in buttons)
        {
            if (currentButton.tag == interfaceTag)
            {
                currentButton.isEnabled = state;
            }
        }
        UIToggle[] toggles = Resources.FindObjectsOfTypeAll<UIToggle>();
        foreach (UIToggle currentToggle in toggles)
        {
            if (currentToggle.tag == interfaceTag)
            {
                currentToggle.enabled = state;
            }
        }
        UIInput[] inputs = Resources.FindObjectsOfTypeAll<UIInput>();
        foreach (UIInput currentInput in inputs)
        {
            if (currentInput.tag == interfaceTag)
            {
                currentInput.enabled = state;
            }
        }
        // Enabling the interface turns on every tagged button, so the party builder then
        // recomputes its begin-game button.
        if (interfaceTag == "InterfacePartyBuilder" && state)
        {
            PartyBuilder.Instance.UpdateBeginGameButtonState();
        }
        // When the main interface is restored, party presence, combat icons and potion shortcuts
        // are refreshed. When it is disabled, the two shortcut counts are blanked.
        if (interfaceTag == "InterfaceMain" && state)
        {
            Party.Instance.UpdatePartyPresence();
            InterfaceResponse.Instance.SetStateCombatIcons();
            InterfaceResponse.Instance.ShowHidePotionShortcuts();
        }
        else if (interfaceTag == "InterfaceMain" && !state)
        {
            InterfaceResponse.Instance.LabelHealthPotionShortcutCount.text = string.Empty;
            InterfaceResponse.Instance.LabelManaPotionShortcutCount.text = string.Empty;
        }
        if (interfaceTag == "InterfaceMainMenu" && state)
        {
            // Same rule as MainMenu.Start: the Load Game button is enabled only when at least one
            // save exists.
            if (SaveLoad.Instance.SaveGames.Count == 0)
            {
                GameObject.Find("ButtonLoadGame").GetComponent<UIButton>().isEnabled = false;
            }
            else
            {
                GameObject.Find("ButtonLoadGame").GetComponent<UIButton>().isEnabled = true;
            }
        }
    }


        // Remove the interaction blocker registered by this requester
    public void UnblockInteraction(string requester)
    {
        // Removes the requester's single entry. An unknown requester is ignored.
        if (InteractionDisablers.Contains(requester)) { InteractionDisablers.Remove(requester); }
    }

        /// <summary>
        /// Settings are loaded before the resolution check because SettingLowResolution comes from
        /// PlayerPrefs. Integer halving turns 1920x1080 into 960x540. The main menu follows after 1
        /// second in debug mode and after 6 seconds otherwise.
        /// </summary>
        void Start()
    {
        FillTips();
        LoadSettings();
        if (SettingLowResolution)
        {
            Screen.SetResolution(Mathf.FloorToInt(Screen.width / 2), Mathf.FloorToInt(Screen.height / 2), true);
        }
        Handheld.PlayFullScreenMovie("cmlogo.mp4", Color.black, FullScreenMovieControlMode.Hidden);
        if (DebugModeBase)
        {
            Invoke("LoadMainMenu", 1f);
        }
        else
        {
            Invoke("LoadMainMenu", 6f);
        }
    }

    /// <summary>
    /// Called by name through Invoke, so renaming the method breaks that call without a compile
    /// error.
    /// </summary>
    void LoadMainMenu()
    {
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Joins the triggers with '|': ["a","b"] gives "a|b", and an empty list gives an empty string.
    /// </summary>
    public string ConditionalTriggers_ToCsv()
    {
        string csv = string.Empty;
        foreach (string thisString in ConditionalTriggers)
        {
            if (csv.Length == 0)
            {
                csv = thisString;
            }
            else
            {
                csv = string.Format("{0}|{1}", csv, thisString);
            }
        }
        return csv;
    }

    /// <summary>
    /// An empty summary leaves the list empty, since splitting "" would produce one empty entry.
    /// Otherwise the list is replaced by a new one: "a|b" gives ["a","b"]. A null summary throws at
    /// Length.
    /// </summary>
    public void ConditionalTriggers_Reconstitute(string inSummary)
    {
        ConditionalTriggers.Clear();
        if (inSummary.Length > 0)
        {
            ConditionalTriggers = inSummary.Split(new string[] { "|" }, System.StringSplitOptions.None).ToList();
        }
    }
}
