/*
 * Tests the spell tab. The arrows wrap through Fireball, Frost Nova and LOADED DICE, and each
 * bonus changes only the selected spell's fields, never the player's stats.
 */
using Xunit;

// SPELL STATS (JOBS.md 14, 15).
public sealed class SpellTests : GameTest
{
    public SpellTests(GameFixture fixture) : base(fixture) { }

    [Fact]
    public void ArrowsCycleTheEquippedSpellsAndShowTheirStats()
    {
        OpenTab("SPELL STATS");
        Assert.True(Shows("Fireball"));
        Assert.Equal("12", Row("DAMAGE %")[1]);
        // Fireball has no area stat, so its row shows N/A and its bonus cell shows "--".
        Assert.Equal("N/A", Row("AREA %")[1]);
        Assert.True(Shows("PROJECTILES (MAX +3)"));
        Run("click >");
        Assert.True(Shows("Frost Nova"));
        Assert.Equal("100", Row("AREA %")[1]);
        Run("click >");
        Assert.True(Shows("LOADED DICE"));
        Run("click >");
        Assert.True(Shows("Fireball"));
        Run("click <");
        Assert.True(Shows("LOADED DICE"));
    }

    [Fact]
    public void SpellBonusesChangeOnlyTheSelectedSpell()
    {
        OpenTab("SPELL STATS");
        // One + adds 5 damage, so Fireball goes from 12 to 17. Frost Nova stays at 8 and the
        // player's damage stays at 100.
        ClickInRow("DAMAGE %", "+");
        Assert.Equal(17f, Player.Spells[0].Damage);
        Assert.Equal(8f, Player.Spells[1].Damage);
        Assert.Equal(100f, Player.Stats.Damage);
        ClickInRow("AREA %", "+");
        Assert.Equal("--", Row("AREA %")[4]);
        // +10 is capped at the row's maximum of +3, so projectiles go from 1 to 4.
        ClickInRow("PROJECTILES (MAX +3)", "+10");
        Assert.Equal(4f, ((Game.ProjectileSpell)Player.Spells[0]).Projectiles);
        ClickInRow("COOLDOWN REDUCTION %", "+0");
        Run("type 3", "key Enter");
        Assert.Equal(5f, Player.Spells[0].Cooldown);

        Run("click >");
        ClickInRow("DAMAGE %", "+");
        // Reset puts back Fireball's damage, cooldown and projectiles. The +5 that Frost Nova got
        // before the arrows moved back stays (8 to 13).
        Run("click <", "click RESET SELECTED SPELL");
        Assert.Equal(12f, Player.Spells[0].Damage);
        Assert.Equal(2f, Player.Spells[0].Cooldown);
        Assert.Equal(1f, ((Game.ProjectileSpell)Player.Spells[0]).Projectiles);
        Assert.Equal(13f, Player.Spells[1].Damage);
    }
}
