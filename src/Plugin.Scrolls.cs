/*
 * Drives the game's reward card screen through reflection. F10 opens or closes a reward screen
 * that the plug-in owns, and a screen the game opens itself can be filtered so only its scroll
 * cards stay visible. Every game object is reached by member name through ReadMember and
 * WriteMember, so a missing member reads as null and a closed screen yields no cards. The F10 path
 * keeps its screen in _f10Screen and its progress in three static flags. PollF10ShopOwnership,
 * RefreshScrollOnlyPicker and PollAutoNativeFilter are polled with the current time, so the filter
 * runs only after the cards have been ready for FilterDelay. The chest path times each screen
 * separately and filters it once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace SpellBrigadeStatEditorBepInEx;

// Scroll options: the game's native reward card screen, opened by F10 or by a real chest, and the
// filter that hides its non-scroll cards.
public sealed partial class Plugin
{
    private const string RewardScreenTypeName = "Game.RewardScreen", CatalogTypeName = "Game.ItemCatalog";

    /// <summary>
    /// ScrollOnlyRequested marks an F10 every-item screen waiting to be filtered, ScrollOnlyReady
    /// that its scroll cards have appeared, and NativeDebugFilterApplied that the filter already
    /// ran; all three drop to false when the F10 screen goes away.
    /// </summary>
    public static bool ScrollOnlyRequested, ScrollOnlyReady, NativeDebugFilterApplied;
    public static readonly List<string> ScrollOnlyTitles = new();
    public static string ScrollOnlyStatus = "No scroll-only request";
    public static readonly List<string> ScrollCatalogPreview = new();
    public static string ScrollCatalogStatus;

    private static Type _rewardScreenType;
    /// <summary>
    /// _f10Screen and the current screen are compared by reference; _chestScreen is the game-opened
    /// screen being timed, and _chestFiltered is the last one already filtered.
    /// </summary>
    private static object _f10Screen, _chestScreen, _chestFiltered;
    private static float _scrollReadySince, _chestSeenAt, _nextOwnershipPoll;

    /// <summary>
    /// Resolved once and cached; while TypeByName still returns null, the ??= looks it up again on
    /// each use.
    /// </summary>
    private static Type RewardScreenType => _rewardScreenType ??= AccessTools.TypeByName(RewardScreenTypeName);
    private static object OpenScreen() => ReadMember(RewardScreenType, "Current");
    /// <summary>
    /// A closed screen (null) or a Cards value that is not enumerable gives an empty sequence
    /// instead of null.
    /// </summary>
    private static IEnumerable<object> Cards(object screen) => (ReadMember(screen, "Cards") as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();
    /// <summary>
    /// Matching on true makes a missing member or a non-bool value count as not a scroll.
    /// </summary>
    private static bool IsScroll(object card) => ReadMember(card, "IsScroll") is true;
    private static string Title(object card) => ReadMember(card, "Title") as string;
    /// <summary>
    /// Holds the configured delay to 0.15..1.50 s; for example 2.0 becomes 1.50 and 0 becomes 0.15.
    /// </summary>
    private static float FilterDelay => Mathf.Clamp(TestAutoFilterSettleDelay.Value, 0.15f, 1.50f);

    public static string TryOpenConfiguredF10()
    {
        if (TestF10Enabled != null && !TestF10Enabled.Value) return "F10 shortcut disabled: enable it in Scroll Options first";
        if (TestChestOnlyMode.Value) return "Chest-only mode blocks extra F10 rewards; collect a real scroll chest";
        if (SafetyBlocksChanges) return "Multiplayer-safe mode blocks F10: " + SafetyModeDescription;
        if (LocalPlayer == null || !PlayerHookOk) return "Start a solo run before opening a scroll reward";
        // This forced poll runs first, so a screen the player already closed or picked from is
        // forgotten and F10 opens a new one instead of closing it.
        PollF10ShopOwnership(Time.unscaledTime, true);
        if (_f10Screen != null)
        {
            AccessTools.Method(RewardScreenType, "Close").Invoke(_f10Screen, null);
            // Checked again after Close, so the F10 state is cleared once Current no longer points
            // to that screen.
            PollF10ShopOwnership(Time.unscaledTime, true);
            return "F10 closed the scroll menu it opened";
        }
        bool all = TestF10AllDebugArtifacts.Value;
        var open = AccessTools.Method(RewardScreenType, all ? "OpenAllItems" : "OpenScrollReward");
        if (open == null) return "Reward screen not found; Shift+F10 writes what was found";
        open.Invoke(null, null);
        // Whatever Current holds right after opening becomes the screen F10 owns.
        _f10Screen = OpenScreen();
        // Only the every-item screen is queued for automatic filtering; the three-scroll reward is
        // left as the game shows it.
        ScrollOnlyRequested = all;
        ScrollOnlyReady = NativeDebugFilterApplied = false;
        Logger.LogInfo("F10 opened " + (all ? "the debug screen of every item" : "the game's 3-scroll reward"));
        return all ? "F10: every item opened; non-scroll cards hide after " + FilterDelay.ToString("0.00") + "s" : "F10: scroll reward opened (original 3)";
    }

    /// <summary>Notices that the screen F10 opened was closed or picked from, so F10 opens a new one.</summary>
    public static void PollF10ShopOwnership(float now, bool force)
    {
        // Runs at most every 0.2 s of unscaled time unless forced, and does nothing while F10 owns
        // no screen.
        if (_f10Screen == null || (!force && now < _nextOwnershipPoll)) return;
        _nextOwnershipPoll = now + 0.2f;
        if (OpenScreen() == _f10Screen) return;
        _f10Screen = null;
        ScrollOnlyRequested = ScrollOnlyReady = NativeDebugFilterApplied = false;
        Logger.LogInfo("The reward screen F10 opened is closed");
    }

    /// <summary>
    /// Rebuilds the scroll titles on every call. The ready time is stamped only when readiness
    /// changes from false to true, so the settle delay counts from when scrolls first appeared, not
    /// from the latest poll.
    /// </summary>
    public static void RefreshScrollOnlyPicker(float now)
    {
        var cards = Cards(OpenScreen()).ToList();
        ScrollOnlyTitles.Clear();
        ScrollOnlyTitles.AddRange(cards.Where(IsScroll).Select(Title));
        bool ready = ScrollOnlyTitles.Count > 0;
        if (ready && !ScrollOnlyReady) _scrollReadySince = now;
        ScrollOnlyReady = ready;
        ScrollOnlyStatus = ready ? ScrollOnlyTitles.Count + " scroll cards of " + cards.Count + " on the native screen" : "Waiting for the native reward cards";
    }

    /// <summary>Filters the F10 debug screen once its cards have been ready for the settle delay.</summary>
    public static string PollAutoNativeFilter(float now)
    {
        // Every condition must hold. With a delay of 0.45 s and readiness at 10.00, the first poll
        // at 10.45 or later filters the screen. Returns null when nothing was done.
        if (!ScrollOnlyRequested || !ScrollOnlyReady || NativeDebugFilterApplied || now - _scrollReadySince < FilterDelay) return null;
        return TryFilterNativeDebugCards();
    }

    public static string TryFilterNativeDebugCards()
    {
        var screen = OpenScreen();
        if (screen == null) return "No native reward screen is open";
        int hidden = HideNonScrollCards(screen);
        // Set even when no card was hidden, so the automatic filter does not run again on the same
        // screen.
        NativeDebugFilterApplied = true;
        return "Native cards filtered: " + hidden + " non-scroll cards hidden";
    }

    private static int HideNonScrollCards(object screen)
    {
        // The list is built before any write, so the count returned is exactly the cards hidden. A
        // card with no Hidden member makes WriteMember throw out of this method, and the cards
        // before it stay hidden.
        var others = Cards(screen).Where(card => !IsScroll(card)).ToList();
        foreach (var card in others) WriteMember(card, "Hidden", true);
        Logger.LogInfo("Reward screen filtered to scrolls: " + others.Count + " cards hidden");
        return others.Count;
    }

    public static void CancelScrollOnlyPicker()
    {
        // _f10Screen is kept, so F10 still owns the screen and can close it; only the pending
        // automatic filter stops.
        ScrollOnlyRequested = ScrollOnlyReady = false;
        ScrollOnlyTitles.Clear();
        ScrollOnlyStatus = "Scroll-only request cancelled; the reward screen stays open";
    }

    /// <summary>Chest-only mode: a reward screen the game opened itself is filtered to scrolls, once, after the delay.</summary>
    public static void PollChestOnlyArtifactShop(float now)
    {
        // With chest-only mode off, the screen is treated as null and nothing happens.
        var screen = TestChestOnlyMode.Value ? OpenScreen() : null;
        if (screen == null || screen == _f10Screen || screen == _chestFiltered) return;
        // Runs only while safe mode does not block changes, and only in a verified solo run unless
        // chest multiplayer is allowed.
        if (SafetyBlocksChanges || (!_soloVerified && !TestChestMultiplayer.Value)) return;
        // A newly seen screen only starts the clock; it is filtered on a later poll at least
        // FilterDelay after that.
        if (screen != _chestScreen) { _chestScreen = screen; _chestSeenAt = now; return; }
        if (now - _chestSeenAt < FilterDelay) return;
        HideNonScrollCards(screen);
        _chestFiltered = screen;
    }

    public static void DumpScrollApiDiagnostics()
    {
        var type = RewardScreenType;
        Logger.LogInfo("=== SCROLL API DIAGNOSTICS === reward screen type: " + (type?.FullName ?? "not found"));
        // DeclaredOnly lists only the members the reward screen type itself declares, static or
        // instance, public or not; if the type is not found, nothing is listed.
        foreach (var member in type?.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly) ?? Array.Empty<MemberInfo>())
            Logger.LogInfo("  member " + member.MemberType + " " + member);
        var screen = OpenScreen();
        Logger.LogInfo("Screen " + (screen == null ? "closed" : "open") + "; opened by F10 " + (screen != null && screen == _f10Screen) +
            "; scroll-only " + ScrollOnlyRequested + "; filter applied " + NativeDebugFilterApplied);
        foreach (var card in Cards(screen))
            Logger.LogInfo("  card " + Title(card) + " scroll=" + IsScroll(card) + " hidden=" + ReadMember(card, "Hidden"));
        // Items is read as a static member because the target is a Type; an unknown catalog type
        // or a value that is not enumerable gives an empty list.
        var items = (ReadMember(AccessTools.TypeByName(CatalogTypeName), "Items") as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
        ScrollCatalogPreview.Clear();
        ScrollCatalogPreview.AddRange(items.Where(IsScroll).Select(Title));
        ScrollCatalogStatus = items.Count + " catalog items, " + ScrollCatalogPreview.Count + " scrolls";
        Logger.LogInfo("Item catalog: " + ScrollCatalogStatus + ": " + string.Join(", ", ScrollCatalogPreview));
    }
}
