using System.Collections.Generic;

namespace SpellBrigadeStatEditorBepInEx;

/// <summary>
/// One editable stat. Name is the game's member name, read and written by reflection; Applied is
/// the editor bonus now on the player, held within 0..Maximum in steps of Step.
/// </summary>
public sealed class StatRow
{
    public string Name { get; }
    public string Label { get; }
    public float Step { get; }
    public float Maximum { get; }
    public float Applied { get; set; }

    public StatRow(string name, string label, float step, float maximum)
    {
        Name = name; Label = label; Step = step; Maximum = maximum;
    }

    /// <summary>
    /// The order is the overlay's: rows 0–12 CORE STATS, 13–22 RUN &amp; UTILITY, 23–32 SPECIAL MODIFIERS.
    /// </summary>
    public static List<StatRow> Definitions { get; } = new()
    {
        new("MaxHealth", "MAX HEALTH", 5f, 500f), new("HealthRegen", "HEALTH REGEN", 0.5f, 50f),
        new("Armor", "ARMOR", 1f, 100f), new("MoveSpeed", "MOVE SPEED %", 1f, 100f),
        new("Damage", "DAMAGE %", 5f, 500f), new("Cooldown", "COOLDOWN REDUCTION %", 1f, 80f),
        new("Area", "AREA %", 5f, 300f), new("Projectiles", "PROJECTILES", 1f, 6f),
        new("ProjectileSpeed", "PROJECTILE SPEED %", 5f, 300f), new("Duration", "DURATION %", 5f, 300f),
        new("CritChance", "CRIT CHANCE %", 1f, 100f), new("CritDamage", "CRIT DAMAGE %", 5f, 500f),
        new("Lifesteal", "LIFESTEAL %", 1f, 50f),

        new("PickupRange", "PICKUP RANGE %", 5f, 300f), new("ExperienceGain", "XP GAIN %", 5f, 500f),
        new("GoldGain", "GOLD GAIN %", 5f, 500f), new("Luck", "LUCK", 1f, 100f),
        new("Revives", "REVIVES", 1f, 10f), new("Rerolls", "REROLLS", 1f, 50f),
        new("Banishes", "BANISHES", 1f, 50f), new("Skips", "SKIPS", 1f, 50f),
        new("Curse", "CURSE %", 5f, 200f), new("DashCharges", "DASH CHARGES", 1f, 10f),

        new("Knockback", "KNOCKBACK %", 5f, 300f), new("Pierce", "PIERCE", 1f, 20f),
        new("Bounces", "BOUNCES", 1f, 20f), new("Range", "RANGE %", 5f, 300f),
        new("Thorns", "THORNS", 5f, 500f), new("Dodge", "DODGE %", 1f, 60f),
        new("Shield", "SHIELD", 5f, 500f), new("BurnChance", "BURN CHANCE %", 1f, 100f),
        new("FreezeChance", "FREEZE CHANCE %", 1f, 100f), new("Execute", "EXECUTE %", 1f, 50f),
    };
}
