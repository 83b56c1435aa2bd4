/*
 * Tests saving and loading through the in-game Save and Load panels, and SaveLoad's typed key
 * store. SaveAs and QuitToMenu are reusable step lists: the first opens the save panel by key
 * binding, types a name and saves, and the second quits to the main menu through the settings
 * panel. After playing steps, the tests check SaveLoad.Instance.SaveGames, PlayerPrefs keys and
 * printed log lines. Engine.Reset between steps simulates a restart against the same stored data.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveLoadTests : GameTest
{
    /// <summary>
    /// The half-second waits let the panel open before typing and close after saving.
    /// </summary>
    private static string[] SaveAs(string name) => new[] { "key TDP Save Game", "wait 0.5", "type TextSaveGameName " + name, "click ButtonSaveSave", "wait 0.5" };

    /// <summary>
    /// Quit is clicked twice, and the final seven seconds let the menu scene load before the next
    /// step.
    /// </summary>
    private static readonly string[] QuitToMenu = { "key Escape", "wait 0.5", "click ButtonSettingsQuit", "wait 0.5", "click ButtonSettingsQuit", "wait 7" };

    [Fact]
    public void SaveBringsBackThePartyPlaceFacingAndLeverAtTheNextStart()
    {
        Arrive("Save_Level");
        Play("tap Prop_Lever", "wait 2", "key TDP Turn Left", "wait 1", "key TDP Move Forward", "wait 1");
        Play(SaveAs("Keep"));

        // The next start: a fresh engine on the same PlayerPrefs file, then Load Game in the menu.
        Engine.Reset();
        // Clearing the log means Saw only matches lines printed after the restart.
        Printed.Clear();
        Play("wait 7", "click ButtonLoadGame", "wait 0.5");
        // The single save's Id is also the name of its list entry, so clicking the Id picks it.
        Play("click " + SaveLoad.Instance.SaveGames.Single().Id, "wait 0.5", "click ButtonLoadGameLoad", "wait 7");
        Assert.True(Saw("Scene loaded: Save_Level"));
        Assert.Equal(new Vector3(1f, 0.5f, 0f), Player.Instance.MyTransform.position);
        Assert.Equal("W", Player.Instance.Facing);
        Assert.Equal(90f, Player.Instance.MyTransform.eulerAngles.y);
        Assert.Equal(25f, GameObject.Find("Prop_Lever/Prop_Lever_Actual").transform.eulerAngles.x);
        // The first caption followed by the four professions checks both the named character and
        // the party's make-up in one comparison.
        Assert.Equal(new[] { "Alda", "Mage", "Fighter", "Rogue", "Fighter" }, new[] { Party.Instance.Characters[0].Caption }.Concat(Party.Instance.Characters.Select(c => c.Profession)));

        // The loaded save's own name is refused, with its message.
        Play(SaveAs("Keep"));
        Assert.True(Saw("Cannot overwrite the active Save."));
        Assert.Single(SaveLoad.Instance.SaveGames);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AutoSavesKeepTheNewestThreeAndManualSavesDropThemAndOverwriteThePick()
    {
        Arrive("Save_Level");
        var autoSaves = new List<string>();
        for (int i = 0; i < 4; i++)
        {
            // Each strafe followed by a 12 s wait produces one auto-save, whose Id is recorded as
            // the entry ordered last by Age.
            Play("key TDP Strafe Right", "wait 12");
            autoSaves.Add(SaveLoad.Instance.SaveGames.OrderBy(s => s.Age).Last().Id);
        }
        // After four auto-saves only the last three recorded Ids remain, so the earliest one was
        // dropped.
        Assert.Equal(autoSaves.Skip(1).OrderBy(id => id), SaveLoad.Instance.SaveGames.Select(s => s.Id).OrderBy(id => id));
        Assert.All(SaveLoad.Instance.SaveGames, s => Assert.Equal("AutoSave - Save Room", s.Caption));

        // An empty name and one holding "AutoSave" are refused; a new game has no active save.
        Play(SaveAs(""));
        Play(SaveAs("My AutoSave"));
        // Each refused name plays the negative sound once, which makes two; there is no active
        // save yet, so neither refusal gives the overwrite message.
        Assert.Equal(2, Printed.Count(line => line == "Sound: Negative"));
        Assert.False(Saw("Cannot overwrite the active Save."));
        Assert.Equal(3, SaveLoad.Instance.SaveGames.Count);

        Play(SaveAs("Mine"));
        string mine = SaveLoad.Instance.SaveGames.Single().Id;
        Assert.Equal("Mine", SaveLoad.Instance.SaveGames[0].Caption);
        // The manual save removes every auto-save from the list and also deletes its PlayerPrefs
        // key.
        Assert.All(autoSaves, id => Assert.False(PlayerPrefs.HasKey(id)));

        // Picking the entry puts its name in the field; the renamed save overwrites it.
        Play("key TDP Save Game", "wait 0.5", "show GridSaveGames/" + mine, "click " + mine, "wait 0.5", "show TextSaveGameName");
        Play("type TextSaveGameName Renamed", "click ButtonSaveSave", "wait 0.5");
        Assert.True(Saw("GridSaveGames/" + mine + ": \"Mine (0h 00m)\""));
        Assert.True(Saw("TextSaveGameName: value \"Mine\""));
        Assert.Equal(mine, SaveLoad.Instance.SaveGames.Single().Id);
        Assert.Equal("Renamed", SaveLoad.Instance.SaveGames[0].Caption);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void LoadGameListsPicksDeletesAfterConfirmAndCloses()
    {
        Play(ToLocation);
        Play(SaveAs("One"));
        Play(SaveAs("Two"));
        Play(QuitToMenu);
        string one = SaveLoad.Instance.SaveGames.Single(s => s.Caption == "One").Id;
        Printed.Clear();
        // Load and Delete are clicked before any save is picked, and each plays the negative sound
        // once.
        Play("click ButtonLoadGame", "wait 0.5", "show GridLoadGames/" + one, "click ButtonLoadGameLoad", "wait 0.5", "click ButtonLoadGameDelete", "wait 0.5");
        Assert.True(Saw("GridLoadGames/" + one + ": \"One (0h 00m)\""));
        Assert.Equal(2, Printed.Count(line => line == "Sound: Negative"));

        // The first Delete only changes the label to "Confirm", so both saves still exist; the
        // second Delete removes the save, its PlayerPrefs key and its list object.
        Play("click " + one, "wait 0.5", "show LabelLoadGameName", "click ButtonLoadGameDelete", "wait 0.5", "show LabelLoadDelete");
        Assert.True(Saw("LabelLoadGameName: \"One\""));
        Assert.True(Saw("LabelLoadDelete: \"Confirm\""));
        Assert.Equal(2, SaveLoad.Instance.SaveGames.Count);
        Play("click ButtonLoadGameDelete", "wait 0.5", "show LabelLoadDelete");
        Assert.True(Saw("LabelLoadDelete: \"Delete\""));
        Assert.Equal("Two", SaveLoad.Instance.SaveGames.Single().Caption);
        Assert.False(PlayerPrefs.HasKey(one));
        Assert.Null(GameObject.Find(one));

        // Closing destroys the load panel and re-enables the menu's Load Game button.
        Play("click ButtonLoadGameClose", "wait 0.5", "show ButtonLoadGame");
        Assert.Null(GameObject.Find("InterfaceLoad"));
        Assert.True(Saw("ButtonLoadGame: enabled"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void KeysOfOneTypeAreNotFoundUnderAnother()
    {
        Play();
        // Each value is stored under its own type, so an existence check or load under another
        // type misses it: loading a string from an int key gives an empty string, and loading an
        // int from a string key gives 0.
        SaveLoad.Instance.SaveInt("Save-Key", 3);
        SaveLoad.Instance.SaveString("Save-Text", "3");
        Assert.True(SaveLoad.Instance.KeyExistsInt("Save-Key"));
        Assert.False(SaveLoad.Instance.KeyExistsString("Save-Key"));
        Assert.False(SaveLoad.Instance.KeyExistsBool("Save-Key"));
        Assert.False(SaveLoad.Instance.KeyExistsFloat("Save-Key"));
        Assert.False(SaveLoad.Instance.KeyExistsInt("Save-Text"));
        Assert.Equal(string.Empty, SaveLoad.Instance.LoadString("Save-Key"));
        Assert.Equal(0, SaveLoad.Instance.LoadInt("Save-Text"));
    }
}
