/*
 * Runs the party creation screen: the player fills four character slots from one shared form, then
 * starts the game with that party. Reroll_Pressed fills the stat fields from dice rolls, giving
 * the highest roll to the stat that goes with the chosen profession. CreateCharacter copies those
 * fields, the name, gender and portrait into a new Character in one slot and shows it on that
 * slot's button and labels. The Begin Game button is enabled only while all four slots hold a
 * character. Pressing it copies the slots into Party.Instance in slot order and loads the Story
 * scene. Awake must cache the controls before Start runs its first reroll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PartyBuilder : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Portraits are numbered 1 to this value, and _spriteIndex wraps within that range.
    /// </summary>
    private const Int32 _portraitCount = 6;
    /// <summary>
    /// The numeric values of the last reroll, which CreateCharacter copies into the new character;
    /// the matching string properties hold only their display text.
    /// </summary>
    private Int32 _dexterityInt = 0;
    private Int32 _intellectInt = 0;
    /// <summary>
    /// Found in Awake, then shown and hidden by HelpShow and HelpHide.
    /// </summary>
    private GameObject _interfaceHelp = null;
    /// <summary>
    /// Shared by every delayed button: once set, further presses are ignored until Help_Action
    /// clears it or a scene load replaces this object.
    /// </summary>
    private Boolean _pressedButton = false;
    private Int32 _strengthInt = 0;
    private Int32 _vitalityInt = 0;

    private static PartyBuilder _privateInstance = null;

    #endregion

    #region Properties

    /// <summary>
    /// Finds the component in the scene on first use and caches it in _privateInstance; if no
    /// PartyBuilder exists, the search runs again on the next call.
    /// </summary>
    public static PartyBuilder Instance
    {
        get
        {
            // If the private instance isn't initialized, search the scene graph
            if (_privateInstance == null)
            {
                _privateInstance = (PartyBuilder)FindObjectOfType(typeof(PartyBuilder));
            }

            return _privateInstance;
        }
    }

    /// <summary>
    /// An empty name makes CreateCharacter pick a random one, and CreateCharacter sets it back to
    /// empty after each character is built.
    /// </summary>
    public String CharacterName { get; set; }

    public String Dexterity { get; set; }

    public String Intellect { get; set; }

    public Boolean IsFemale { get; set; }

    public Boolean IsFighter { get; set; }
    
    public Boolean IsMage { get; set; }
    
    public Boolean IsMale { get; set; }

    public Boolean IsRogue { get; set; }
    
    public String Strength { get; set; }

    public String Vitality { get; set; }

    private UIButton _buttonBeginGame { get; set; }

    /// <summary>
    /// One Character per party slot; each stays null until CreateCharacter or
    /// CreatePlaytestingParty fills it, and UpdateBeginGameButtonState checks all four.
    /// </summary>
    private Character _character0 { get; set; }

    private Character _character1 { get; set; }
    
    private Character _character2 { get; set; }
    
    private Character _character3 { get; set; }
    
    private UILabel _labelDexterity { get; set; }

    private UILabel _labelIntellect { get; set; }

    private UILabel _labelStrength { get; set; }

    private UILabel _labelTextTipCharacterName { get; set; }

    private UILabel _labelVitality { get; set; }

    /// <summary>
    /// Current portrait number, from 1 to _portraitCount; combined with a gender prefix it forms a
    /// sprite name such as "m3" or "f3".
    /// </summary>
    private Int32 _spriteIndex { get; set; }
    
    private UISprite _spritePortrait { get; set; }

    private UIInput _textCharacterName { get; set; }

    private UIToggle _toggleFighter { get; set; }

    private UIToggle _toggleMage { get; set; }

    private UIToggle _toggleRogue { get; set; }
    #endregion

    #region Methods

    /// <summary>
    /// Plays the click sound at once and runs BeginGame_Action after the global delay; the guard
    /// flag blocks repeat presses during that wait.
    /// </summary>
    public void BeginGame_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;
            SoundManager.PlaySFX("Click");
            // Invoke finds the method by its name as a string, so renaming BeginGame_Action breaks
            // this call without a compile error.
            Invoke("BeginGame_Action", Global.Instance.ButtonPressDelay);
        }
    }

    public void CharacterName_Submit()
    {
        // Takes focus off the name field once the player submits it.
        _textCharacterName.isSelected = false;
    }

    public void CharacterPortraitLeft_Pressed()
    {
        _spriteIndex--;
        // Steps back with wraparound: from 1 the index drops to 0 and is reset to 6.
        if (_spriteIndex == 0)
        {
            _spriteIndex = _portraitCount;
        }

        UpdateCharacterPortrait();
    }

    public void CharacterPortraitRight_Pressed()
    {
        _spriteIndex++;
        // Steps forward with wraparound: from 6 the index reaches 7 and is reset to 1.
        if (_spriteIndex == _portraitCount + 1)
        {
            _spriteIndex = 1;
        }

        UpdateCharacterPortrait();
    }

    /// <summary>
    /// The four handlers below differ only in the slot number they pass to CreateCharacter.
    /// </summary>
    public void CreateCharacter0_Pressed()
    {
        CreateCharacter(0);
    }

    public void CreateCharacter1_Pressed()
    {
        CreateCharacter(1);
    }

    public void CreateCharacter2_Pressed()
    {
        CreateCharacter(2);
    }

    public void CreateCharacter3_Pressed()
    {
        CreateCharacter(3);
    }

    /// <summary>
    /// Fills all four slots with fixed level-1 characters, so the Begin Game button can be enabled
    /// without using the form. Unlike CreateCharacter, it changes no slot button or label.
    /// </summary>
    public void CreatePlaytestingParty()
    {
        Character character0 = new Character();
        character0.Caption = "Haplo";
        character0.Gender = 1;
        character0.Profession = "Fighter";
        character0.BoundPrimary = true;
        character0.Status = "Active";
        character0.IsPresentInParty = true;
        character0.Level = 1;
        character0.Xp = 0;
        character0.PointPool = 0;
        character0.BaseAc = 5;
        character0.BaseStrength = 16;
        character0.BaseDexterity = 15;
        character0.BaseVitality = 14;
        character0.BaseIntellect = 12;
        character0.PortraitIndex = 1;
        // The Hp and Mp remaining values are read from the effective totals only after this call,
        // so each character starts at the totals that this call produced.
        character0.CalculateEffectiveStats();
        character0.HpRemaining = character0.EffectiveHpTotal;
        character0.MpRemaining = character0.EffectiveMpTotal;
        _character0 = character0;

        Character character1 = new Character();
        character1.Caption = "Gunthor";
        character1.Gender = 1;
        character1.Profession = "Fighter";
        character1.BoundPrimary = true;
        character1.Status = "Active";
        character1.IsPresentInParty = true;
        character1.Level = 1;
        character1.Xp = 0;
        character1.PointPool = 0;
        character1.BaseAc = 5;
        character1.BaseStrength = 16;
        character1.BaseDexterity = 15;
        character1.BaseVitality = 14;
        character1.BaseIntellect = 12;
        character1.PortraitIndex = 4;
        character1.CalculateEffectiveStats();
        character1.HpRemaining = character1.EffectiveHpTotal;
        character1.MpRemaining = character1.EffectiveMpTotal;
        _character1 = character1;

        Character character2 = new Character();
        character2.Caption = "Taitum";
        character2.Gender = 0;
        character2.Profession = "Rogue";
        character2.BoundPrimary = true;
        character2.Status = "Active";
        character2.IsPresentInParty = true;
        character2.Level = 1;
        character2.Xp = 0;
        character2.PointPool = 0;
        character2.BaseAc = 5;
        character2.BaseStrength = 13;
        character2.BaseDexterity = 16;
        character2.BaseVitality = 14;
        character2.BaseIntellect = 12;
        character2.PortraitIndex = 6;
        character2.CalculateEffectiveStats();
        character2.HpRemaining = character2.EffectiveHpTotal;
        character2.MpRemaining = character2.EffectiveMpTotal;
        _character2 = character2;

        Character character3 = new Character();
        character3.Caption = "Eli";
        character3.Gender = 0;
        character3.Profession = "Mage";
        character3.BoundPrimary = true;
        character3.Status = "Active";
        character3.IsPresentInParty = true;
        character3.Level = 1;
        character3.Xp = 0;
        character3.PointPool = 0;
        character3.BaseAc = 5;
        character3.BaseStrength = 12;
        character3.BaseDexterity = 13;
        character3.BaseVitality = 14;
        character3.BaseIntellect = 16;
        character3.PortraitIndex = 1;
        character3.CalculateEffectiveStats();
        character3.HpRemaining = character3.EffectiveHpTotal;
        character3.MpRemaining = character3.EffectiveMpTotal;
        _character3 = character3;

        // All four slots are now filled, so this enables Begin Game.
        UpdateBeginGameButtonState();
    }

    /// <summary>
    /// Reads the male toggle directly, not the IsMale property, and keeps the current portrait
    /// number with the new prefix; index 4 becomes "m4" or "f4".
    /// </summary>
    public void GenderChanged()
    {
        if (GameObject.Find("ToggleGenderMale").GetComponentInChildren<UIToggle>().value == true)
        {
            _spritePortrait.spriteName = (String.Format("m{0}", _spriteIndex));
        }
        else
        {
            _spritePortrait.spriteName = (String.Format("f{0}", _spriteIndex));
        }
    }

    public void Help_Action()
    {
        // Clears the guard before showing help, so the other buttons respond again while help is
        // open or after it closes.
        _pressedButton = false;
        HelpShow();
    }

    public void Help_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;
            SoundManager.PlaySFX("Click");
            Invoke("Help_Action", Global.Instance.ButtonPressDelay);
        }
    }

    public void HelpHide()
    {
        // Makes the party builder interface interactive again, which HelpShow turned off while the
        // help panel covered it.
        Global.Instance.SetInterfaceIsInteractive("InterfacePartyBuilder", true);
        NGUITools.SetActive(_interfaceHelp, false);
    }

    public void HelpShow()
    {
        Global.Instance.SetInterfaceIsInteractive("InterfacePartyBuilder", false);
        NGUITools.SetActive(_interfaceHelp, true);
    }

    public void Previous_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;
            SoundManager.PlaySFX("Click");
            Invoke("Previous_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Recolors the stat headings first, then rerolls, so the highest roll moves to the new
    /// profession's primary stat.
    /// </summary>
    public void ProfessionChanged()
    {
        SetStatLabelColors();
        Reroll_Pressed();
    }

    //Reroll stats: rearrange the numbers
    public void Reroll_Pressed()
    {
        // Five rolls are made; the highest becomes the primary stat and three of the other four
        // fill the remaining stats.
        List<Int32> rolls = new List<Int32>();
        for(Int32 i = 0; i < 5; i++)
        {
            rolls.Add(Utility.StatRoll());
        }

        Int32 highestIndex = 0;
        Int32 highestValue = 0;
        for (Int32 i = 0; i < 5; i++ )
        {
            // The comparison is strictly greater, so a tie keeps the first index; for rolls 12,
            // 17, 9, 14, 17 the index stays at 1.
            if (rolls[i] > rolls[highestIndex])
            {
                highestIndex = i;
            }
        }

            highestValue = rolls[highestIndex];
            // After the highest roll is removed, four rolls remain. In the example these are 12,
            // 9, 14, 17; only the first three are used, so the last 17 is dropped.
            rolls.RemoveAt(highestIndex);
            // Only the secondary stats are capped at Global.NonPrimaryStatCap; the primary value
            // is not capped.
            if (rolls[0] > Global.NonPrimaryStatCap) {rolls[0] = Global.NonPrimaryStatCap;}
            if (rolls[1] > Global.NonPrimaryStatCap) {rolls[1] = Global.NonPrimaryStatCap;}
            if (rolls[2] > Global.NonPrimaryStatCap) {rolls[2] = Global.NonPrimaryStatCap;}

        // Each profession block builds text such as "17 [color](+3)[-]": the value followed by its
        // modifier in the negative or positive color. A plus sign is added only above zero, and a
        // zero modifier shows "(0)".
        if (_toggleFighter.value == true)
        {
            Strength = String.Format(
                "{0} [{1}]({2}{3})[-]",
                highestValue,                                                                                       // 0
                Utility.GetAbilityModifier(highestValue, false) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, // 1
                Utility.GetAbilityModifier(highestValue, false) > 0 ? "+" : String.Empty,                           // 2
                Utility.GetAbilityModifier(highestValue, false)                                                     // 3
                );
            _strengthInt = highestValue;

            Dexterity = String.Format(
                "{0} [{1}]({2}{3})[-]",
                rolls[0],                                                                                           // 0
                Utility.GetAbilityModifier(rolls[0], false) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, // 1
                Utility.GetAbilityModifier(rolls[0], false) > 0 ? "+" : String.Empty,                               // 2
                Utility.GetAbilityModifier(rolls[0], false)                                                         // 3
                );
            _dexterityInt = rolls[0];

            Vitality = String.Format(
                "{0} [{1}]({2}{3})[-]",
                rolls[1],                                                                                           // 0
                Utility.GetAbilityModifier(rolls[1], true) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive,  // 1
                Utility.GetAbilityModifier(rolls[1], false) > 0 ? "+" : String.Empty,                               // 2
                Utility.GetAbilityModifier(rolls[1], true)                                                          // 3
                );
            _vitalityInt = rolls[1];

            Intellect = String.Format(
                "{0} [{1}]({2}{3})[-]",
                rolls[2],                                                                                           // 0
                Utility.GetAbilityModifier(rolls[2], false) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, // 1
                Utility.GetAbilityModifier(rolls[2], false) > 0 ? "+" : String.Empty,                               // 2
                Utility.GetAbilityModifier(rolls[2], false)                                                         // 3
                );
            _intellectInt = rolls[2];
        }

        // Rogue: the highest roll goes to Dexterity, and the remaining rolls fill Strength,
        // Vitality and Intellect in that order.
        if (_toggleRogue.value == true)
        {
            Dexterity = String.Format(
                "{0} [{1}]({2}{3})[-]",
                highestValue,                                                                                       // 0
                Utility.GetAbilityModifier(highestValue, false) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, // 1
                Utility.GetAbilityModifier(highestValue, false) > 0 ? "+" : String.Empty,                           // 2
                Utility.GetAbilityModifier(highestValue, false)                                                     // 3
                );
            _dexterityInt = highestValue;

            Strength = String.Format(
                "{0} [{1}]({2}{3})[-]",
                rolls[0],                                                                                           // 0
                Utility.GetAbilityModifier(rolls[0], false) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, // 1
                Utility.GetAbilityModifier(rolls[0], false) > 0 ? "+" : String.Empty,                               // 2
                Utility.GetAbilityModifier(rolls[0], false)                                                         // 3
                );
            _strengthInt = rolls[0];

            Vitality = String.Format(
                "{0} [{1}]({2}{3})[-]",
                rolls[1],                                                                                           // 0
                Utility.GetAbilityModifier(rolls[1], true) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, // 1
                Utility.GetAbilityModifier(rolls[1], false) > 0 ? "+" : String.Empty,                               // 2
                Utility.GetAbilityModifier(rolls[1], true)                                                          // 3
                );
            _vitalityInt = rolls[1];

            Intellect = String.Format(
                "{0} [{1}]({2}{3})[-]",
                rolls[2],                                                                                           // 0
                Utility.GetAbilityModifier(rolls[2], false) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, // 1
                Utility.GetAbilityModifier(rolls[2], false) > 0 ? "+" : String.Empty,                               // 2
                Utility.GetAbilityModifier(rolls[2], false)                                                         // 3
                );
            _intellectInt = rolls[2];
        }

        // Mage: the highest roll goes to Intellect, and the remaining rolls fill Dexterity,
        // Vitality and Strength in that order.
        if (_toggleMage.value == true)
        {
            Intellect = String.Format(
                "{0} [{1}]({2}{3})[-]",
                highestValue,                                                                                       // 0
                Utility.GetAbilityModifier(highestValue, false) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, // 1
                Utility.GetAbilityModifier(highestValue, false) > 0 ? "+" : String.Empty,                           // 2
                Utility.GetAbilityModifier(highestValue, false)                                                     // 3
                );
            _intellectInt = highestValue;

            Dexterity = String.Format(
                "{0} [{1}]({2}{3})[-]",
                rolls[0],                                                                                           // 0
                Utility.GetAbilityModifier(rolls[0], false) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, // 1
                Utility.GetAbilityModifier(rolls[0], false) > 0 ? "+" : String.Empty,                               // 2
                Utility.GetAbilityModifier(rolls[0], false)                                                         // 3
                );
            _dexterityInt = rolls[0];

            Vitality = String.Format(
                "{0} [{1}]({2}{3})[-]",
                rolls[1],                                                                                           // 0
                Utility.GetAbilityModifier(rolls[1], true) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, // 1
                Utility.GetAbilityModifier(rolls[1], false) > 0 ? "+" : String.Empty,                               // 2
                Utility.GetAbilityModifier(rolls[1], true)                                                          // 3
                );
            _vitalityInt = rolls[1];

            Strength = String.Format(
                "{0} [{1}]({2}{3})[-]",
                rolls[2],                                                                                           // 0
                Utility.GetAbilityModifier(rolls[2], false) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, // 1
                Utility.GetAbilityModifier(rolls[2], false) > 0 ? "+" : String.Empty,                               // 2
                Utility.GetAbilityModifier(rolls[2], false)                                                         // 3
                );
            _strengthInt = rolls[2];
        }
    }

    public void TextFieldCharacterNameChanging()
    {
        // Shows the "Character Name" tip only while the field is empty, so it sits in the box like
        // a placeholder.
        if (_textCharacterName.value.Length == 0)
        {
            _labelTextTipCharacterName.text = "Character Name";
        }
        else
        {
            _labelTextTipCharacterName.text = String.Empty;
        }
    }

    public void UpdateBeginGameButtonState()
    {
        // Begin Game stays disabled until all four slots hold a character; CreateCharacter and
        // CreatePlaytestingParty both call this after filling a slot.
        if (_character0 != null && _character1 != null && _character2 != null && _character3 != null)
        {
            _buttonBeginGame.isEnabled = true;
        }
        else
        {
            _buttonBeginGame.isEnabled = false;
        }
    }

    public void UpdateCharacterPortrait()
    {
        // Uses the IsMale property rather than the toggle, so the property must already match the
        // gender chosen on screen.
        if (IsMale == true)
        {
            _spritePortrait.spriteName = (String.Format("m{0}", _spriteIndex));
        }
        else
        {
            _spritePortrait.spriteName = (String.Format("f{0}", _spriteIndex));
        }
    }
    #endregion

    #region Events

    void Awake()
    {
        // Inputs

        IsFighter = true;

        // Controls

        _buttonBeginGame = GameObject.Find("ButtonBeginGame").GetComponent<UIButton>();
        // GameObject.Find searches by exact object name, so renaming any of these objects in the
        // scene leaves the field null, and the first method that uses it fails.
        _toggleFighter = GameObject.Find("ToggleProfessionFighter").GetComponentInChildren<UIToggle>();
        _toggleRogue = GameObject.Find("ToggleProfessionRogue").GetComponentInChildren<UIToggle>();
        _toggleMage = GameObject.Find("ToggleProfessionMage").GetComponentInChildren<UIToggle>();
        _labelStrength = GameObject.Find("LabelStatStrengthHeading").GetComponentInChildren<UILabel>();
        _labelDexterity = GameObject.Find("LabelStatDexterityHeading").GetComponentInChildren<UILabel>();
        _labelIntellect = GameObject.Find("LabelStatIntellectHeading").GetComponentInChildren<UILabel>();
        _labelVitality = GameObject.Find("LabelStatVitalityHeading").GetComponentInChildren<UILabel>();
        _labelTextTipCharacterName = GameObject.Find("LabelTextTipCharacterName").GetComponentInChildren<UILabel>();
        _textCharacterName = GameObject.Find("TextCharacterName").GetComponentInChildren<UIInput>();
        // The help panel is found while still active and deactivated only afterwards, because
        // GameObject.Find does not return inactive objects.
        _interfaceHelp = GameObject.Find("InterfacePartyBuilderHelp");
        NGUITools.SetActive(_interfaceHelp, false);
    }

    private void BeginGame_Action()
    {
        // Slots are added in order 0 to 3, so the party list keeps the slot layout.
        Party.Instance.Characters.Add(_character0);
        Party.Instance.Characters.Add(_character1);
        Party.Instance.Characters.Add(_character2);
        Party.Instance.Characters.Add(_character3);

        // Loading the scene replaces this object, so _pressedButton is never cleared on this path.
        SceneManager.LoadScene("Story");
    }

    /// <summary>
    /// Builds a level-1 character from the current form values and stores it in the given slot
    /// (0-3), replacing whatever was there. Any other index stores nothing and finds no slot labels.
    /// </summary>
    private void CreateCharacter(Int32 characterIndex)
    {
        if (CharacterName.Length == 0) // No name entered, it gets a random one
        {
            String randomNames = "Wus,Flabur,Ekoo,Koajo,Riankou,Obegi,Afeej,Isit,Eto,Ickeb,Gist,Ubosle,Vigoi,Yowho,Ofi," +
                                 "Okriagh,Uluc,Ustij,Naroi,Haif,Orouloo,Gracoh,Umiu,Luvug,Slaf,Thif,Icy,Ucaen,Epi,Oebrai,Uhop," +
                                 "Ebazoe,Liic,Yruh,Uquoaz,Esho,Kalo,Osin,Issu,Adruf,Rastril,Isej,Iosoev,Ejaifli,Oobiy,Eauco," +
                                 "Awisc,Skuk,Llibo,Ipu,Quenu,Min,Epa,Ena,Sesu,Yeb,Athigriu,Grag,Arkotro,Whoeshe,Uta,Ane,Skouk," +
                                 "Niwiok,Opeo,Essiasi,Vink,Paflix,Tabul,Preak,Aghef,Oevewe,Riitep,Aefoonki,Kol,Nowad,Erkup,Shuh," +
                                 "Euno,Ytiwi,Bihist,Mihyj,Tug,Luzem,Ret,Ilibru,Aflosk,Uduv,Brucrit,Abi,Woprio,Uni,Whoan,Sovu,Ibirk," +
                                 "Etruh,Jiufrok,Pokoek,Oahest,Losh,Llefup,Oopeesi,Joquum,Aseofoi,Ponor,Such,Epoghoa,Strun,Eevutroo," +
                                 "Amaj,Umiipu,Vaje,Isko,Krurk,Peosee,Oslibri,Fogij,Iistremi,Dreagru,Iiha,Groceor,Ogiaz,Kot,Iuve,Whothaz," +
                                 "Romaf,Pis,Krogud,Ophas,Eclioz,Ukeque,Ajikro,Ewe,Ese,Gooj,Oboch,Gug,Aho,Yusoem,Achauw,Tap,Reot,Melio," +
                                 "Ineaustroa,Egret,Liadra,Srallou,Oflu,Whok,Viulaol,Klogi,Llioj,Net,Tioben,Rili,Dekrar,Ellaucoi,Ov'f,Aivew," +
                                 "Groequew,Iwaif,Mufriv,Adoeji,Ioju,Odeco,Aci,Uko,Chow,Aolli,Stufriic,Inkuya,Lefao,Get,Auwa,Leca,Hilid,Norkof," +
                                 "Ebarkaa,Eaukej,Toz,Luth,Dobrex,Koibe,Bumu,Oore,Saeshoeh,Wef,Aighira,Graus,Chebiw,Diglem,Creuf,Frooc,Sludav,Kauw," +
                                 "Ima,Oadrivo,Epuhu,Mumo,Reve";
            // Splitting on commas gives one entry per name, and Random.Range with integer
            // arguments excludes the upper bound, so every index is valid.
            String[] arrayOfNames = randomNames.Split(new String[] { "," }, StringSplitOptions.None);
            CharacterName = arrayOfNames[UnityEngine.Random.Range(0, arrayOfNames.Length)];
        }

        int gender = 0;
        // IsMale maps to gender 1, and anything else maps to 0; the slot portrait below uses the
        // same value to choose "m" or "f".
        if (IsMale == true) {gender = 1;}

        String profession = String.Empty;
        if (IsFighter == true) {profession = "Fighter";}
        if (IsRogue == true) {profession = "Rogue";}
        // The flags are checked in this order, so if several are set the last one wins, and if
        // none are set the profession stays empty.
        if (IsMage == true) {profession = "Mage";}

        Character newCharacter = new Character();
        newCharacter.Caption = CharacterName;
        newCharacter.Gender = gender;
        newCharacter.Profession = profession;
        newCharacter.BoundPrimary = true;
        newCharacter.Status = "Active";
        newCharacter.IsPresentInParty = true;
        newCharacter.Level = 1;
        newCharacter.Xp = 0;
        newCharacter.PointPool = 0;
        newCharacter.BaseAc = 5;
        newCharacter.BaseStrength = _strengthInt;
        newCharacter.BaseDexterity = _dexterityInt;
        newCharacter.BaseVitality = _vitalityInt;
        newCharacter.BaseIntellect = _intellectInt;
        // The portrait number is stored without its gender prefix; the prefix is rebuilt from
        // gender wherever a sprite name is needed.
        newCharacter.PortraitIndex = _spriteIndex;
        // The Hp and Mp remaining values are copied from the effective totals only after this
        // call, the same order CreatePlaytestingParty uses.
        newCharacter.CalculateEffectiveStats();
        newCharacter.HpRemaining = newCharacter.EffectiveHpTotal;
        newCharacter.MpRemaining = newCharacter.EffectiveMpTotal;

        // Creating into a filled slot replaces its previous character.
        if (characterIndex == 0) { _character0 = newCharacter; }
        if (characterIndex == 1) { _character1 = newCharacter; }
        if (characterIndex == 2) { _character2 = newCharacter; }
        if (characterIndex == 3) { _character3 = newCharacter; }

        String portrait = String.Empty;
        if (gender == 1) { portrait = String.Format("m{0}", _spriteIndex); } else { portrait = String.Format("f{0}", _spriteIndex); }
        // The slot controls are found by names built from the index, so "ButtonCharacter2" and
        // similar objects must exist for each slot.
        GameObject.Find(String.Format("ButtonCharacter{0}", characterIndex)).GetComponent<UIButton>().normalSprite = portrait;
        GameObject.Find(String.Format("LabelCharacter{0}Profession", characterIndex)).GetComponent<UILabel>().text = profession;
        GameObject.Find(String.Format("LabelCharacter{0}Caption", characterIndex)).GetComponent<UILabel>().text = String.Format("[{0}]{1}[-]", Global.Instance.ColorPrimary, CharacterName);

        // Builds text such as "S16 D15 I12 V14", with each letter in the primary color, and ends
        // with an open color tag for the primary color.
        String stats = String.Format(
            "[{0}]S[-]{1} [{2}]D[-]{3} [{4}]I[-]{5} [{6}]V[-]{7} [{8}]",
            Global.Instance.ColorPrimary,       // 0
            newCharacter.BaseStrength,            // 1
            Global.Instance.ColorPrimary,       // 2
            newCharacter.BaseDexterity,           // 3
            Global.Instance.ColorPrimary,       // 4
            newCharacter.BaseIntellect,           // 5
            Global.Instance.ColorPrimary,       // 6
            newCharacter.BaseVitality,            // 7
            Global.Instance.ColorPrimary        // 8
            );
        GameObject.Find(String.Format("LabelCharacter{0}Stats", characterIndex)).GetComponent<UILabel>().text = stats;

        UpdateBeginGameButtonState();
        // Cleared so that the next slot gets a new name, or a random one if the field is left
        // blank.
        CharacterName = String.Empty;
    }

    private void Previous_Action()
    {
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Puts the form back to male, Fighter, portrait 1 and an empty name, updating the on-screen
    /// controls along with the properties, then rerolls.
    /// </summary>
    private void ResetForm()
    {
        CharacterName = String.Empty;
        GameObject.Find("TextCharacterName").GetComponent<UIInput>().value = String.Empty;
        IsMale = true;
        GameObject.Find("ToggleGenderMale").GetComponentInChildren<UIToggle>().value = true;
        IsFighter = true;
        GameObject.Find("ToggleProfessionFighter").GetComponentInChildren<UIToggle>().value = true;
        _spriteIndex = 1;
        UpdateCharacterPortrait();
        Reroll_Pressed();
    }

    private void SetStatLabelColors()
    {
        // The primary stat heading for the chosen profession is drawn in ColorSecondary, and the
        // other three headings in ColorPrimary.
        if (_toggleFighter.value == true)
        {
            _labelStrength.text = String.Format("[{0}]Strength:[-]", Global.Instance.ColorSecondary);
            _labelDexterity.text = String.Format("[{0}]Dexterity:[-]", Global.Instance.ColorPrimary);
            _labelIntellect.text = String.Format("[{0}]Intellect:[-]", Global.Instance.ColorPrimary);
            _labelVitality.text = String.Format("[{0}]Vitality:[-]", Global.Instance.ColorPrimary);
        }
        if (_toggleRogue.value == true)
        {
            _labelStrength.text = String.Format("[{0}]Strength:[-]", Global.Instance.ColorPrimary);
            _labelDexterity.text = String.Format("[{0}]Dexterity:[-]", Global.Instance.ColorSecondary);
            _labelIntellect.text = String.Format("[{0}]Intellect:[-]", Global.Instance.ColorPrimary);
            _labelVitality.text = String.Format("[{0}]Vitality:[-]", Global.Instance.ColorPrimary);
        }
        if (_toggleMage.value == true)
        {
            _labelStrength.text = String.Format("[{0}]Strength:[-]", Global.Instance.ColorPrimary);
            _labelDexterity.text = String.Format("[{0}]Dexterity:[-]", Global.Instance.ColorPrimary);
            _labelIntellect.text = String.Format("[{0}]Intellect:[-]", Global.Instance.ColorSecondary);
            _labelVitality.text = String.Format("[{0}]Vitality:[-]", Global.Instance.ColorPrimary);
        }
    }

    void Start()
    {
        // Disabled before anything else, because no slots are filled yet.
        _buttonBeginGame.isEnabled = false;

        // Empties the shared party list, so returning to this scene starts with a new party rather
        // than adding to an old one.
        Party.Instance.Characters.Clear();

        // This sprite is cached here rather than in Awake, so the portrait methods must not run
        // before Start.
        _spritePortrait = GameObject.Find("SpritePortrait").GetComponent<UISprite>();
        _spritePortrait.spriteName = "m1";
        _spriteIndex = 1;

        SetStatLabelColors();
        // The first reroll needs the toggles cached in Awake, which Unity runs before Start.
        Reroll_Pressed();
    }
    #endregion
}
