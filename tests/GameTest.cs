using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game afresh for each test, as the host does, with the tests' own content folder and
/// a PlayerPrefs file of its own, and keeps every line the game prints.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly List<string> Printed = new List<string>();
    private readonly string _prefsFile = Path.GetTempFileName();

    protected GameTest()
    {
        Engine.Reset();
        Engine.ContentFolders.Clear();
        Engine.ContentFolders.Add(Path.Combine(AppContext.BaseDirectory, "Content"));
        Engine.PlayerPrefsFile = _prefsFile;
        Engine.ServerUrl = null;
        Engine.Output = Printed.Add;
    }

    /// <summary>Boots the first scene and runs each command line as the host reads it.</summary>
    protected void Play(params string[] lines)
    {
        if (Printed.Count == 0 && Global.Instance == null) Engine.Boot("Boot");
        foreach (string line in lines) Host.Execute(line);
    }

    /// <summary>From the splash to the party builder.</summary>
    protected static readonly string[] ToPartyBuilder = { "wait 7", "click ButtonNewGame", "wait 0.5" };

    /// <summary>A Mage, a Fighter, a Rogue and a female Fighter, then Begin Game and the story, to location "0".</summary>
    protected static readonly string[] ToLocation =
    {
        "wait 7", "click ButtonNewGame", "wait 0.5",
        "toggle ToggleProfessionMage", "type TextCharacterName Alda", "click ButtonCharacter0",
        "toggle ToggleProfessionFighter", "click ButtonCharacter1",
        "toggle ToggleProfessionRogue", "click ButtonCharacter2",
        "toggle ToggleProfessionFighter", "toggle ToggleGenderFemale", "click ButtonCharacter3",
        "click ButtonBeginGame", "wait 0.5", "click ButtonNext", "wait 7"
    };

    /// <summary>
    /// Makes the party as ToLocation does, then has the story open the given level (one the tests
    /// bring) through Global's debug level, at spawn point 1 facing north.
    /// </summary>
    protected void Arrive(string scene)
    {
        Play(ToLocation.Take(ToLocation.Length - 2).ToArray());
        Global.Instance.DebugLevel = scene;
        Play("click ButtonNext", "wait 7");
    }

    /// <summary>Starts the game's server stand-in once, on a free port of this machine, and points the game at it.</summary>
    protected static void UseServer()
    {
        if (_serverUrl == null)
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            string port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();
            new System.Threading.Thread(() => Server.Main(new[] { "--port", port })) { IsBackground = true }.Start();
            System.Threading.Thread.Sleep(500);
            _serverUrl = "http://127.0.0.1:" + port;
        }
        Engine.ServerUrl = _serverUrl;
    }

    private static string _serverUrl;

    protected bool Saw(string text) => Printed.Any(line => line.Contains(text));

    public void Dispose()
    {
        Engine.Reset();
        File.Delete(_prefsFile);
    }
}
