/*
 * Tests the character-stat rows that F8 opens. Row(label) returns the row's cells: index 1 is the
 * live stat, and index 4 is the bonus button between the minus and plus buttons. The tests check
 * that button clicks, exact entry, reset and KeepBonuses all change the real Player.Stats values.
 */
using System.Linq;
using SpellBrigadeStatEditorBepInEx;
using Xunit;

// CHARACTER STATS (JOBS.md 5-8, 13).
public sealed class StatTests : GameTest
{
    public StatTests(GameFixture fixture) : base(fixture) { }

    [Fact]
    public void EveryStatShowsThePlayersLiveValue()
    {
        Run("key F8");
        // Projectiles is left out because its label shows its cap, as in "PROJECTILES [+6]".
        foreach (var row in StatRow.Definitions.Where(r => r.Name != "Projectiles"))
            Assert.True(Shows(row.Label), row.Label);
        Assert.Equal("100", Row("MAX HEALTH")[1]);
        Player.Stats.Armor = 7f;
        // The wait gives the display time to pick up a stat that changed outside the editor.
        Run("wait 0.3");
        Assert.Equal("7", Row("ARMOR")[1]);
        Assert.Equal("1", Row("PROJECTILES [+6]")[1]);
    }

    [Fact]
    public void ButtonsChangeTheRealStatWithinZeroAndTheMaximum()
    {
        Run("key F8");
        ClickInRow("MAX HEALTH", "+");
        Assert.Equal(105f, Player.Stats.MaxHealth);
        Assert.Equal(new[] { "MAX HEALTH", "105", "-10", "-", "+5", "+", "+10" }, Row("MAX HEALTH"));
        // The bonus can't go below zero: with a bonus of 5, -10 takes health back to 100 and no
        // lower.
        ClickInRow("MAX HEALTH", "-10");
        Assert.Equal(100f, Player.Stats.MaxHealth);
        ClickInRow("PROJECTILES [+6]", "+10");
        // Projectiles stop at the +6 cap, so the value ends at 1 + 6 = 7.
        ClickInRow("PROJECTILES [+6]", "+");
        Assert.Equal(7f, Player.Stats.Projectiles);
        Assert.Equal("+6", Row("PROJECTILES [+6]")[4]);
    }

    [Fact]
    public void ExactEntrySetsTheBonusAndRefusesBadValues()
    {
        Run("key F8");
        ClickInRow("ARMOR", "+");
        // The bonus button opens the exact-entry dialog, and the number typed there replaces the
        // bonus rather than adding to it.
        ClickInRow("ARMOR", "+1");
        Run("type 35", "key Enter");
        Assert.Equal(35f, Player.Stats.Armor);
        Assert.False(Shows("SET EXACT EDITOR BONUS"));

        ClickInRow("ARMOR", "+35");
        Run("type 101", "key Enter");
        Assert.True(Said("Bonus must be between 0 and 100"));
        // An empty field is refused with a hint, and the dialog stays open. Esc then closes it
        // without applying the 40.
        Run("key Backspace", "key Backspace", "key Backspace", "click APPLY");
        Assert.True(Said("Enter a number, e.g. 35 or 150 (editor bonus, not total stat)"));
        Assert.True(Shows("SET EXACT EDITOR BONUS"));
        Run("type 40", "key Esc");
        Assert.False(Shows("SET EXACT EDITOR BONUS"));
        Assert.Equal(35f, Player.Stats.Armor);

        // The bonus is rounded to the row's step: HEALTH REGEN moves in halves.
        ClickInRow("HEALTH REGEN", "+0");
        // 1.3 rounds to 1.5, which gives a total regen of 2.5.
        Run("type 1.3", "click APPLY");
        Assert.Equal(2.5f, Player.Stats.HealthRegen);
    }

    [Fact]
    public void ResetStatBonusesPutsEveryStatBack()
    {
        Run("key F8");
        ClickInRow("MAX HEALTH", "+10");
        ClickInRow("LUCK", "+");
        Run("click RESET STAT BONUSES");
        Assert.Equal(100f, Player.Stats.MaxHealth);
        Assert.Equal(0f, Player.Stats.Luck);
        Assert.Equal("+0", Row("LUCK")[4]);
    }

    [Fact]
    public void KeepBonusesDecidesWhetherANewRunGetsTheBonuses()
    {
        Run("key F8");
        ClickInRow("MAX HEALTH", "+");
        Run("click SPELL STATS");
        ClickInRow("DAMAGE %", "+");
        // The button shows the state a click switches to, so clicking OFF turns KeepBonuses on.
        // With it on, the next start keeps both the stat bonus and the spell bonus.
        Run("click KEEP BONUSES OFF", "start", "click CHARACTER STATS", "wait 0.3");
        Assert.Contains("KeepBonuses = true", Config);
        Assert.Equal(105f, Player.Stats.MaxHealth);
        Assert.Equal(17f, Player.Spells[0].Damage);
        Assert.Equal("105", Row("MAX HEALTH")[1]);
        // Turning KeepBonuses off makes the next start drop all bonuses and clear the bonus cell.
        Run("click KEEP BONUSES ON", "start", "wait 0.3");
        Assert.Equal(100f, Player.Stats.MaxHealth);
        Assert.Equal(12f, Player.Spells[0].Damage);
        Assert.Equal("+0", Row("MAX HEALTH")[4]);
    }
}
