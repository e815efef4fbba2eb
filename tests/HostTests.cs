using System.Diagnostics;
using System.IO;
using System.Linq;
using SpellBrigadeStatEditorBepInEx;
using UnityEngine;
using Xunit;

// Start, window, settings, hooks, multipliers, safety and diagnostics (JOBS.md 1-4, 9-12, 16, 22, 23).
public sealed class HostTests : GameTest
{
    public HostTests(GameFixture fixture) : base(fixture) { }

    [Fact]
    public void LoadWritesDefaultsStartsOverlayAndPatchesHooks()
    {
        // Loading alone must already have written the settings file with its defaults and logged
        // that the overlay runs and that all three game methods are patched.
        Assert.Contains("XpMultiplier = 1", Config);
        Assert.Contains("WindowWidth = 1840", Config);
        Assert.Contains("TestAutoFilterSettleDelay = 0.45", Config);
        foreach (var line in new[] { "Overlay Awake", "Overlay Update running", "Overlay OnGUI running", "Patched Player.Awake", "Patched Player.AddExperience", "Patched EndOfRun.CalculateGold" })
            Assert.Contains(line, Log);
        Run("key F8");
        // Opening the editor must then show all three checks passing on its status line.
        Assert.True(Shows("Player OK  |  XP OK  |  Gold OK"));
    }

    [Fact]
    public void F8AndCloseButtonToggleTheEditorAndTheCursor()
    {
        Run("key F8");
        Assert.True(Open);
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Run("key F8");
        Assert.False(Open);
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        // The close button shuts the editor as F8 does and locks the cursor again.
        Run("key F8", "click X");
        Assert.False(Open);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void MovedAndResizedWindowIsSavedAndUsedAtTheNextStart()
    {
        Run("key F8");
        // The drag moves the window by -20 in x and -10 in y, so from the centred x of 40, which
        // is (1920 - 1840) / 2, it lands at 20.
        Host.Drag(300f, 50f, 280f, 40f);
        Assert.Contains("WindowX = 20", Config);
        Assert.Contains("WindowY = 20", Config);
        // Shrinking by 300 by 200 takes the default 1840 width to 1540, and the height to 820.
        Resize(-300f, -200f);
        Assert.Contains("WindowWidth = 1540", Config);
        Assert.Contains("WindowHeight = 820", Config);

        // A second start of the host, in a copy of the game folder, opens the window where it was left.
        var folder = Directory.CreateTempSubdirectory("stateditor-restart-").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "BepInEx/config"));
        File.Copy("BepInEx/config/local.stateditor.cfg", Path.Combine(folder, "BepInEx/config/local.stateditor.cfg"));
        // The child runs the host's Main in the copied folder, reads the commands from its
        // standard input and stops at quit, so its output holds the screen listing.
        var start = new ProcessStartInfo("dotnet", typeof(Host).Assembly.Location) { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
        using var process = Process.Start(start);
        process.StandardInput.Write("key F8\nscreen\nquit\n");
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // The close button sits 76 px left of the right edge: 20 + 1540 - 76 = 1484.
        Assert.Contains("[1484,30 52x42] X", output);

        // Growing back by the same amounts and centring gives a width of 1840 and an x of (1920 -
        // 1840) / 2 = 40.
        Resize(300f, 200f);
        Run("click CENTER WINDOW");
        Assert.Contains("WindowWidth = 1840", Config);
        Assert.Contains("WindowX = 40", Config);
    }

