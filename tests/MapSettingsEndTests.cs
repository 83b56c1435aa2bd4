/*
 * Drives the game with scripted input and checks five screens: the map, the settings panel,
 * quitting through the Loader scene, game over and the end-game screen. Each test starts at a
 * location through ToLocation or Arrive, sends key, click and wait commands through Play, and then
 * asserts on scene objects, on the lines gathered in Printed and Saw, and on Engine.Errors. Zoom
 * reads the open map's scale. Stats fetches the server's comma-separated counts, read before and
 * after a finished game so their change can be checked.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MapSettingsEndTests : GameTest
{
    /// <summary>
    /// Needs the map open, since it finds Map_Root_0 by name and reads its x scale as the zoom.
    /// </summary>
    private static float Zoom() => GameObject.Find("Map_Root_0").transform.localScale.x;

    private static int[] Stats()
    {
        // The proxy is turned off so the request goes straight to Engine.ServerUrl.
        using (var client = new System.Net.Http.HttpClient(new System.Net.Http.SocketsHttpHandler { UseProxy = false }))
        {
            // Blocks on Result and parses every comma-separated field as an int, so a field that
            // is not a number makes the call throw; the end-game test reads field 0 as completed
            // players and field 3 as average playtime.
            return client.GetStringAsync(Engine.ServerUrl + "/php/tdp_getAllStats_ios.php").Result.Split(',').Select(int.Parse).ToArray();
        }
    }

    [Fact]
    public void MapShowsTheLocationTurnedToTheFacingZoomsCentresAndCloses()
    {
        Play(ToLocation);
        Play("key TDP Map", "wait 0.5");
        GameObject root = GameObject.Find("Map_Root_0");
        Assert.Same(root.transform, GameObject.Find("SpriteMapMarker").transform.parent);
        // The map is turned with the party's facing, here by 90 degrees about z.
        Assert.Equal(90f, root.transform.eulerAngles.z);
        Assert.Null(GameObject.Find("LabelNoMap"));

        // Each zoom-in adds 0.5 from 1, so three clicks go 1, 1.5, 2, 2.5.
        Play("click ButtonMapZoomIn", "wait 0.5", "click ButtonMapZoomIn", "wait 0.5", "click ButtonMapZoomIn", "wait 0.5");
        Assert.Equal(2.5f, Zoom());
        Printed.Clear();
        Play("click ButtonMapZoomIn", "wait 0.5", "click ButtonMapZoomOut", "wait 0.5");
        // At 2.5 a further zoom-in is refused with the negative sound, and zooming out plays a
        // click and returns to 2.
        Assert.Equal(new[] { "Sound: Negative", "Sound: Click" }, Printed.ToArray());
        Assert.Equal(2f, Zoom());
        Play("click ButtonMapCenter", "wait 0.5");
        // Centring also resets the zoom to 1, which is the lower limit, as the next refused
        // zoom-out shows.
        Assert.Equal(1f, Zoom());
        Play("click ButtonMapZoomOut", "wait 0.5");
        Assert.Equal("Sound: Negative", Printed.Last());
        Play("click ButtonMapClose", "wait 0.5");
        Assert.Null(GameObject.Find("InterfaceMap"));
        // Closing the map must leave the game unpaused.
        Assert.False(Global.Instance.GamePaused);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MapSaysNoMapWhereThePartyHasNone()
    {
        Arrive("Save_Level");
        Play("click ButtonMap", "wait 0.5", "show LabelNoMap");
        Assert.True(Saw("LabelNoMap: \"No Map\""));
        // Where the level has no map, the label reads "No Map" and the party marker is hidden.
        Assert.False(GameObject.Find("SpriteMapMarker").GetComponent<UISprite>().enabled);
    }

    [Fact]
    public void SettingsTakeEffectAndAreReadBackAtTheNextStart()
    {
        Play(ToLocation);
        // Each of the six settings is toggled exactly once from its start value.
        Play("key Escape", "wait 0.5", "toggle ToggleSettingsLowResolution", "toggle ToggleSettingsAdvancedEffects",
             "toggle ToggleSettingsFeedbackUnderlay", "toggle ToggleSettingsMuteAmbience", "toggle ToggleSettingsMuteSoundEffect",
             "toggle ToggleSettingsReducedDifficulty", "click ButtonSettingsClose", "wait 0.5");
        Assert.True(Saw("'Weaker Enemies' setting change takes effect after next Load."));
        Assert.True(Saw("'Low Resolution' setting change requires a restart of the game."));
        // Advanced effects, the underlay, ambience and sound effects take effect at once, unlike
        // the two settings announced above.
        Assert.True(Camera.main.GetComponent<PrismEffects>().enabled);
        Assert.False(GameObject.Find("SpriteFeedbackUnderlay").GetComponent<UISprite>().enabled);
        Assert.True(SoundManager.IsMusicMuted);
        Printed.Clear();
        Play("click ButtonMap", "wait 0.5");
        // With sound effects muted, a click no longer prints its click sound.
        Assert.DoesNotContain("Sound: Click", Printed);

        // Engine.Reset stands for a restart, so the values below come back from storage; the
        // underlay ends false, so it started true, and the other five started false.
        Engine.Reset();
        Printed.Clear();
        Play("wait 1");
        Global g = Global.Instance;
        Assert.Equal(new[] { true, true, false, true, true, true },
            new[] { g.SettingLowResolution, g.SettingAdvancedEffects, g.SettingFeedbackUnderlay, g.SettingMuteAmbience, g.SettingMuteSfx, g.SettingReducedDifficulty });
        // Low resolution only shows after the restart, as a 640-pixel-wide screen.
        Assert.Equal(640, Screen.width);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void QuitAsksToConfirmAndTheLoaderTakesThePartyToTheMenu()
    {
        Play(ToLocation);
        // The first Quit click only turns the label to "Confirm". Closing and reopening the panel
        // resets it to "Quit", and the last click arms it again.
        Play("click ButtonSettings", "wait 0.5", "click ButtonSettingsQuit", "wait 0.5", "show LabelSettingsQuit",
             "click ButtonSettingsClose", "wait 0.5", "key Escape", "wait 0.5", "show LabelSettingsQuit", "click ButtonSettingsQuit", "wait 0.5");
        Assert.True(Saw("LabelSettingsQuit: \"Confirm\""));
        Assert.True(Saw("LabelSettingsQuit: \"Quit\""));
        // The one Loader load so far precedes the quit, so no single click has quit.
        Assert.Equal(1, Printed.Count(line => line == "Scene loaded: Loader"));
        Play("click ButtonSettingsQuit", "wait 0.5");
        Assert.Equal("Scene loaded: Loader", Printed.Last(line => line.StartsWith("Scene loaded")));
        // The Loader hands over to the main menu within six seconds.
        Play("wait 6");
        Assert.Equal("Scene loaded: MainMenu", Printed.Last(line => line.StartsWith("Scene loaded")));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void GameOverOpensWhenTheWholePartyFallsThroughATrapdoor()
    {
        Arrive("Save_Level");
        // Turning left, stepping forward and turning right leaves the trapdoor lever within reach.
        Play("key TDP Turn Left", "wait 1", "key TDP Move Forward", "wait 1", "key TDP Turn Right", "wait 1");
        Assert.Null(GameObject.Find("InterfaceGameOver"));
        Play("tap Prop_Lever_Trapdoor", "wait 2", "show LabelGameOver");
        Assert.True(Saw("Alda has been defeated!"));
        Assert.True(Saw("LabelGameOver: \"Game Over\""));
        Assert.All(Party.Instance.Characters, c => Assert.True(c.IsDead));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EndGameShowsThePlaytimeCountsThisGameOnTheServerAndReturnsToTheMenu()
    {
        UseServer();
        int[] before = Stats();
        Arrive("Save_Level");
        // An odd sum of the average and this game's playtime: the new average is rounded up.
        Party.Instance.Playtime = before[3] + 1;
        // Stepping back ends the game and loads EndGame within three seconds.
        Play("key TDP Move Backward", "wait 3", "show LabelTotalPlaytime", "show LabelInfo");
        Assert.True(Saw("Scene loaded: EndGame"));
        Assert.True(Saw("LabelTotalPlaytime: \"Your Play Time: " + Party.Instance.GetPlaytimeAsStringByPlaytime(before[3] + 1) + "\""));
        // The completed count is the server's count plus this game.
        Assert.True(Saw("LabelInfo: \"" + (before[0] + 1) + " Player(s) Completed The Game / "));
        Assert.True(Saw("Average Playtime " + Party.Instance.GetPlaytimeAsStringByPlaytime(before[3] + 1) + "\""));
        int[] after = Stats();
        // For example, an average of 100 and a playtime of 101 sum to 201, and 100.5 is stored as
        // 101.
        Assert.Equal(new[] { before[0] + 1, before[3] + 1 }, new[] { after[0], after[3] });
        Play("click ButtonMainMenu", "wait 0.5");
        Assert.Equal("Scene loaded: MainMenu", Printed.Last(line => line.StartsWith("Scene loaded")));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EndGameWithoutServerShowsUnknown()
    {
        Arrive("Save_Level");
        Play("key TDP Move Backward", "wait 3", "show LabelInfo");
        // Without UseServer every statistic in the label reads "Unknown".
        Assert.True(Saw("LabelInfo: \"Unknown Player(s) Completed The Game / Unknown Player(s) Found All 14 Statues / Unknown Player(s) Found All 6 Xorbs / Average Playtime Unknown\""));
    }
}
