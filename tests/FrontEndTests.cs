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
}
