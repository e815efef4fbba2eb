/*
 * Tests the reward-screen shortcuts by running scripted keys, clicks, waits and game events. Each
 * test then checks the visible cards, the saved config lines, the player's items or the log. Some
 * tests set Plugin config entries directly before running, and those entries change what F10 and a
 * chest produce. The 0.6-second waits let the card filter run before counts are checked.
 */
using System.Linq;
using SpellBrigadeStatEditorBepInEx;
using Xunit;

// SCROLL OPTIONS, F10 and chest-only reward screens (JOBS.md 17-21, 22 Shift+F10).
public sealed class ScrollTests : GameTest
{
    public ScrollTests(GameFixture fixture) : base(fixture) { }

    [Fact]
    public void ScrollOptionsTogglesAreSavedAndF11ClosesThem()
    {
        Run("key F11");
        Assert.True(Shows("SCROLL OPTIONS  /  F11"));
        // The four clicks turn F10 off, switch it to all debug artifacts, turn chest-only mode on
        // and raise the settle delay. The foreach then finds each of these as a saved config line.
        Run("click ENABLED", "click ORIGINAL 3", "click OFF", "click +");
        Assert.True(Shows("0.60 sec"));
        foreach (var line in new[] { "TestF10Enabled = false", "TestF10AllDebugArtifacts = true", "TestChestOnlyMode = true", "TestAutoFilterSettleDelay = 0.6" })
            Assert.Contains(line, Config);
        // Four decrements from 0.60 end at 0.15, which tests the low end of the delay setting.
        Run("click -", "click -", "click -", "click -");
        Assert.True(Shows("0.15 sec"));
        Run("key F11");
        Assert.False(Open);
    }

    [Fact]
    public void F10OpensTheThreeScrollRewardAndClosesIt()
    {
        // F10 works as a toggle: the first press opens a three-card reward that is all scrolls,
        // and the second press closes it.
        Run("key F10");
        Assert.Equal(3, Screen.Visible.Count(c => c.IsScroll));
        Assert.Equal(3, Screen.Cards.Count);
        Run("key F10");
        Assert.Null(Screen);
    }

    [Fact]
    public void F10AllDebugScrollsClosesTheEditorAndHidesNonScrollCards()
    {
        Plugin.TestF10AllDebugArtifacts.Value = true;
        Run("key F8", "key F10");
        Assert.False(Open);
        // Right after F10 all 12 catalog cards show. Once the settle delay has passed, only the 6
        // scrolls stay visible, which matches the catalog counts checked in the diagnostics test.
        Assert.Equal(12, Screen.Visible.Count);
        Run("wait 0.6");
        Assert.Equal(6, Screen.Visible.Count);
        Assert.All(Screen.Visible, c => Assert.True(c.IsScroll));

        // Picking a card gives the player exactly one item, and F10 opens a fresh 12-card screen.
        Run("pick 1", "key F10");
        Assert.Single(Player.Items);
        Assert.Equal(12, Screen.Cards.Count);
    }

    [Fact]
    public void OpenScrollNowOpensTheRewardUnlessChestOnly()
    {
        Run("key F11", "click OPEN SCROLL NOW");
        Assert.False(Open);
        Assert.Equal(3, Screen.Cards.Count);
        // Chest-only mode and a disabled F10 each block the reward, and each gives its own
        // message. The button labels show the mode that a click switches to.
        Run("key F10", "key F11", "click OFF", "click F10 DISABLED - CHEST MODE");
        Assert.Null(Screen);
        Assert.True(Said("Chest-only mode blocks extra F10 rewards; collect a real scroll chest"));
        Run("click ON: REAL CHESTS", "click ENABLED", "click OPEN SCROLL NOW");
        Assert.Null(Screen);
        Assert.True(Said("F10 shortcut disabled: enable it in Scroll Options first"));
    }

    [Fact]
    public void ChestOnlyFiltersARealChestToScrollsOnlyWhereAllowed()
    {
        Plugin.TestChestOnlyMode.Value = true;
        Run("key F10");
        Assert.Null(Screen);
        // A real chest still opens in chest-only mode, and after the delay only its 2 scroll cards
        // remain.
        Run("chest", "wait 0.6");
        Assert.Equal(2, Screen.Visible.Count);
        Assert.All(Screen.Visible, c => Assert.True(c.IsScroll));

        // After start and join, the chest keeps 4 visible cards. Clearing MultiplayerSafeMode
        // while the screen is open does not change that count.
        Run("start", "join", "chest", "wait 0.6");
        Assert.Equal(4, Screen.Visible.Count);
        Plugin.MultiplayerSafeMode.Value = false;
        Run("wait 0.6");
        Assert.Equal(4, Screen.Visible.Count);
        Run("key F11", "click OFF (DEFAULT)", "chest", "wait 0.6");
        Assert.Equal(2, Screen.Visible.Count);
    }

    [Fact]
    public void ShiftF10WritesTheRewardScreensApiToTheLog()
    {
        // The dump needs an open screen, so a chest comes first. The log then holds the screen
        // type, its members, each card's title and scroll flag, and the catalog totals, and the
        // screen stays open.
        Run("chest", "key Shift+F10");
        Assert.Contains("=== SCROLL API DIAGNOSTICS === reward screen type: Game.RewardScreen", Log);
        Assert.Contains("member Method Void Pick(Int32)", Log);
        Assert.Contains("card " + Screen.Cards[0].Title + " scroll=" + Screen.Cards[0].IsScroll, Log);
        Assert.Contains("Item catalog: 12 catalog items, 6 scrolls", Log);
        Assert.NotNull(Screen);
    }
}