    [Fact]
    public void WheelAndFooterArrowsScrollTheActiveTab()
    {
        OpenTab("CHARACTER STATS");
        // A shorter window makes the tab taller than its view, so that it can scroll.
        Resize(0f, -300f);
        float Top() => GUI.Labels.First(l => l.Text == "MOVE SPEED %").Screen.y;
        float before = Top();
        // One notch of the wheel moves the list up 40 px.
        Run("wheel 600 500 1");
        Assert.Equal(before - 40f, Top());
        // The footer's v arrow then moves it 176 px further, and ^ takes back the same amount.
        Run("click v");
        Assert.Equal(before - 216f, Top());
        Run("click ^");
        Assert.Equal(before - 40f, Top());
        // Scrolling back, restoring the height and centring must put the list exactly where it
        // began.
        Run("wheel 600 500 -1");
        Resize(0f, 300f);
        Run("click CENTER WINDOW");
        Assert.Equal(before, Top());

        // Scrolled to its end, the short Scroll Options tab shows its last block, the safety status.
        Resize(0f, -300f);
        Run("key F11", "wheel 600 500 20");
        Assert.Contains(GUI.Labels, l => l.Text.StartsWith("SAFETY STATUS: "));
        Resize(0f, 300f);
    }

    [Fact]
    public void DisabledModMakesNoEditsAndNoMultipliers()
    {
        OpenTab("CHARACTER STATS");
        // The first + raises the XP multiplier to 1.5 before the mod is switched off, so 100 XP
        // staying at exactly 100 shows that multipliers stop too.
        Run("click +", "click MOD ENABLED");
        Assert.True(Shows("MOD DISABLED"));
        Assert.Contains("Enabled = false", Config);
        ClickInRow("MAX HEALTH", "+");
        Assert.Equal(100f, Player.Stats.MaxHealth);
        Run("xp 100");
        Assert.Equal(100f, Player.Experience);
    }

    [Fact]
    public void XpMultiplierScalesGrantedXpWithinOneToTen()
    {
        OpenTab("CHARACTER STATS");
        // Each click of the first + adds 0.5, so three clicks from 1 give 2.5, and 100 XP becomes
        // 250.
        Run("click +", "click +", "click +", "xp 100");
        Assert.True(Shows("x2.5"));
        Assert.Equal(250f, Player.Experience);
        // Twenty more clicks would pass 10 but stop there, and twenty clicks of - from 10 would
        // reach 0 but stop at 1.
        Run(Enumerable.Repeat("click +", 20).ToArray());
        Assert.Contains("XpMultiplier = 10", Config);
        Run(Enumerable.Repeat("click -", 20).ToArray());
        Assert.Equal(1f, Plugin.XpMultiplier.Value);
    }

    [Fact]
    public void GoldMultiplierScalesEveryEndOfRunGoldField()
    {
        OpenTab("CHARACTER STATS");
        // The second + on the screen is the gold multiplier, and two clicks take it to 2. The
        // default fields of 100, 20, 10, 0, 25 and 15 therefore double one by one.
        Run("click + #2", "click + #2");
        string output = Run("endrun");
        foreach (var field in new[] { "_BaseGold_k__BackingField = 200", "_BonusGoldFromFinalUpgrade_k__BackingField = 40", "_BonusGoldFromGoldGainStat_k__BackingField = 20",
            "_BonusGoldFromCurses_k__BackingField = 0", "_BonusGoldFromDifficulty_k__BackingField = 50", "_BonusGoldFromUnusedCharacter_k__BackingField = 30" })
            Assert.Contains(field, output);
        // The doubled fields sum to 340, added to gold that began at 0.
        Assert.Equal(340, Player.Gold);
    }

    [Fact]
    public void ResetMultipliersPutsBothBackToOne()
    {
        OpenTab("CHARACTER STATS");
        // Both multipliers are raised to 1.5 before the reset, so 100 XP giving exactly 100 shows
        // XP is back at 1.
        Run("click +", "click + #2", "click RESET MULTIPLIERS", "xp 100");
        Assert.Equal(100f, Player.Experience);
        Assert.Contains("GoldMultiplier = 1", Config);
    }

