/*
 * Drives the front end through host command lines and checks what the game prints. The tests cover
 * the splash movie and its timed switch to the main menu, the menu with and without a server, a
 * round trip through the credits, the publisher link and quitting. Each test starts from the fresh
 * boot that GameTest sets up.
 */
using UnityEngine;
using Xunit;

public class FrontEndTests : GameTest
{
    [Fact]
    public void SplashPlaysTheLogoAndOpensTheMenuAfterSixSeconds()
    {
        Play("wait 5");
        Assert.True(Saw("Movie: cmlogo.mp4"));
        Assert.False(Saw("Scene loaded: MainMenu"));
        // Five seconds plus 1.2 passes the six-second mark, so the MainMenu load must be printed
        // by now, though it was not after five.
        Play("wait 1.2");
        Assert.True(Saw("Scene loaded: MainMenu"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MenuWithoutServerSaysSoAndNewGameOpensThePartyBuilder()
    {
        Play("wait 7", "show LabelLiveInfo", "show ButtonLoadGame", "click ButtonNewGame", "wait 0.5");
        Assert.True(Saw("\"Unable to reach the server.\""), string.Join("\n", Printed));
        Assert.True(Saw("ButtonLoadGame: disabled"));
        Assert.True(Saw("Scene loaded: PartyBuilder"), string.Join("\n", Printed));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MenuShowsTheServersMessageAndKeepsItAfterwards()
    {
        UseServer();
        Play("wait 7", "show LabelLiveInfo");
        Assert.True(Saw("LabelLiveInfo: \"Welcome back"));
        // With the server address gone and the printed lines cleared, the welcome text seen after
        // returning from Credits cannot come from a new request. It has to be the message kept
        // from the first fetch.
        Engine.ServerUrl = null;
        Printed.Clear();
        Play("click ButtonCredits", "wait 1", "click ButtonPrevious", "wait 1", "show LabelLiveInfo");
        Assert.True(Saw("Scene loaded: Credits"));
        Assert.True(Saw("LabelLiveInfo: \"Welcome back"));
    }

    [Fact]
    public void PublisherLinkPrintsItsAddressAndQuitEndsTheProgram()
    {
        Play("wait 7", "click ButtonLorriTec", "wait 1");
        Assert.True(Saw("Open URL: http://www.publisher.example/"));
        Assert.False(Engine.QuitRequested);
        Play("click ButtonQuitGame", "wait 1");
        Assert.True(Engine.QuitRequested);
    }
}
