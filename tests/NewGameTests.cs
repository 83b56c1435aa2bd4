/*
 * Drives the new-game flow through GameTest's step scripts (toggle, click, type, show, wait) and
 * checks the result in three places: label and sprite state read from the scene, lines of the
 * printed log matched with Saw, and the Party and Player singletons. Each test starts from the
 * shared ToPartyBuilder or ToLocation step list and then plays its own steps. The two helpers read
 * a named object's UILabel text, and Stat turns that text into a number.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class NewGameTests : GameTest
{
    /// <summary>
    /// GameObject.Find returns null for an unknown name, so a missing object fails the test with a
    /// NullReferenceException rather than an assertion message.
    /// </summary>
    private static string Text(string name) => GameObject.Find(name).GetComponent<UILabel>().text;

    /// <summary>
    /// Only the text before the first space is parsed, so a label beginning "14 " yields 14; a
    /// label that does not start with an integer throws FormatException.
    /// </summary>
    private static int Stat(string name) => int.Parse(Text(name).Split(' ')[0]);

    [Fact]
    public void ProfessionColoursItsHeadingAndGetsTheBestRoll()
    {
        Play(ToPartyBuilder);
        Play("toggle ToggleProfessionMage");
        // The Mage's key stat heading carries the secondary colour markup and the other headings
        // carry the primary colour.
        Assert.StartsWith("[" + Global.Instance.ColorSecondary + "]Intellect", Text("LabelStatIntellectHeading"));
        Assert.StartsWith("[" + Global.Instance.ColorPrimary + "]Strength", Text("LabelStatStrengthHeading"));
        int intellect = Stat("LabelStatIntellect");
        // The rest of the rolls must not exceed the Intellect roll or 16, whichever is lower; with
        // Intellect 18, each other stat must be 16 or less.
        Assert.All(new[] { "LabelStatStrength", "LabelStatDexterity", "LabelStatVitality" }, n => Assert.True(Stat(n) <= System.Math.Min(16, intellect)));
        string before = Text("LabelStatStrength") + Text("LabelStatDexterity") + Text("LabelStatVitality") + Text("LabelStatIntellect");
        bool changed = false;
        // Up to five rerolls are tried, stopping at the first one that changes any of the four
        // labels, so five rerolls that repeat the same values fail the test.
        for (int i = 0; i < 5 && !changed; i++)
        {
            Play("click ButtonReroll");
            changed = before != Text("LabelStatStrength") + Text("LabelStatDexterity") + Text("LabelStatVitality") + Text("LabelStatIntellect");
        }
        Assert.True(changed);
    }

    [Fact]
    public void GenderArrowsAndNameHintChangeTheForm()
    {
        Play(ToPartyBuilder);
        // The portrait is shown before and after the left arrow, so Saw can see it move from m1 to
        // m6 and then switch to an f sprite for the female toggle.
        Play("show SpritePortrait", "click ButtonPortraitLeft", "show SpritePortrait", "toggle ToggleGenderFemale", "show SpritePortrait");
        Assert.True(Saw("SpritePortrait: sprite m1"));
        Assert.True(Saw("SpritePortrait: sprite m6"));
        Assert.Matches("f[1-6]", GameObject.Find("SpritePortrait").GetComponent<UISprite>().spriteName);
        Play("type TextCharacterName Bren");
        Assert.Equal("", Text("LabelTextTipCharacterName"));
        // Typing an empty name brings the hint text back.
        Play("type TextCharacterName ");
        Assert.Equal("Character Name", Text("LabelTextTipCharacterName"));
    }

    [Fact]
    public void SlotsMakeLevelOneCharactersAndBeginGameWaitsForAllFour()
    {
        Play(ToPartyBuilder);
        // Only three of the four slots are filled, so Begin Game must still be disabled.
        Play("type TextCharacterName Bren", "click ButtonCharacter0", "click ButtonCharacter1", "click ButtonCharacter2", "show ButtonBeginGame");
        Assert.True(Saw("ButtonBeginGame: disabled"));
        Assert.Contains("]Bren[", Text("LabelCharacter0Caption"));
        Assert.NotEqual("[FF9E00][-]", Text("LabelCharacter1Caption"));
        // The fourth slot enables Begin Game, and the half-second wait lets the Story scene load
        // before the asserts.
        Play("click ButtonCharacter3", "show ButtonBeginGame", "click ButtonBeginGame", "wait 0.5");
        Assert.True(Saw("ButtonBeginGame: enabled"));
        Assert.True(Saw("Scene loaded: Story"));
        Assert.Equal(4, Party.Instance.Characters.Count);
        Assert.Equal("Bren", Party.Instance.Characters[0].Caption);
        Assert.All(Party.Instance.Characters, c => Assert.Equal(1, c.Level));
    }

    [Fact]
    public void HelpLocksTheBuilderUntilHiddenAndPreviousReturnsToTheMenu()
    {
        Play(ToPartyBuilder);
        Play("click ButtonHelp", "wait 0.5", "show ButtonReroll", "toggle ToggleProfessionMage", "type TextCharacterName Wren");
        Assert.True(Saw("ButtonReroll: disabled"));
        Assert.True(Saw("ToggleProfessionMage is disabled") && Saw("TextCharacterName is disabled"));
        Assert.False(GameObject.Find("ToggleProfessionMage").GetComponentInChildren<UIToggle>().value);
        Assert.Equal("", GameObject.Find("TextCharacterName").GetComponentInChildren<UIInput>().value);
        Assert.NotNull(GameObject.Find("InterfacePartyBuilderHelp"));
        Play("click ButtonHelpClose", "show ButtonReroll", "click ButtonPrevious", "wait 0.5");
        Assert.True(Saw("ButtonReroll: enabled"));
        Assert.True(Saw("Scene loaded: MainMenu"));
    }

    [Fact]
    public void StoryAndLoaderBringTheNewPartyToTheFirstLocation()
    {
        UseServer();
        // The last step of ToLocation is left out, so the test stops on the Loader scene and can
        // read it.
        Play(ToLocation.Take(ToLocation.Length - 1).ToArray());
        Play("wait 0.5", "show LabelTip", "show SpriteLoaderImage", "show LabelPlaytime");
        Assert.True(Saw("Scene loaded: Loader"));
        Assert.True(Saw("SpriteLoaderImage: sprite 0"), string.Join("\n", Printed));
        Assert.True(Saw("LabelPlaytime: \"0h 00m\""));
        Assert.Contains("0", Party.Instance.Maps);
        string tip = GameObject.Find("LabelTip").GetComponent<UILabel>().text;
        Assert.DoesNotContain(tip, Global.Instance.Tips);
        // The loader moves on by itself within these six seconds, loading location 0 and then the
        // Interface scene.
        Play("wait 6");
        Assert.True(Saw("Scene loaded: 0"));
        Assert.True(Saw("Scene loaded: Interface"));
    }

    [Fact]
    public void ArrivingShowsTheCaptionPlacesTheParty()
    {
        Play(ToLocation);
        Play("wait 2");
        Assert.True(Saw("~ Location 0 ~"));
        // Only x and z are compared, to two decimal places, so the player's height may differ from
        // the spawn point's.
        Vector3 spawn = GameObject.Find("Env_PlayerSpawnPoint_1").transform.position;
        Assert.Equal(spawn.x, Player.Instance.transform.position.x, 2);
        Assert.Equal(spawn.z, Player.Instance.transform.position.z, 2);
        Assert.Equal(0, Party.Instance.Playtime);
        // Playtime is 0 after about 2 s and 1 after a further 61 s, matching the loader's
        // hours-and-minutes label.
        Play("wait 61");
        Assert.Equal(1, Party.Instance.Playtime);
        Assert.Empty(Engine.Errors);
    }
}