    [Fact]
    public void SecondPlayerBlocksEditsMultipliersAndF10UntilSafeModeIsOff()
    {
        OpenTab("CHARACTER STATS");
        // XP is set to 2 before the second player joins, and the XP label then shows that safe
        // mode is overriding it.
        Run("click +", "click +", "join");
        Assert.True(Shows("XP (SAFE OFF)"));
        // With two players the gold + is refused and the XP is granted unscaled.
        Run("click + #2", "xp 100");
        ClickInRow("MAX HEALTH", "+");
        Assert.Equal(100f, Player.Experience);
        Assert.Equal(1f, Plugin.GoldMultiplier.Value);
        Assert.Equal(100f, Player.Stats.MaxHealth);
        // 100 unscaled XP makes the base gold 100 + 100 / 10 = 110, so the Gold line reads 110 +
        // 20 + 10 + 0 + 25 + 15 = 180.
        Assert.Equal(180, Run("endrun").Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("Gold ")).Select(l => int.Parse(l[5..])).Single());
        Run("key F10");
        // With safe mode blocking F10, no reward screen opens.
        Assert.Null(Screen);

        // Turning on the multiplayer chest test is refused in the same way.
        Run("click SCROLL OPTIONS (F11)", "click BLOCKED BY SAFE");
        Assert.False(Plugin.TestChestMultiplayer.Value);
        // After safe mode is switched off, the stored x2 applies again: 100 more XP adds 200 to
        // the 100 already held, giving 300.
        Run("click ON: PROTECTED");
        Assert.Contains("MultiplayerSafeMode = false", Config);
        Run("xp 100");
        Assert.Equal(300f, Player.Experience);
    }

    [Fact]
    public void F9WritesDiagnosticsToTheLog()
    {
        Run("key F8");
        ClickInRow("MAX HEALTH", "+");
        Run("key F9");
        Assert.Contains("=== STAT EDITOR DIAGNOSTICS v0.1.46 ===", Log);
        // One + on the MAX HEALTH row adds 5 to the default 100, so the log reports 105 with a
        // bonus of +5.
        Assert.Contains("Stat MaxHealth = 105, bonus +5", Log);
        Assert.Contains("Spell Fireball: Damage 12 (+0)", Log);
        // Counting the pieces split at the header shows the button appends one more report instead
        // of rewriting the log.
        int before = Log.Split("=== STAT EDITOR DIAGNOSTICS").Length;
        Run("click F9 DIAGNOSTICS");
        Assert.Equal(before + 1, Log.Split("=== STAT EDITOR DIAGNOSTICS").Length);
    }

    [Fact]
    public void EditedSettingsFileIsPickedUpByItselfAndByF12()
    {
        // The file is changed behind the plug-in's back, and 1.2 s of host time with no keys
        // pressed lets the plug-in notice the change on its own before the XP is granted.
        File.WriteAllText("BepInEx/config/local.stateditor.cfg", Config.Replace("XpMultiplier = 1", "XpMultiplier = 3"));
        Run("wait 1.2", "xp 100");
        Assert.Equal(300f, Player.Experience);
        Run("key F8");
        Assert.True(Said("Settings file changed: XpMultiplier = 3"));

        // F12 reloads at once, and its status line lists each test setting with F10 now OFF.
        File.WriteAllText("BepInEx/config/local.stateditor.cfg", Config.Replace("TestF10Enabled = true", "TestF10Enabled = false"));
        Run("key F12");
        Assert.False(Plugin.TestF10Enabled.Value);
        Assert.True(Said("Settings reloaded: F10 OFF | ORIGINAL 3 | chest-only OFF | MP chest OFF | delay 0.45s"));
        File.WriteAllText("BepInEx/config/local.stateditor.cfg", Config.Replace("TestF10Enabled = false", "TestF10Enabled = true"));
        // The RELOAD SETTINGS button on the Scroll Options tab reloads the file just as F12 does.
        Run("click SCROLL OPTIONS (F11)", "click RELOAD SETTINGS");
        Assert.True(Plugin.TestF10Enabled.Value);
    }
}
