/*
 * Adds editable bonuses to the local player's stats and to each equipped spell's stats, reaching
 * both by member name through reflection. Each change is written as the difference from the bonus
 * already recorded, so repeated edits do not pile up. Player bonuses are recorded in each row's
 * Applied, and spell bonuses in SpellBonuses, keyed by spell name and stat. The equipped spell
 * list and the selection are refreshed at most twice a second. On a new run, RestoreSpellBonuses
 * moves the recorded spell bonuses to the new player's spells by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace SpellBrigadeStatEditorBepInEx;

// Character and spell stats: the player's "Stats" object and each spell carry one number per stat,
// named as StatRow.Name; bonuses are added to them and remembered so they can be taken back.
public sealed partial class Plugin
{
    /// <summary>
    /// One row per definition, built once; a row's Applied is the bonus currently added to the
    /// player.
    /// </summary>
    public static readonly List<StatRow> Rows = StatRow.Definitions.Select(d => new StatRow(d.Name, d.Label, d.Step, d.Maximum)).ToList();
    /// <summary>
    /// Tried on every spell; a spell offers only the names it has a member for.
    /// </summary>
    public static readonly string[] SpellStatNames =
        { "Damage", "Cooldown", "Projectiles", "ProjectileSpeed", "Area", "Duration", "CritChance", "CritDamage", "Knockback", "Pierce", "Bounces", "Range" };
    public static List<object> EquippedSpells = new();
    public static string SelectedSpell;

    /// <summary>
    /// Keyed by spell name, so a bonus follows any spell of that name, including on a new run's
    /// player.
    /// </summary>
    private static readonly Dictionary<(string Spell, string Stat), float> SpellBonuses = new();
    private static float _nextSpellRefresh;

    private static object PlayerStats => ReadMember(LocalPlayer, "Stats");

    // Rounds to the step and holds the bonus within 0..maximum.
    private static float Snap(float value, float step, float maximum) => Mathf.Clamp((float)Math.Round(value / step) * step, 0f, maximum);

    public static bool TryReadDisplay(StatRow row, out string text)
    {
        text = null;
        if (LocalPlayer == null || !TryReadNumber(PlayerStats, row.Name, out float value)) return false;
        text = value.ToString("0.##");
        return true;
    }

    /// <summary>Changes the player's stat by the difference from the bonus already applied.</summary>
    public static void Apply(StatRow row, float value)
    {
        // Example with step 0.5 and maximum 5, typed 7.3: 7.3 / 0.5 = 14.6 rounds to 15, giving
        // 7.5, which is clamped to 5. Math.Round rounds halves to even, so 0.25 with step 0.5
        // gives 0.
        float bonus = Snap(value, row.Step, row.Maximum);
        if (LocalPlayer == null || Math.Abs(bonus - row.Applied) < 0.0001f) return;
        // Only the difference is added: with 2 applied and a new bonus of 5, it adds 3. Applied
        // changes only after a successful write, so a failed write is tried in full next time.
        if (TryAddNumber(PlayerStats, row.Name, bonus - row.Applied)) row.Applied = bonus;
    }

    public static void ClearBonuses()
    {
        // Applying 0 subtracts each row's applied bonus from the player.
        foreach (var row in Rows) Apply(row, 0f);
    }

    private static string SpellName(object spell) => ReadMember(spell, "Name") as string;

    private static object FindSpell(string name) => name == null ? null : EquippedSpells.Find(s => SpellName(s) == name);

    public static void RefreshSpellDisplays(bool force)
    {
        // No player makes the list empty.
        if (!force && Time.unscaledTime < _nextSpellRefresh) return;
        _nextSpellRefresh = Time.unscaledTime + 0.5f;
        EquippedSpells = (ReadMember(LocalPlayer, "Spells") as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
        // Keeps the selection while a spell of that name is equipped; otherwise it falls back to
        // the first spell, or to null.
        if (FindSpell(SelectedSpell) == null) SelectedSpell = EquippedSpells.Count > 0 ? SpellName(EquippedSpells[0]) : null;
    }

    public static void CycleSelectedSpell(int step)
    {
        RefreshSpellDisplays(true);
        int count = EquippedSpells.Count;
        if (count == 0) return;
        int index = EquippedSpells.IndexOf(FindSpell(SelectedSpell));
        // The double modulo wraps both ways: index 0, step -1 and count 3 give ((-1 % 3) + 3) % 3
        // = 2, the last spell.
        SelectedSpell = SpellName(EquippedSpells[((index + step) % count + count) % count]);
    }

    public static bool SpellStatAvailable(string spell, string stat) => FindMember(FindSpell(spell), stat) != null;

    /// <summary>
    /// Available only needs the member to exist; verified also needs it to read as a number.
    /// </summary>
    public static bool SpellStatVerified(string spell, string stat) => TryReadNumber(FindSpell(spell), stat, out _);

    public static string SpellCurrent(string spell, string stat) => TryReadNumber(FindSpell(spell), stat, out float value) ? value.ToString("0.##") : "--";

    public static float SpellBonus(string spell, string stat) => SpellBonuses.TryGetValue((spell, stat), out float bonus) ? bonus : 0f;

    public static bool ApplySpellBonus(string spell, string stat, float value, out string error)
    {
        error = null;
        // Step and maximum come from the player stat definition of the same name, so a spell stat
        // without one is refused.
        var row = StatRow.Definitions.Find(r => r.Name == stat);
        if (row == null || !SpellStatAvailable(spell, stat)) { error = (spell ?? "No spell") + " has no " + stat; return false; }
        float bonus = Snap(value, row.Step, stat == "Projectiles" ? ProjectileBonusLimit(spell) : row.Maximum);
        // Adds the difference from this spell's recorded bonus; the record changes only after a
        // successful write.
        if (!TryAddNumber(FindSpell(spell), stat, bonus - SpellBonus(spell, stat))) { error = stat + " of " + spell + " can't be written"; return false; }
        SpellBonuses[(spell, stat)] = bonus;
        return true;
    }

    public static void ResetSelectedSpellBonuses()
    {
        foreach (var stat in SpellStatNames)
            if (SpellBonus(SelectedSpell, stat) > 0f) ApplySpellBonus(SelectedSpell, stat, 0f, out _);
    }

    /// <summary>The spell's own projectile cap, less its base count, and never above the editor's maximum.</summary>
    public static float ProjectileBonusLimit(string spell)
    {
        float maximum = StatRow.Definitions.Find(r => r.Name == "Projectiles").Maximum;
        var target = FindSpell(spell);
        // The base count is the current count less this bonus. Cap 8 and current 5 with a bonus of
        // 2 give a base of 3 and a limit of 5, then clamped to the editor maximum. If either value
        // can't be read, the editor maximum is used.
        if (TryReadNumber(target, "MaxProjectiles", out float cap) && TryReadNumber(target, "Projectiles", out float count))
            return Mathf.Clamp(cap - (count - SpellBonus(spell, "Projectiles")), 0f, maximum);
        return maximum;
    }

    public static string ProjectileCapLabel(string spell) => "MAX +" + ProjectileBonusLimit(spell).ToString("0");

    // A new run: the spell bonuses go onto the new player's spells of the same name, or are dropped.
    private static void RestoreSpellBonuses(bool keep)
    {
        // Copied before the clear. Afterwards SpellBonus is 0, so each entry is written as a full
        // bonus onto the new spell; an entry whose spell is gone fails and is dropped.
        var kept = keep ? SpellBonuses.ToList() : new List<KeyValuePair<(string Spell, string Stat), float>>();
        SpellBonuses.Clear();
        RefreshSpellDisplays(true);
        foreach (var entry in kept) ApplySpellBonus(entry.Key.Spell, entry.Key.Stat, entry.Value, out _);
    }
}
