/*
 * Shared base for the game tests. One fixture per test process moves the working folder to a new
 * temporary directory, builds a host that writes to a string buffer, loads the plug-in and runs a
 * first frame, and every test in the Game collection reuses that host. Each test's constructor
 * puts the plug-in's settings back to their defaults, starts a new run and leaves the editor
 * closed on its first tab. Tests drive the host with command strings through Run and read the
 * screen back from GUI.Labels, matching labels by exact text and rows by their vertical centre.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game;
using SpellBrigadeStatEditorBepInEx;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plug-in is loaded once per test process, in a fresh game folder.</summary>
public sealed class GameFixture
{
    public readonly StringWriter Output = new();
    public readonly Host Host;

    public GameFixture()
    {
        // Config and Log read files by paths relative to this folder, so each test process starts
        // with no settings file or log left over from an earlier one.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("stateditor-").FullName);
        Host = new Host(Output);
        Host.LoadPlugins();
        Host.Frame();
    }
}

[CollectionDefinition("Game")]
public sealed class GameCollection : ICollectionFixture<GameFixture> { }

/// <summary>Each test starts in a new solo run with default settings and the editor closed on CHARACTER STATS.</summary>
[Collection("Game")]
public abstract class GameTest
{
    protected const string Title = "SPELL BRIGADE  /  STAT EDITOR";
    protected readonly Host Host;
    private readonly GameFixture _fixture;

    protected GameTest(GameFixture fixture)
    {
        _fixture = fixture;
        Host = fixture.Host;
        // The plug-in and its settings live as long as the process, so every setting a test can
        // change is reset here before the next test runs.
        Plugin.Enabled.Value = Plugin.MultiplayerSafeMode.Value = Plugin.TestF10Enabled.Value = true;
        Plugin.KeepBonuses.Value = Plugin.TestF10AllDebugArtifacts.Value = Plugin.TestChestOnlyMode.Value = Plugin.TestChestMultiplayer.Value = false;
        Plugin.XpMultiplier.Value = Plugin.GoldMultiplier.Value = 1f;
        Plugin.TestAutoFilterSettleDelay.Value = 0.45f;
        Run("start");
        // Open reads the labels of the last frame, so an editor left open by the previous test is
        // closed first and the next F8 surely opens it.
        if (Open) Run("key F8");
        Run("key F8", "click CHARACTER STATS", "key F8");
    }

    protected static Player Player => World.Local;
    protected static RewardScreen Screen => RewardScreen.Current;
    protected static bool Open => Shows(Title);
    protected static bool Shows(string text) => GUI.Labels.Any(l => l.Text == text);
    /// <summary>The editor's last-action line says this.</summary>
    protected static bool Said(string text) => Shows("Last action: " + text) || Shows("LAST: " + text);
    protected static string Config => File.ReadAllText("BepInEx/config/local.stateditor.cfg");
    protected static string Log => File.ReadAllText("BepInEx/LogOutput.log");

    protected string Run(params string[] commands)
    {
        var output = _fixture.Output.GetStringBuilder();
        // Clearing the shared buffer first makes the returned text hold only what these commands
        // printed, which tests that parse the endrun output rely on.
        output.Clear();
        foreach (var command in commands) Host.Execute(command);
        return output.ToString();
    }

    protected void OpenTab(string tab)
    {
        if (!Open) Run("key F8");
        Run("click " + tab);
    }

    /// <summary>The texts on a stat row, left to right: label, current, -10, -, bonus, +, +10.</summary>
    protected static List<string> Row(string label) => RowLabels(label).Select(l => l.Text).ToList();

    private static List<(string Text, Rect Screen)> RowLabels(string label)
    {
        var first = GUI.Labels.First(l => l.Text == label).Screen;
        // A label belongs to the row when its vertical centre is within 3 px of the row label's
        // centre and it starts at or right of the row label; for example, a label centred at y 121
        // joins a row centred at 120. Sorted by x, the first seven are kept.
        return GUI.Labels.Where(l => Math.Abs(l.Screen.y + l.Screen.height / 2f - (first.y + first.height / 2f)) < 3f && l.Screen.x >= first.x)
            .OrderBy(l => l.Screen.x).Take(7).ToList();
    }

    protected void ClickInRow(string label, string button)
    {
        var rect = RowLabels(label).First(l => l.Text == button).Screen;
        // The point is passed as "X Y", so Locate takes its coordinate path instead of a text
        // search, which would find the first + on the screen rather than the one on this row.
        Host.Click(rect.x + rect.width / 2f + " " + (rect.y + rect.height / 2f));
        Host.Frame();
    }

    /// <summary>Drags the lower-right corner by dx, dy screen pixels.</summary>
    protected void Resize(float dx, float dy)
    {
        var corner = GUI.Labels.First(l => l.Text == "///").Screen;
        // The grab point is 10 px right of and below the corner label's top-left, so the drag
        // starts inside it.
        float x = corner.x + 10f, y = corner.y + 10f;
        Host.Drag(x, y, x + dx, y + dy);
    }
}
