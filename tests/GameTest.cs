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

    protected bool Saw(string text) => Printed.Any(line => line.Contains(text));

    public void Dispose()
    {
        Engine.Reset();
        File.Delete(_prefsFile);
    }
}
