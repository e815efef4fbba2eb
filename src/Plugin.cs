/*
 * Binds the settings, registers and adds the overlay component, and holds the run state the other
 * parts of the plug-in share. Harmony hooks on the game's player, XP and gold methods are attached
 * by name, and each is retried every two seconds until all three succeed. Players queued in
 * PendingPlayers are sorted into two groups. A new local player starts a new run, which reapplies
 * or drops the bonuses. Any other player clears the verified-solo flag that SafetyBlocksChanges
 * reads. The reflection helpers at the end let the code read and write game members by name, with
 * no compile-time reference to the game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace SpellBrigadeStatEditorBepInEx;

[BepInPlugin(Guid, "Stat Editor", Version)]
public sealed partial class Plugin : BasePlugin
{
    /// <summary>
    /// Guid also serves as the Harmony instance id, so every patch is made under it.
    /// </summary>
    public const string Guid = "local.stateditor", Version = "0.1.46";
    // The game's own names. The plug-in never references the game at compile time: it finds these
    // by name through reflection, as GameHooks does with the gold fields.
    private const string PlayerTypeName = "Game.Player", GoldTypeName = "Game.EndOfRun", GoldMethodName = "CalculateGold";

    public static ManualLogSource Logger;
    public static ConfigEntry<bool> Enabled, KeepBonuses, MultiplayerSafeMode, TestF10Enabled, TestF10AllDebugArtifacts, TestChestOnlyMode, TestChestMultiplayer;
    public static ConfigEntry<float> XpMultiplier, GoldMultiplier, WindowX, WindowY, WindowWidth, WindowHeight, TestAutoFilterSettleDelay;
    /// <summary>
    /// Discover retries a hook only while its flag is false.
    /// </summary>
    public static bool PlayerHookOk, XpHookOk, GoldHookOk;
    public static string Status = "Looking for the game's player, XP and gold methods";
    public static string TestLastEvent = "";
    /// <summary>
    /// Drained by ScanPlayers, which takes and clears everything queued so far.
    /// </summary>
    public static readonly List<object> PendingPlayers = new();
    public static object LocalPlayer;

    private static ConfigFile _config;
    private static DateTime _configStamp;
    private static Harmony _harmony;
    /// <summary>
    /// Non-local players seen since the local player last changed, compared by reference.
    /// </summary>
    private static readonly List<object> OtherPlayers = new();
    /// <summary>
    /// Set by RefreshMultiplayerMode: true only when a local player exists and OtherPlayers is
    /// empty.
    /// </summary>
    private static bool _soloVerified;
    private static float _nextSettingsPoll, _nextDiscover, _nextModeCheck;

    public override void Load()
    {
        // Logger and _config are set first, so the static helpers can log and reload settings.
        Logger = Log;
        _config = Config;
        Enabled = Config.Bind("General", "Enabled", true, "Turns every edit and multiplier on or off");
        XpMultiplier = Config.Bind("General", "XpMultiplier", 1f, "XP the game grants is multiplied by this (1 to 10)");
        GoldMultiplier = Config.Bind("General", "GoldMultiplier", 1f, "End-of-run gold is multiplied by this (1 to 10)");
        KeepBonuses = Config.Bind("General", "KeepBonuses", false, "A new run gets the stat and spell bonuses again");
        WindowX = Config.Bind("Window", "WindowX", -1f, "Window left edge in screen pixels; -1 centres it");
        WindowY = Config.Bind("Window", "WindowY", -1f, "Window top edge in screen pixels; -1 centres it");
        WindowWidth = Config.Bind("Window", "WindowWidth", 1840f, "Window width in virtual pixels");
        WindowHeight = Config.Bind("Window", "WindowHeight", 1020f, "Window height in virtual pixels");
        MultiplayerSafeMode = Config.Bind("Safety", "MultiplayerSafeMode", true, "Edits, multipliers, F10 and chest filtering run only in a verified solo run");
        TestF10Enabled = Config.Bind("Scroll Options", "TestF10Enabled", true, "F10 opens a scroll reward");
        TestF10AllDebugArtifacts = Config.Bind("Scroll Options", "TestF10AllDebugArtifacts", false, "F10 opens the debug screen of every item, filtered to scrolls, instead of the original 3 scrolls");
        TestChestOnlyMode = Config.Bind("Scroll Options", "TestChestOnlyMode", false, "No F10 rewards; a real chest's reward screen is filtered to its scrolls");
        TestChestMultiplayer = Config.Bind("Scroll Options", "TestChestMultiplayer", false, "Chest-only filtering also in a multiplayer run (safe mode must be off; unverified)");
        TestAutoFilterSettleDelay = Config.Bind("Scroll Options", "TestAutoFilterSettleDelay", 0.45f, "Seconds the reward cards must be ready before non-scroll cards are hidden (0.15 to 1.50)");
        // Taken after every Bind, so any write the binds made counts as the baseline for
        // PollLiveSettings rather than as a change.
        _configStamp = File.GetLastWriteTimeUtc(Config.ConfigFilePath);
        // An IL2CPP game can host the managed MonoBehaviour only once its type is registered, so
        // registration must come before AddComponent.
        ClassInjector.RegisterTypeInIl2Cpp<StatEditorOverlay>();
        AddComponent<StatEditorOverlay>();
        Logger.LogInfo("Stat Editor v" + Version + " loaded; F8 opens the editor");
    }

    private static string OnOff(bool value) => value ? "ON" : "OFF";

    public static string ReloadTestSettings()
    {
        _config.Reload();
        // Refreshed after the reload, so the next PollLiveSettings does not report the same file
        // change again.
        _configStamp = File.GetLastWriteTimeUtc(_config.ConfigFilePath);
        string status = "Settings reloaded: F10 " + OnOff(TestF10Enabled.Value) + " | " + (TestF10AllDebugArtifacts.Value ? "ALL DEBUG SCROLLS" : "ORIGINAL 3") +
            " | chest-only " + OnOff(TestChestOnlyMode.Value) + " | MP chest " + OnOff(TestChestMultiplayer.Value) + " | delay " + FilterDelay.ToString("0.00") + "s";
        Logger.LogInfo(status);
        return status;
    }

    /// <summary>About once a second: when the file changed on disk, reloads it and tells what changed.</summary>
    public static bool PollLiveSettings(float now)
    {
        // At most once a second; also returns false before Load has set _config.
        if (_config == null || now < _nextSettingsPoll) return false;
        _nextSettingsPoll = now + 1f;
        var stamp = File.GetLastWriteTimeUtc(_config.ConfigFilePath);
        if (stamp == _configStamp) return false;
        _configStamp = stamp;
        // Snapshot in binding order. Reload keeps the same entries in the same order, so index i
        // refers to the same setting before and after.
        var before = _config.Values.Select(s => s.BoxedValue).ToArray();
        _config.Reload();
        // Equals on boxed values compares by value, so a float that reads back as the same number
        // is not a change.
        var changed = _config.Values.Where((s, i) => !Equals(before[i], s.BoxedValue)).Select(s => s.Definition.Key + " = " + s.BoxedValue).ToList();
        // Our own saves change the file too; only a changed value is news.
        if (changed.Count == 0) return false;
        TestLastEvent = "Settings file changed: " + string.Join(", ", changed);
        Logger.LogInfo(TestLastEvent);
        return true;
    }

    public static void Discover(float now)
    {
        // Stops once all three hooks are in place; until then it tries at most every 2 s, and a
        // failed lookup is simply tried again later.
        if ((PlayerHookOk && XpHookOk && GoldHookOk) || now < _nextDiscover) return;
        _nextDiscover = now + 2f;
        _harmony ??= new Harmony(Guid);
        var player = AccessTools.TypeByName(PlayerTypeName);
        // A type or method not found gives a null target, and Patch returns false without
        // throwing.
        if (!PlayerHookOk) PlayerHookOk = Patch(AccessTools.Method(player, "Awake"), null, nameof(GameHooks.PlayerAwake));
        if (!XpHookOk) XpHookOk = Patch(AccessTools.Method(player, "AddExperience"), nameof(GameHooks.XpPrefix), null);
        if (!GoldHookOk) GoldHookOk = Patch(AccessTools.Method(AccessTools.TypeByName(GoldTypeName), GoldMethodName), null, nameof(GameHooks.GoldPostfix));
        Status = "Player " + (PlayerHookOk ? "OK" : "--") + "  |  XP " + (XpHookOk ? "OK" : "--") + "  |  Gold " + (GoldHookOk ? "OK" : "--");
        Logger.LogInfo("Hooks: " + Status);
    }

    private static bool Patch(MethodBase target, string prefix, string postfix)
    {
        if (target == null) return false;
        try
        {
            // prefix and postfix name methods of GameHooks; null means no patch of that kind.
            _harmony.Patch(target, prefix == null ? null : new HarmonyMethod(typeof(GameHooks), prefix), postfix == null ? null : new HarmonyMethod(typeof(GameHooks), postfix));
            Logger.LogInfo("Patched " + target.DeclaringType.Name + "." + target.Name);
            return true;
        }
        catch (Exception ex)
        {
            // Logged and reported as false, so Discover tries again.
            Logger.LogWarning("Patching " + target.Name + " failed: " + ex.Message);
            return false;
        }
    }

    /// <summary>A new local player is a new run; other players are counted in the current run.</summary>
    public static void ScanPlayers()
    {
        if (PendingPlayers.Count == 0) return;
        var found = PendingPlayers.ToList();
        PendingPlayers.Clear();
        // Local players are handled first because StartRun clears OtherPlayers, so other players
        // from the same batch are added afterwards and stay counted. A local player already held
        // is ignored.
        foreach (var player in found.Where(p => ReadMember(p, "IsLocalPlayer") is true && p != LocalPlayer))
            StartRun(player);
        // A player whose IsLocalPlayer is not true, including one with no such member, is counted
        // once.
        foreach (var player in found.Where(p => ReadMember(p, "IsLocalPlayer") is not true && !OtherPlayers.Contains(p)))
        {
            OtherPlayers.Add(player);
            Logger.LogInfo("Another player joined the run (" + OtherPlayers.Count + " others)");
        }
        // Forced, so the safety state reflects the new players at once instead of after the
        // one-second throttle.
        RefreshMultiplayerMode(Time.unscaledTime, true);
    }

    private static void StartRun(object player)
    {
        // Set before the bonuses are applied, because Apply writes to LocalPlayer's stats.
        LocalPlayer = player;
        OtherPlayers.Clear();
        bool keep = KeepBonuses.Value;
        foreach (var row in Rows)
        {
            // The new player's stats carry no bonus, so Applied is reset to 0 first. With
            // KeepBonuses, Apply then adds the whole old bonus, for example 3 - 0 = 3.
            float bonus = row.Applied;
            row.Applied = 0f;
            if (keep) Apply(row, bonus);
        }
        RestoreSpellBonuses(keep);
        Logger.LogInfo("New run: local player found; bonuses " + (keep ? "applied again" : "start at 0"));
    }

    public static void RefreshMultiplayerMode(float now, bool force)
    {
        if (!force && now < _nextModeCheck) return;
        _nextModeCheck = now + 1f;
        bool solo = LocalPlayer != null && OtherPlayers.Count == 0;
        // Logged only when the result changes.
        if (solo != _soloVerified) Logger.LogInfo("Run mode: " + (solo ? "verified solo" : "not a verified solo run"));
        _soloVerified = solo;
    }

    /// <summary>
    /// False before Load has bound the setting, or with safe mode off. Otherwise it blocks until a
    /// local player is present with no other players.
    /// </summary>
    public static bool SafetyBlocksChanges => MultiplayerSafeMode != null && MultiplayerSafeMode.Value && !(_soloVerified && LocalPlayer != null);

    public static string SafetyModeDescription =>
        !MultiplayerSafeMode.Value ? "safe mode OFF: multiplayer features are not guarded"
        : LocalPlayer == null ? "no run yet: waiting for the local player"
        : _soloVerified ? "verified solo run: changes allowed"
        : "multiplayer run with " + OtherPlayers.Count + " other player(s): changes blocked";

    public static void DumpDiagnostics()
    {
        Logger.LogInfo("=== STAT EDITOR DIAGNOSTICS v" + Version + " ===");
        Logger.LogInfo("Hooks: " + Status + "; pending players " + PendingPlayers.Count);
        Logger.LogInfo("Local player: " + (LocalPlayer?.GetType().FullName ?? "none") + "; other players " + OtherPlayers.Count);
        Logger.LogInfo("Safety: " + SafetyModeDescription + (SafetyBlocksChanges ? " (blocking)" : ""));
        foreach (var row in Rows)
            Logger.LogInfo("Stat " + row.Name + " = " + (TryReadDisplay(row, out var value) ? value : "--") + ", bonus +" + row.Applied.ToString("0.##"));
        RefreshSpellDisplays(true);
        foreach (var name in EquippedSpells.Select(SpellName))
            Logger.LogInfo("Spell " + name + ": " + string.Join(", ", SpellStatNames.Where(s => SpellStatAvailable(name, s))
                .Select(s => s + " " + SpellCurrent(name, s) + " (+" + SpellBonus(name, s).ToString("0.##") + ")")));
    }

    // A Type as target reads or writes its static member.
    private static MemberInfo FindMember(object target, string name)
    {
        // A Type target is searched as that type, any other object by its run-time type; null
        // finds nothing.
        var type = target as Type ?? target?.GetType();
        // A field is preferred over a property of the same name.
        return type == null ? null : (MemberInfo)AccessTools.Field(type, name) ?? AccessTools.Property(type, name);
    }

    private static object ReadMember(object target, string name)
    {
        // Static members are read with a null instance.
        var instance = target is Type ? null : target;
        return FindMember(target, name) switch
        {
            FieldInfo field => field.GetValue(instance),
            PropertyInfo property => property.GetValue(instance),
            _ => null
        };
    }

    private static void WriteMember(object target, string name, object value)
    {
        var member = FindMember(target, name);
        // Convert.ChangeType converts to the member's type: writing 3.5f to an int field stores 4
        // and 2.5f stores 2, since Convert rounds halves to even. A missing member throws
        // MissingMemberException.
        if (member is FieldInfo field) field.SetValue(target, Convert.ChangeType(value, field.FieldType));
        else if (member is PropertyInfo property) property.SetValue(target, Convert.ChangeType(value, property.PropertyType));
        else throw new MissingMemberException(target?.GetType().Name, name);
    }

    private static bool TryReadNumber(object target, string name, out float value)
    {
        value = 0f;
        // Any failure returns false with value 0, whether a missing member, a null value or a
        // value Convert.ToSingle can't take. A bool reads as 1 or 0.
        try
        {
            var raw = ReadMember(target, name);
            if (raw == null) return false;
            value = Convert.ToSingle(raw);
            return true;
        }
        catch (Exception) { return false; }
    }

    private static bool TryAddNumber(object target, string name, float delta)
    {
        // Reads, then writes back current + delta. A failed read returns false silently; a failed
        // write is logged.
        if (!TryReadNumber(target, name, out float current)) return false;
        try { WriteMember(target, name, current + delta); return true; }
        catch (Exception ex) { Logger.LogWarning("Writing " + name + " failed: " + ex.Message); return false; }
    }
}
