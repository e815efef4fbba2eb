/*
 * Draws an in-game IMGUI dashboard for editing character and per-spell stat bonuses, game
 * multipliers and scroll-reward test settings, and routes its keyboard and mouse input. Update
 * polls the Input System for the F8–F12 hotkeys, pointer, drag, resize and throttled stat reads,
 * and drives Plugin's per-frame polling. OnGUI repeats the hotkey and mouse handling through IMGUI
 * events and then calls Draw. Everything is laid out in logical pixels of size _panelW × _panelH
 * and mapped to the screen by a GUI.matrix that translates to (_windowX, _windowY) and scales by
 * _scale, so every hit test first converts the pointer with UpdateHover. Click handlers and Draw*
 * methods repeat the same hard-coded rectangles, so a coordinate changed on one side must change
 * on the other. The _labTab and _spellTab flags choose which scroll offset, MaxScroll branch,
 * click handler and view is active.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SpellBrigadeStatEditorBepInEx;

/// <summary>
/// One component instance owns all overlay state; nothing here is shared between instances except
/// the static fill-style cache further down.
/// </summary>
public sealed class StatEditorOverlay : MonoBehaviour
{
    /// <summary>
    /// Logical design size: EnsureLayout derives _scale so that this size fits the screen with a 10
    /// px margin on each side, and panel sizes are stored in these logical units, not screen
    /// pixels.
    /// </summary>
    private const float DefaultW = 1840f;
    private const float DefaultH = 1020f;
    /// <summary>
    /// Resize and config values are never allowed below this minimum logical panel size, even on
    /// screens too small to show it whole.
    /// </summary>
    private const float MinW = 740f, MinH = 590f;
    private const float Side = 26f, Gap = 18f, RowH = 44f, CardHeaderH = 48f, ColumnHeaderH = 38f;
    /// <summary>
    /// _positionInitialized makes the first EnsureLayout read size and position from config; the
    /// two _reported flags make the one-time "running" log lines fire only once.
    /// </summary>
    private bool _open, _dragging, _resizing, _positionInitialized, _reportedUpdate, _reportedGui;
    private bool _spellTab, _labTab, _catalogView, _scrollPickerView;
    /// <summary>
    /// _exactInputReplaceOnNextDigit makes the first typed digit clear the prefilled value instead
    /// of appending to it, like a selected text field.
    /// </summary>
    private bool _exactInputOpen, _exactInputSpell, _exactInputReplaceOnNextDigit;
    /// <summary>
    /// The stat is remembered by name, not by row reference, so CommitExactInput looks the row up
    /// again and can report when it has gone.
    /// </summary>
    private string _exactInputStat;
    private string _exactInputSpellName;
    private string _exactInputText = "0";
    private float _windowX, _windowY, _panelW = DefaultW, _panelH = DefaultH, _scale = 1f;
    private float _dragX, _dragY, _resizeStartPx, _resizeStartPy, _resizeStartW, _resizeStartH;
    /// <summary>
    /// Timestamps start at -5 so the 0.25 s and 0.12 s debounce checks never block the first key
    /// press or click after startup.
    /// </summary>
    private float _lastToggle = -5f, _lastClick = -5f, _lastF10Key = -5f, _lastF11Key = -5f;
    /// <summary>
    /// One scroll offset per tab, in logical pixels and kept within 0..MaxScroll(), so switching
    /// tabs restores each list's own position.
    /// </summary>
    private float _characterScroll, _spellScroll, _labScroll;
    /// <summary>
    /// Last screen size seen by EnsureLayout; a mismatch is what triggers a rescale and re-clamp.
    /// </summary>
    private int _screenW, _screenH;
    /// <summary>
    /// _nextWarning limits exception logging to one warning per 10 s; _nextStatRefresh throttles
    /// stat reads, and setting it to 0 forces a read on the next Update.
    /// </summary>
    private float _nextWarning, _nextStatRefresh;
    private string _feedback = "Ready. Drag the title bar to move; drag the corner to resize.";
    /// <summary>
    /// Maps a stat row name to its last display string, with "--" for rows that could not be read;
    /// it is emptied whenever there is no local player.
    /// </summary>
    private readonly Dictionary<string, string> _readCache = new();
    private bool _wasVisible;
    /// <summary>
    /// Cursor visibility and lock state captured when the overlay opens and put back when it
    /// closes.
    /// </summary>
    private CursorLockMode _wasLocked;
    /// <summary>
    /// Logical pointer position; the -100 start lies outside the panel, so nothing shows hover
    /// before the first UpdateHover.
    /// </summary>
    private float _mouseLX = -100f, _mouseLY = -100f;
    private GUIStyle _title, _subtitle, _heading, _label, _value, _muted, _button, _bonus,
        _hint, _activeTabText, _smallHeading, _smallHint;
    /// <summary>
    /// Styles are built once on the first Draw; if building them throws, _plainTextMode stays on
    /// and Text uses unstyled labels from then on.
    /// </summary>
    private bool _stylesReady;
    private bool _plainTextMode;

    /// <summary>
    /// Constructor taking a native object pointer and passing it to the base class, which lets the
    /// interop layer create a managed wrapper for an existing native component.
    /// </summary>
    public StatEditorOverlay(IntPtr pointer) : base(pointer) { }

    // Layout follows the current size. Each tab keeps its own scroll offset so one
    // tall panel cannot hide other sections or make one slider move a different list.
    private float BodyTop => !_labTab && _panelW >= 1370f ? 242f : (_labTab ? 132f : 288f);
    /// <summary>
    /// Tab widths shrink below a 1050 px panel so the three tabs still fit beside each other.
    /// </summary>
    private float TabOneWidth => _panelW >= 1050f ? 270f : 200f;
    private float TabTwoWidth => _panelW >= 1050f ? 242f : 190f;
    private float TabThreeWidth => _panelW >= 1050f ? 220f : 188f;
    /// <summary>
    /// Tabs are laid out left to right with 12 px gaps; at full width TabTwoX is 26 + 270 + 12 =
    /// 308 and TabThreeX is 308 + 242 + 12 = 562.
    /// </summary>
    private float TabTwoX => Side + TabOneWidth + 12f;
    private float TabThreeX => TabTwoX + TabTwoWidth + 12f;
    /// <summary>
    /// Shared palette: Header, Nav, Card and CardAlt fill bands and rows, Accent and Purple mark
    /// selection and hover, and Border draws outlines and separators.
    /// </summary>
    private static readonly Color Background = new(0.085f, 0.143f, 0.215f, 0.99f);
    private static readonly Color Header = new(0.178f, 0.280f, 0.385f, 1f);
    private static readonly Color Nav = new(0.120f, 0.204f, 0.295f, 1f);
    private static readonly Color Card = new(0.140f, 0.232f, 0.327f, 1f);
    private static readonly Color CardAlt = new(0.172f, 0.277f, 0.388f, 1f);
    private static readonly Color Accent = new(0.345f, 0.940f, 0.865f, 1f);
    private static readonly Color Purple = new(0.750f, 0.655f, 1.000f, 1f);
    private static readonly Color TextMain = new(0.985f, 0.995f, 1.000f, 1f);
    private static readonly Color TextMute = new(0.745f, 0.835f, 0.915f, 1f);
    private static readonly Color Border = new(0.390f, 0.550f, 0.660f, 1f);
    /// <summary>
    /// The footer occupies the last 70 logical px and the scrollable body ends 11 px above it; at
    /// the default height of 1020, FooterTop is 950 and BodyBottom is 939.
    /// </summary>
    private float FooterTop => _panelH - 70f;
    private float BodyBottom => FooterTop - 11f;
    /// <summary>
    /// The number of stat card columns follows panel width; at 1840, three columns each get (1840 −
    /// 52 − 36) / 3 = 584 px.
    /// </summary>
    private int Columns => _panelW >= 1520f ? 3 : (_panelW >= 1180f ? 2 : 1);
    private float ColumnWidth => (_panelW - (Side * 2f) - Gap * (Columns - 1)) / Columns;
    /// <summary>
    /// The spell view shows its quick-guide column only at this width; SpellTableWidth and
    /// DrawSpellView both read this flag, so the table and guide agree.
    /// </summary>
    private bool HasGuide => _panelW >= 1180f;

    /// <summary>
    /// Runs once when the component wakes and only logs, leaving layout to be computed lazily by
    /// EnsureLayout.
    /// </summary>
    private void Awake() => Plugin.Logger.LogInfo("Overlay Awake: resizable, tab-highlighted dashboard ready");

    /// <summary>
    /// Recomputes scale and clamps size and position only when the screen size changes or on the
    /// first call, so calling it every frame costs little.
    /// </summary>
    private void EnsureLayout()
    {
        // Screen sizes are floored at 1 so the scale division below never sees zero.
        int screenWidth = Math.Max(Screen.width, 1);
        int screenHeight = Math.Max(Screen.height, 1);
        if (_screenW == screenWidth && _screenH == screenHeight && _positionInitialized) return;

        _screenW = screenWidth;
        _screenH = screenHeight;
        // Scale fits the design size into the screen minus 20 px and never exceeds 1; for 1280×720
        // it is min(1260/1840, 700/1020) ≈ 0.685, and it is then floored at 0.2.
        _scale = Math.Min(1f, Math.Min((screenWidth - 20f) / DefaultW, (screenHeight - 20f) / DefaultH));
        _scale = Math.Max(0.2f, _scale);
        // Config values are read only once; later screen changes keep the user's current size and
        // position and just re-clamp them.
        if (!_positionInitialized)
        {
            // Saved sizes are clamped between the minimum and 1.8 times the design size, then
            // limited to what fits the screen at the current scale.
            _panelW = Mathf.Clamp(Plugin.WindowWidth.Value, MinW, DefaultW * 1.8f);
            _panelH = Mathf.Clamp(Plugin.WindowHeight.Value, MinH, DefaultH * 1.8f);
            _panelW = Math.Min(_panelW, (screenWidth - 14f) / _scale);
            _panelH = Math.Min(_panelH, (screenHeight - 14f) / _scale);
            // A negative saved coordinate means "not set", and the window is then centred on that
            // axis.
            _windowX = Plugin.WindowX.Value < 0f ? (screenWidth - _panelW * _scale) * 0.5f : Plugin.WindowX.Value;
            _windowY = Plugin.WindowY.Value < 0f ? (screenHeight - _panelH * _scale) * 0.5f : Plugin.WindowY.Value;
            _positionInitialized = true;
        }

        // Re-clamped after every screen change; the Math.Max keeps the minimum size winning on
        // tiny screens, where the panel may then be larger than the screen.
        _panelW = Mathf.Clamp(_panelW, MinW, Math.Max(MinW, (screenWidth - 14f) / _scale));
        _panelH = Mathf.Clamp(_panelH, MinH, Math.Max(MinH, (screenHeight - 14f) / _scale));
        ClampWindow();
    }

    /// <summary>
    /// Keeps the scaled panel's top-left corner such that the whole panel stays on screen; when the
    /// panel is larger than the screen it is pinned at 0.
    /// </summary>
    private void ClampWindow()
    {
        _windowX = Mathf.Clamp(_windowX, 0f, Math.Max(0f, _screenW - _panelW * _scale));
        _windowY = Mathf.Clamp(_windowY, 0f, Math.Max(0f, _screenH - _panelH * _scale));
    }

    /// <summary>
    /// Per-frame input and polling path; any exception is caught and logged at most every 10 s, so
    /// one bad frame cannot stop later frames.
    /// </summary>
    private void Update()
    {
        try
        {
            if (!_reportedUpdate)
            { _reportedUpdate = true; Plugin.Logger.LogInfo("Overlay Update running"); }

            // F8 is also handled in OnGUI through IMGUI events; Toggle's 0.25 s debounce keeps one
            // key press seen by both paths from toggling twice.
            if (Keyboard.current != null && Keyboard.current.f8Key.wasPressedThisFrame)
                Toggle("InputSystem");

            // Diagnostics hotkey works only while the overlay is open, on both input paths.
            if (_open && Keyboard.current != null && Keyboard.current.f9Key.wasPressedThisFrame)
            { Plugin.DumpDiagnostics(); _feedback = "Diagnostic log written to BepInEx/LogOutput.log"; }

            // Shift held with F10 switches the hotkey from opening a scroll menu to writing API
            // diagnostics.
            if (Keyboard.current != null && Keyboard.current.f10Key.wasPressedThisFrame)
                HandleF10Hotkey((Keyboard.current.leftShiftKey.isPressed || Keyboard.current.rightShiftKey.isPressed), "InputSystem");

            if (Keyboard.current != null && Keyboard.current.f11Key.wasPressedThisFrame)
                HandleF11Hotkey("InputSystem");

            if (Keyboard.current != null && Keyboard.current.f12Key.wasPressedThisFrame)
                _feedback = Plugin.ReloadTestSettings();
            // These polls run every frame whether or not the overlay is open and use unscaledTime,
            // so they keep advancing while the game's time scale is 0.
            if (Plugin.PollLiveSettings(Time.unscaledTime)) _feedback = Plugin.TestLastEvent;
            Plugin.PollF10ShopOwnership(Time.unscaledTime, false);
            if (Plugin.ScrollOnlyRequested) Plugin.RefreshScrollOnlyPicker(Time.unscaledTime);
            var autoFilter = Plugin.PollAutoNativeFilter(Time.unscaledTime);
            Plugin.PollChestOnlyArtifactShop(Time.unscaledTime);
            // A non-null result from the auto filter poll is a status message to show as feedback.
            if (autoFilter != null)
            {
                _feedback = autoFilter;
                // If the native F10 card screen selects while this full editor is open, close the editor so
                // the already-open shop behind it is visible and receives input.
                if (Plugin.NativeDebugFilterApplied && _open) Toggle("F10 all-scroll native card filter applied");
            }

            // Called every frame so a resolution change is picked up even while the overlay is
            // closed.
            EnsureLayout();
            // Modal keyboard entry is handled before mouse input so Enter or Escape pressed this
            // frame resolves the modal before any click is tested.
            if (_open && _exactInputOpen) HandleExactInputKeyboard();
            if (_open)
            {
                // Cursor state is reasserted every frame while open, overriding any other change
                // made to it during the frame.
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                if (Mouse.current != null)
                {
                    var mouse = Mouse.current.position.ReadValue();
                    float x = mouse.x;
                    // Input System screen coordinates start at the bottom-left while IMGUI starts
                    // at the top-left, so y is flipped to match the GUI matrix space.
                    float y = Screen.height - mouse.y;
                    UpdateHover(x, y);
                    if (Mouse.current.leftButton.wasPressedThisFrame)
                        HandlePointerDown(x, y, "InputSystem");
                    // Only one of _resizing and _dragging is set by HandlePointerDown, and resize
                    // is checked first; each updates only while the left button stays held.
                    if (_resizing && Mouse.current.leftButton.isPressed)
                        ResizeWindow(x, y);
                    else if (_dragging && Mouse.current.leftButton.isPressed)
                        MoveWindow(x, y);
                    // Release ends the gesture and saves the new size or position to config.
                    if (Mouse.current.leftButton.wasReleasedThisFrame && _resizing) EndResize();
                    if (Mouse.current.leftButton.wasReleasedThisFrame && _dragging) EndDrag();
                }
                RefreshStatValues();
            }

            // Discovery, player scanning and multiplayer mode refresh also run while the overlay
            // is closed.
            Plugin.Discover(Time.unscaledTime);

            if (Plugin.PlayerHookOk)
                Plugin.ScanPlayers();
            Plugin.RefreshMultiplayerMode(Time.unscaledTime, false);
        }
        catch (Exception ex)
        {
            // Exceptions are swallowed so the component keeps running; the log is limited to one
            // warning every 10 s.
            if (Time.unscaledTime > _nextWarning)
            { _nextWarning = Time.unscaledTime + 10f; Plugin.Logger.LogWarning("Overlay Update exception: " + ex); }
        }
    }

    /// <summary>
    /// Reads display values for every row at most every 0.3 s of unscaled time; callers set
    /// _nextStatRefresh to 0 after an edit to get an immediate read.
    /// </summary>
    private void RefreshStatValues()
    {
        if (Time.unscaledTime < _nextStatRefresh) return;
        _nextStatRefresh = Time.unscaledTime + 0.30f;
        // Without a local player the cache is emptied, so stat cards show "--" rather than stale
        // values from an earlier run.
        if (Plugin.LocalPlayer == null)
        {
            _readCache.Clear();
            return;
        }
        if (_spellTab) Plugin.RefreshSpellDisplays(false);
        // Every row gets an entry on each refresh, so a row that stops being readable shows "--"
        // instead of its last value.
        foreach (var row in Plugin.Rows)
        {
            if (Plugin.TryReadDisplay(row, out var value)) _readCache[row.Name] = value;
            else _readCache[row.Name] = "--";
        }
    }

    /// <summary>
    /// Opens or closes the overlay; the 0.25 s debounce is shared by the F8 paths, the close button
    /// and automatic closes, so a second call within that window is ignored.
    /// </summary>
    private void Toggle(string source)
    {
        // This debounce also applies to internal closes: a close requested within 0.25 s of an
        // open does nothing.
        if (Time.unscaledTime - _lastToggle < 0.25f) return;
        _lastToggle = Time.unscaledTime;
        _open = !_open;
        if (_open)
        {
            // Cursor state is captured before Update starts forcing it visible and unlocked, so
            // closing can put it back.
            _wasVisible = Cursor.visible;
            _wasLocked = Cursor.lockState;
            EnsureLayout();
            _nextStatRefresh = 0f;
        }
        else
        {
            // Closing cancels any modal entry and finishes an active drag or resize so its
            // position and size are still saved.
            _exactInputOpen = false;
            if (_dragging) EndDrag();
            if (_resizing) EndResize();
            Cursor.visible = _wasVisible;
            Cursor.lockState = _wasLocked;
        }
        Plugin.Logger.LogInfo("F8 input from " + source + ": " + (_open ? "OPEN" : "CLOSED"));
    }

    /// <summary>
    /// Debounced separately from F8 at 0.25 s, because both the Input System and IMGUI paths call
    /// this on the same press.
    /// </summary>
    private void HandleF10Hotkey(bool inspect, string source)
    {
        // The timestamp is taken before the inspect check, so Shift+F10 also consumes the debounce
        // window.
        if (Time.unscaledTime - _lastF10Key < 0.25f) return;
        _lastF10Key = Time.unscaledTime;

        // Diagnostics are allowed even while the exact-entry modal is open; only the menu-opening
        // branch is blocked by it.
        if (inspect)
        {
            Plugin.DumpScrollApiDiagnostics();
            _feedback = "Shift+F10: API diagnostics saved";
            return;
        }

        if (_exactInputOpen) { _feedback = "Finish or cancel exact stat entry first"; return; }

        _feedback = Plugin.TryOpenConfiguredF10();
        // When the all-debug scroll picker was requested, the overlay closes so it doesn't cover
        // the native card menu.
        if (Plugin.ScrollOnlyRequested && Plugin.TestF10AllDebugArtifacts.Value && _open)
        {
            // Closing keeps the overlay from covering the native card menu.
            Toggle("F10 all-scroll debug picker opened (" + source + ")");
        }
    }

    // F11 toggles the Scroll Options tab; it is polled through both the Input System and IMGUI key events.
    private void HandleF11Hotkey(string source)
    {
        // The modal check comes before the debounce, so a blocked press doesn't use up the 0.25 s
        // window.
        if (_exactInputOpen) { _feedback = "Finish or cancel exact stat entry first"; return; }
        if (Time.unscaledTime - _lastF11Key < 0.25f) return;
        _lastF11Key = Time.unscaledTime;
        // F11 closes only when the overlay is open on the options tab; from any other tab, or
        // while closed, it opens the options tab.
        if (_open && _labTab) { Toggle("F11 " + source + " Test Lab CLOSE"); return; }
        OpenTestLab("F11 " + source);
    }

    /// <summary>
    /// Opens the overlay if needed and forces the options tab with both sub-views off; ClampScroll
    /// runs after _labTab is set, so it clamps _labScroll.
    /// </summary>
    private void OpenTestLab(string source)
    {
        if (!_open) Toggle(source);
        // Clearing the sub-view flags means F11 always lands on the six-row controls list, never
        // on the picker or catalog.
        _labTab = true; _spellTab = false; _catalogView = false; _scrollPickerView = false; ClampScroll();
        _feedback = "SCROLL OPTIONS ready. F11 closes this menu; F8 toggles the editor.";
    }

    // Opens a scroll reward from the Scroll Options footer, closing the overlay first; returns the status text.
    private string OpenScrollFromLab()
    {
        // A missing config entry counts as enabled here; only an entry explicitly set to false
        // stops the shortcut.
        if (Plugin.TestF10Enabled != null && !Plugin.TestF10Enabled.Value)
            return "F10 shortcut disabled: enable it in Scroll Options first";
        if (Plugin.LocalPlayer == null || !Plugin.PlayerHookOk)
            return "Start a solo run before opening a scroll reward";
        // The overlay closes before the menu opens; the returned status becomes the click's
        // feedback text.
        if (_open) Toggle("Test Lab open-scroll button");
        return Plugin.TryOpenConfiguredF10();
    }

    /// <summary>
    /// IMGUI path; it can run several times per frame, once per event, and each handled event is
    /// marked used so other OnGUI code does not act on it again.
    /// </summary>
    private void OnGUI()
    {
        if (!_reportedGui)
        { _reportedGui = true; Plugin.Logger.LogInfo("Overlay OnGUI running"); }

        try
        {
            var e = Event.current;
            // Hotkeys are checked before the _open test so they work while the overlay is closed;
            // debouncing in Toggle and the hotkey handlers absorbs the duplicate Input System
            // detection.
            if (e != null && e.type == EventType.KeyDown && e.keyCode == KeyCode.F8)
            { Toggle("IMGUI"); e.Use(); }

            if (_open && e != null && e.type == EventType.KeyDown && e.keyCode == KeyCode.F9)
            { Plugin.DumpDiagnostics(); _feedback = "Diagnostic log written to BepInEx/LogOutput.log"; e.Use(); }

            if (e != null && e.type == EventType.KeyDown && e.keyCode == KeyCode.F10)
            { HandleF10Hotkey(e.shift, "IMGUI"); e.Use(); }

            if (e != null && e.type == EventType.KeyDown && e.keyCode == KeyCode.F11)
            { HandleF11Hotkey("IMGUI"); e.Use(); }

            if (e != null && e.type == EventType.KeyDown && e.keyCode == KeyCode.F12)
            { _feedback = Plugin.ReloadTestSettings(); e.Use(); }

            // Everything past here, including drawing, happens only while open.
            if (!_open) return;

            EnsureLayout();
            // Enter and Escape for the modal are also handled in HandleExactInputKeyboard, so
            // either input path can apply or cancel.
            if (_exactInputOpen && e != null && e.type == EventType.KeyDown)
            {
                if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter)
                { _feedback = CommitExactInput(); e.Use(); }
                else if (e.keyCode == KeyCode.Escape)
                { _exactInputOpen = false; _feedback = "Exact stat entry cancelled"; e.Use(); }
            }
            // Wheel scrolling is ignored while the modal is open and applies only when the pointer
            // is over the scrollable body.
            if (e != null && e.type == EventType.ScrollWheel && !_exactInputOpen)
            {
                UpdateHover(e.mousePosition.x, e.mousePosition.y);
                // Each wheel unit scrolls 40 logical px; a delta.y of 3 moves the active list by
                // 120.
                float delta = e.delta.y * 40f;
                bool mouseInBody = Hit(_mouseLX, _mouseLY, Side, BodyTop, _panelW - 52f, BodyBottom - BodyTop);
                if (mouseInBody) { ScrollActive(delta); e.Use(); }
            }
            // Update usually handles the same click first through the Input System; the 0.12 s
            // click debounce then makes this call return true without acting, and the event is
            // still consumed.
            if (e != null && e.type == EventType.MouseDown && e.button == 0 && HandlePointerDown(e.mousePosition.x, e.mousePosition.y, "IMGUI"))
                e.Use();
            // IMGUI drag events move or resize as well, so the gesture still works when the Input
            // System mouse is unavailable.
            if (e != null && e.type == EventType.MouseDrag && e.button == 0)
            {
                if (_resizing) { ResizeWindow(e.mousePosition.x, e.mousePosition.y); e.Use(); }
                else if (_dragging) { MoveWindow(e.mousePosition.x, e.mousePosition.y); e.Use(); }
            }
            if (e != null && e.type == EventType.MouseUp && e.button == 0)
            {
                if (_resizing) { EndResize(); e.Use(); }
                if (_dragging) { EndDrag(); e.Use(); }
            }
            // Drawing comes after input handling so the frame shows state already updated by this
            // event.
            Draw();
        }
        catch (Exception ex)
        {
            if (Time.unscaledTime > _nextWarning)
            { _nextWarning = Time.unscaledTime + 10f; Plugin.Logger.LogWarning("Overlay OnGUI exception: " + ex); }
        }
    }

    /// <summary>
    /// Inverts the GUI matrix: with the window at (100, 50) and scale 0.5, screen point (300, 250)
    /// becomes logical (400, 400).
    /// </summary>
    private void UpdateHover(float px, float py)
    {
        _mouseLX = (px - _windowX) / _scale;
        _mouseLY = (py - _windowY) / _scale;
    }

    /// <summary>
    /// The grab offset recorded on pointer down is kept constant, so the title bar stays under the
    /// same point of the cursor while dragging.
    /// </summary>
    private void MoveWindow(float px, float py)
    {
        _windowX = px - _dragX;
        _windowY = py - _dragY;
        ClampWindow();
    }

    /// <summary>
    /// Position is written to config only when the drag ends, not on every move.
    /// </summary>
    private void EndDrag()
    {
        _dragging = false;
        Plugin.WindowX.Value = _windowX;
        Plugin.WindowY.Value = _windowY;
        _feedback = "Window position saved";
    }

    /// <summary>
    /// Resize works from the start size plus pointer travel in logical units: starting at 1000 wide
    /// with scale 0.5, moving 100 screen px right gives 1200.
    /// </summary>
    private void ResizeWindow(float px, float py)
    {
        // The maximum keeps the right and bottom edges 8 px inside the screen, but never goes
        // below the minimum size.
        float maxLogicalW = Math.Max(MinW, (_screenW - _windowX - 8f) / _scale);
        float maxLogicalH = Math.Max(MinH, (_screenH - _windowY - 8f) / _scale);
        _panelW = Mathf.Clamp(_resizeStartW + ((px - _resizeStartPx) / _scale), MinW, maxLogicalW);
        _panelH = Mathf.Clamp(_resizeStartH + ((py - _resizeStartPy) / _scale), MinH, maxLogicalH);
        // Panel size changes the visible body height, so the active tab's scroll offset is
        // re-clamped.
        ClampScroll();
    }

    private void EndResize()
    {
        _resizing = false;
        Plugin.WindowWidth.Value = _panelW;
        Plugin.WindowHeight.Value = _panelH;
        Plugin.WindowX.Value = _windowX;
        Plugin.WindowY.Value = _windowY;
        _feedback = "Window size saved: " + _panelW.ToString("0") + " x " + _panelH.ToString("0");
        Plugin.Logger.LogInfo("Stat Editor resized to " + _panelW.ToString("0") + " x " + _panelH.ToString("0") + " (virtual pixels)");
    }

    /// <summary>
    /// Edges are inclusive on all four sides, so a point exactly on a shared border hits both
    /// rectangles and the first check in call order wins.
    /// </summary>
    private static bool Hit(float px, float py, float bx, float by, float bw, float bh)
        => px >= bx && px <= bx + bw && py >= by && py <= by + bh;

    /// <summary>
    /// Total height of the stacked character cards for the current column count, which MaxScroll
    /// compares with the visible body.
    /// </summary>
    private float CharacterContentHeight()
    {
        // A card is its header, column strip and rows: 13 rows give 48 + 38 + 572 = 658 and 10
        // rows give 526.
        float cardHeight(int count) => CardHeaderH + ColumnHeaderH + count * RowH;
        if (Columns == 3) return cardHeight(13) + 9f;
        if (Columns == 2) return cardHeight(13) + 22f + cardHeight(10) + 9f;
        return cardHeight(13) + 22f + cardHeight(10) + 22f + cardHeight(10) + 9f;
    }

    /// <summary>
    /// Each branch computes content height minus visible height, floored at 0; the visible region
    /// starts where that view's rows begin.
    /// </summary>
    private float MaxScroll()
    {
        if (_labTab)
        {
            // Picker rows are 49 px apart starting BodyTop + 124, with 12 px of bottom padding.
            if (_scrollPickerView)
                return Math.Max(0f, (Plugin.ScrollOnlyTitles.Count * 49f) - ((BodyBottom - (BodyTop + 124f))) + 12f);
            // The six rows (324) and the info block below them (14 + 112) must all scroll into view,
            // plus 1 px because DrawLab shows the block only when it ends strictly above BodyBottom.
            if (!_catalogView)
                return Math.Max(0f, 324f - (BodyBottom - (BodyTop + 109f)) + 127f);
            return Math.Max(0f, (Plugin.ScrollCatalogPreview.Count * 39f) - (BodyBottom - (BodyTop + 124f)) + 12f);
        }
        // The spell table scrolls over a fixed 528 px of content measured from SpellRowsTop.
        if (_spellTab) return Math.Max(0f, 528f - (BodyBottom - SpellRowsTop()) + 8f);
        // With one column the content is 658 + 22 + 526 + 22 + 526 + 9 = 1763 px, so on a body 600
        // px tall the maximum scroll is 1163.
        return Math.Max(0f, CharacterContentHeight() - (BodyBottom - BodyTop));
    }

    /// <summary>
    /// Only the active tab's offset is clamped; the others keep their values until their tab is
    /// active again.
    /// </summary>
    private void ClampScroll()
    {
        if (_labTab) _labScroll = Mathf.Clamp(_labScroll, 0f, MaxScroll());
        else if (_spellTab) _spellScroll = Mathf.Clamp(_spellScroll, 0f, MaxScroll());
        else _characterScroll = Mathf.Clamp(_characterScroll, 0f, MaxScroll());
    }

    /// <summary>
    /// Adds delta to the active tab's offset and clamps it, so positive values scroll down and
    /// negative ones up.
    /// </summary>
    private void ScrollActive(float delta)
    {
        if (_labTab) _labScroll = Mathf.Clamp(_labScroll + delta, 0f, MaxScroll());
        else if (_spellTab) _spellScroll = Mathf.Clamp(_spellScroll + delta, 0f, MaxScroll());
        else _characterScroll = Mathf.Clamp(_characterScroll + delta, 0f, MaxScroll());
    }

    /// <summary>
    /// Hit-tests the control band drawn by DrawSettings, using the same rectangles; the first hit
    /// sets the action text and returns.
    /// </summary>
    private void ControlSettingsClick(float x, float y, ref string action)
    {
        if (Hit(x, y, Side, 136f, 181f, 38f)) { Plugin.Enabled.Value = !Plugin.Enabled.Value; action = "MOD " + (Plugin.Enabled.Value ? "ENABLED" : "DISABLED"); return; }
        // XP and gold buttons work only when their hook is ready and multiplayer safety isn't
        // blocking, matching their disabled drawing; steps are 0.5 within 1..10, so "-" at 1.0
        // stays at 1.0.
        if (Plugin.XpHookOk && !Plugin.SafetyBlocksChanges && Hit(x, y, 382f, 138f, 36f, 34f)) { Plugin.XpMultiplier.Value = Math.Max(1f, Plugin.XpMultiplier.Value - 0.5f); action = "XP -"; return; }
        if (Plugin.XpHookOk && !Plugin.SafetyBlocksChanges && Hit(x, y, 502f, 138f, 36f, 34f)) { Plugin.XpMultiplier.Value = Math.Min(10f, Plugin.XpMultiplier.Value + 0.5f); action = "XP +"; return; }
        // The gold row shares the first band at panel widths of 1040 and more, and moves to the
        // second band below that.
        float goldButtonX = _panelW >= 1040f ? Side + 622f : Side, goldButtonY = _panelW >= 1040f ? 138f : 186f;
        if (Plugin.GoldHookOk && !Plugin.SafetyBlocksChanges && Hit(x, y, goldButtonX + 148f, goldButtonY, 36f, 34f)) { Plugin.GoldMultiplier.Value = Math.Max(1f, Plugin.GoldMultiplier.Value - 0.5f); action = "Gold -"; return; }
        if (Plugin.GoldHookOk && !Plugin.SafetyBlocksChanges && Hit(x, y, goldButtonX + 268f, goldButtonY, 36f, 34f)) { Plugin.GoldMultiplier.Value = Math.Min(10f, Plugin.GoldMultiplier.Value + 0.5f); action = "Gold +"; return; }
        // The keep-bonuses button has three positions: right of the first band at 1370 and wider,
        // left of the second band from 1040, and right of the second band below 1040.
        float keepX = _panelW >= 1370f ? _panelW - 307f : (_panelW >= 1040f ? Side : _panelW - 304f);
        float keepY = _panelW >= 1370f ? 136f : 185f;
        if (Hit(x, y, keepX, keepY, 280f, 38f)) { Plugin.KeepBonuses.Value = !Plugin.KeepBonuses.Value; action = "KEEP BONUSES " + (Plugin.KeepBonuses.Value ? "ON" : "OFF"); }
    }

    /// <summary>
    /// Returns true whenever the click falls inside the panel, even if no control was hit, so OnGUI
    /// consumes it; it returns false when closed or outside the panel, leaving the click to the
    /// game.
    /// </summary>
    private bool HandlePointerDown(float px, float py, string source)
    {
        if (!_open) return false;
        UpdateHover(px, py);
        float x = _mouseLX, y = _mouseLY;
        // Test is against the whole logical panel rectangle.
        if (!Hit(x, y, 0f, 0f, _panelW, _panelH)) return false;
        // While the modal is open only APPLY and CANCEL respond, at the rectangles
        // DrawExactInputModal draws; every other click inside the panel is swallowed.
        if (_exactInputOpen)
        {
            // The 0.12 s debounce collapses the Input System and IMGUI reports of the same click
            // into one action.
            if (Time.unscaledTime - _lastClick < 0.12f) return true;
            _lastClick = Time.unscaledTime;
            ExactModalGeometry(out float mx, out float my, out float mw);
            if (Hit(x, y, mx + mw - 237f, my + 172f, 105f, 40f)) { _feedback = CommitExactInput(); return true; }
            if (Hit(x, y, mx + mw - 120f, my + 172f, 105f, 40f)) { _exactInputOpen = false; _feedback = "Exact stat entry cancelled"; return true; }
            return true;
        }
        // From here checks run in priority order: resize corner, close button, title bar, then
        // tabs, settings, footer and finally body rows.
        if (Time.unscaledTime - _lastClick < 0.12f) return true;
        _lastClick = Time.unscaledTime;

        // The 43 px bottom-right corner is tested before everything else, so it wins over footer
        // buttons beneath it.
        if (Hit(x, y, _panelW - 43f, _panelH - 43f, 43f, 43f))
        {
            _resizing = true; _dragging = false;
            _resizeStartPx = px; _resizeStartPy = py; _resizeStartW = _panelW; _resizeStartH = _panelH;
            _feedback = "Resizing: drag the lower-right corner";
            return true;
        }
        // Close button rectangle matches the "X" drawn by Draw.
        if (Hit(x, y, _panelW - 76f, 10f, 52f, 42f)) { _feedback = "Closed from header"; Toggle("close control"); return true; }
        // Title bar drag area leaves out the right 78 px, where the close button sits.
        if (Hit(x, y, 0f, 0f, _panelW - 78f, 60f))
        {
            // The grab offset is stored in screen pixels because MoveWindow works with raw pointer
            // positions.
            _dragging = true; _dragX = px - _windowX; _dragY = py - _windowY;
            return true;
        }

        string action = null;
        try
        {
            // Switching tabs resets both options sub-views and clamps the newly active tab's
            // scroll offset.
            if (Hit(x, y, Side, 74f, TabOneWidth, RowH)) { _labTab = false; _spellTab = false; _catalogView = false; _scrollPickerView = false; action = "CHARACTER STATS tab"; ClampScroll(); }
            else if (Hit(x, y, TabTwoX, 74f, TabTwoWidth, RowH)) { _labTab = false; _spellTab = true; _catalogView = false; _scrollPickerView = false; Plugin.RefreshSpellDisplays(false); action = "SPELL STATS tab"; ClampScroll(); }
            else if (Hit(x, y, TabThreeX, 74f, TabThreeWidth, RowH)) { _labTab = true; _spellTab = false; _catalogView = false; _scrollPickerView = false; action = "SCROLL OPTIONS tab (live settings)"; ClampScroll(); }
            else if (_spellTab && Hit(x, y, _panelW - 334f, BodyTop + 4f, 38f, 38f)) { Plugin.CycleSelectedSpell(-1); action = "Selected " + (Plugin.SelectedSpell ?? "none"); }
            else if (_spellTab && Hit(x, y, _panelW - 58f, BodyTop + 4f, 38f, 38f)) { Plugin.CycleSelectedSpell(1); action = "Selected " + (Plugin.SelectedSpell ?? "none"); }
            else if (!_labTab && y >= 128f && y <= 226f) ControlSettingsClick(x, y, ref action);

            // Footer buttons are tested only if nothing above matched and the pointer is within
            // the footer button strip.
            if (action == null && y >= FooterTop + 9f && y < FooterTop + 49f)
            {
                // Button widths must match DrawFooter; narrower panels below 1070 use the
                // short-label widths.
                float resetW = _panelW < 1070f ? 168f : 265f, multW = _panelW < 1070f ? 145f : 220f, centerW = _panelW < 1070f ? 108f : 185f, logW = _panelW < 1070f ? 99f : 183f;
                float fx = Side;
                if (Hit(x, y, fx, FooterTop + 9f, resetW, 39f))
                {
                    // The first footer button opens a scroll menu on the options tab, or resets
                    // the selected spell or the character bonuses on the other tabs.
                    if (_labTab)
                        action = Plugin.TestChestOnlyMode.Value ? "Chest-only mode blocks extra F10 rewards; collect a real scroll chest" : OpenScrollFromLab();
                    else if (_spellTab) { Plugin.ResetSelectedSpellBonuses(); action = "RESET selected spell bonuses"; }
                    else { Plugin.ClearBonuses(); action = "RESET stat bonuses"; }
                    // Forces an immediate stat read so the reset values show on the next frame.
                    _nextStatRefresh = 0f;
                }
                fx += resetW + 8f;
                if (action == null && Hit(x, y, fx, FooterTop + 9f, multW, 39f)) { if (_labTab) action = Plugin.ReloadTestSettings(); else { Plugin.XpMultiplier.Value = 1f; Plugin.GoldMultiplier.Value = 1f; action = "RESET multipliers"; } }
                fx += multW + 8f;
                // Recentres using the current scale, clamps, and saves the position right away,
                // since no drag end will save it.
                if (action == null && Hit(x, y, fx, FooterTop + 9f, centerW, 39f)) { _windowX = (_screenW - _panelW * _scale) * 0.5f; _windowY = (_screenH - _panelH * _scale) * 0.5f; ClampWindow(); Plugin.WindowX.Value = _windowX; Plugin.WindowY.Value = _windowY; action = "Window centered"; }
                fx += centerW + 8f;
                if (action == null && Hit(x, y, fx, FooterTop + 9f, logW, 39f)) { Plugin.DumpDiagnostics(); action = "Diagnostic log written; send BepInEx/LogOutput.log"; }
                // Arrow buttons scroll the active list by 176 logical px, i.e. four row heights.
                if (action == null && Hit(x, y, _panelW - 125f, FooterTop + 9f, 38f, 39f)) { ScrollActive(-176f); action = "SCROLL UP"; }
                if (action == null && Hit(x, y, _panelW - 82f, FooterTop + 9f, 38f, 39f)) { ScrollActive(176f); action = "SCROLL DOWN"; }
            }

            // Data rows are handled only after every fixed control above has had a chance, so fixed
            // controls always win over rows scrolled beneath them.
            if (action == null && Hit(x, y, Side, BodyTop, _panelW - 52f, BodyBottom - BodyTop))
            {
                if (_labTab) action = ClickLab(x, y);
                else if (_spellTab) action = ClickSpellStats(x, y);
                else action = ClickCharacterStats(x, y);
            }
        }
        catch (Exception ex)
        { action = "CONTROL ERROR: " + ex.GetType().Name; Plugin.Logger.LogWarning("Dashboard click error: " + ex); }

        // A null action leaves the feedback line unchanged, but the click is still reported as
        // consumed.
        if (action != null)
        {
            _feedback = action;
            Plugin.Logger.LogInfo("StatEditor dashboard via " + source + ": " + action);
        }
        return true;
    }

    /// <summary>
    /// Handles body clicks on the options tab in three modes: picker view, catalog view, or the
    /// six-row settings list; it returns feedback text or null.
    /// </summary>
    private string ClickLab(float x, float y)
    {
        if (_scrollPickerView)
        {
            float sw = _panelW - (Side * 2f);
            // Leaving the picker resets the options scroll and cancels the picker request.
            if (Hit(x, y, Side + sw - 240f, BodyTop + Gap, 213f, 42f))
            { _scrollPickerView = false; _labScroll = 0f; Plugin.CancelScrollOnlyPicker(); return "Returned to Test Lab; native debug shop remains open behind overlay"; }
            // The filter button works only once picker data is ready, matching its disabled
            // drawing.
            if (Plugin.ScrollOnlyReady && Hit(x, y, Side + sw - 466f, BodyTop + Gap, 212f, 42f))
            {
                string filtered = Plugin.TryFilterNativeDebugCards();
                // Close the utility's modal menu when live filtering succeeds so the already-open native
                // F10 shop behind it is visible (and receives mouse input) instead of remaining hidden.
                if (Plugin.NativeDebugFilterApplied)
                {
                    _scrollPickerView = false; _labScroll = 0f;
                    if (_open) Toggle("native debug card filtering completed");
                }
                return filtered;
            }
            return null;
        }
        if (_catalogView)
        {
            float cardWidth = _panelW - (Side * 2f);
            if (Hit(x, y, Side + cardWidth - 240f, BodyTop + Gap, 213f, 42f))
            { _catalogView = false; _labScroll = 0f; return "Back to Test Lab controls"; }
            return null;
        }

        // Row geometry repeats DrawLab: rows start 43 px in, and the 208 px button sits 218 px
        // before the row's right end.
        float rowLeft = 43f, contentW = _panelW - (Side * 2f) - 34f;
        float buttonX = rowLeft + contentW - 218f, firstY = BodyTop + 109f - _labScroll;
        for (int i = 0; i < 6; i++)
        {
            float rowY = firstY + i * 54f;
            // A row counts only when fully shown; BodyTop + 99 is DrawLab's firstY − 10, so click
            // and draw visibility agree.
            if (rowY < BodyTop + 99f || rowY + 43f > BodyBottom) continue;
            if (!Hit(x, y, buttonX, rowY, 208f, 43f)) continue;
            // Row 0 toggles multiplayer safe mode and logs the change together with the current
            // session description.
            if (i == 0) { Plugin.MultiplayerSafeMode.Value = !Plugin.MultiplayerSafeMode.Value; Plugin.Logger.LogWarning("MP SAFE: safeguard " + (Plugin.MultiplayerSafeMode.Value ? "ENABLED" : "DISABLED by user") + "; session=" + Plugin.SafetyModeDescription); return "Multiplayer-safe mode " + (Plugin.MultiplayerSafeMode.Value ? "ON (recommended)" : "OFF (experimental multiplayer features can now run)"); }
            if (i == 1) { Plugin.TestF10Enabled.Value = !Plugin.TestF10Enabled.Value; return "F10 shortcut " + (Plugin.TestF10Enabled.Value ? "ENABLED" : "DISABLED") + " live"; }
            if (i == 2)
            {
                Plugin.TestF10AllDebugArtifacts.Value = !Plugin.TestF10AllDebugArtifacts.Value;
                string mode = Plugin.TestF10AllDebugArtifacts.Value ? "ALL DEBUG SCROLLS" : "VANILLA 3";
                Plugin.Logger.LogInfo("SCROLL OPTIONS: F10 mode set to " + mode);
                return "F10 mode: " + mode + (Plugin.TestChestOnlyMode.Value ? " (standby; chest-only mode blocks F10)" : "");
            }
            if (i == 3)
            {
                Plugin.TestChestOnlyMode.Value = !Plugin.TestChestOnlyMode.Value;
                Plugin.Logger.LogWarning("CHEST ONLY: live mode " + (Plugin.TestChestOnlyMode.Value ? "ON; bonus F10 shops BLOCKED" : "OFF; normal F10 restored"));
                return Plugin.TestChestOnlyMode.Value ? "CHEST-ONLY ON: no bonus F10 shops; waiting for a real scroll reward" : "CHEST-ONLY OFF: F10 shortcut mode restored";
            }
            if (i == 4)
            {
                // Row 4 refuses to arm while safe mode is on, matching the disabled button drawn
                // for that state.
                if (Plugin.MultiplayerSafeMode.Value) return "MP SAFE is ON: turn it OFF deliberately before arming the UNVERIFIED multiplayer chest filter";
                Plugin.TestChestMultiplayer.Value = !Plugin.TestChestMultiplayer.Value;
                Plugin.Logger.LogWarning("SCROLL OPTIONS: multiplayer chest experiment " + (Plugin.TestChestMultiplayer.Value ? "ARMED (UNVERIFIED)" : "DISABLED"));
                return Plugin.TestChestMultiplayer.Value ? "MP EXPERIMENT ARMED: unverified server eligibility and selection; use only with informed friends" : "MP experiment disabled; default multiplayer reward screens unchanged";
            }
            if (i == 5)
            {
                // Row 5 has separate − and + buttons at either end; clicks on the value between
                // them fall through and return null.
                float delay = Plugin.TestAutoFilterSettleDelay.Value;
                // The delay moves in 0.15 s steps within 0.15..1.50: from 0.30, "−" gives 0.15,
                // and pressing it again stays at 0.15.
                if (Hit(x, y, buttonX, rowY, 46f, 43f)) { delay = Mathf.Clamp(delay - 0.15f, 0.15f, 1.50f); Plugin.TestAutoFilterSettleDelay.Value = delay; return "Native scroll filter delay " + delay.ToString("0.00") + "s"; }
                if (Hit(x, y, buttonX + 162f, rowY, 46f, 43f)) { delay = Mathf.Clamp(delay + 0.15f, 0.15f, 1.50f); Plugin.TestAutoFilterSettleDelay.Value = delay; return "Native scroll filter delay " + delay.ToString("0.00") + "s"; }
            }
        }
        return null;
    }

    /// <summary>
    /// Centres the modal in the panel with width at most 580; for 1840×1020 that gives w = 580, x =
    /// 630, y = 372.5.
    /// </summary>
    private void ExactModalGeometry(out float x, out float y, out float w)
    {
        w = Math.Min(580f, _panelW - 50f);
        x = (_panelW - w) * 0.5f;
        y = (_panelH - 275f) * 0.5f;
    }

    /// <summary>
    /// Prefills the current bonus and arms replace mode, so typing a digit starts a fresh value.
    /// </summary>
    private void OpenExactInput(StatRow row, bool spell, string spellName, float applied)
    {
        _exactInputStat = row.Name;
        _exactInputSpell = spell;
        _exactInputSpellName = spellName;
        // Invariant culture with up to two decimals gives "12.5" for 12.5 and "3" for 3.0, which
        // the digit-and-dot editor below can extend.
        _exactInputText = applied.ToString("0.##", CultureInfo.InvariantCulture);
        _exactInputOpen = true;
        _exactInputReplaceOnNextDigit = true;
    }

    /// <summary>
    /// Builds the modal's text from Input System key presses, accepting only digits and one decimal
    /// point; at most one character is added per frame.
    /// </summary>
    private void HandleExactInputKeyboard()
    {
        var keyboard = Keyboard.current;
        if (keyboard == null || !_exactInputOpen) return;
        if (keyboard.escapeKey.wasPressedThisFrame)
        { _exactInputOpen = false; _feedback = "Exact stat entry cancelled"; return; }
        // The overlay's OnGUI path doesn't always receive Enter KeyDown events.
        // Mirror APPLY/CANCEL here so RETURN always works.
        if (keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame)
        { _feedback = CommitExactInput(); return; }
        bool ctrl = keyboard.leftCtrlKey.isPressed || keyboard.rightCtrlKey.isPressed;
        // Ctrl+A only re-arms replace mode; the text stays until the next digit, Backspace or
        // Delete.
        if (ctrl && keyboard.aKey.wasPressedThisFrame) { _exactInputReplaceOnNextDigit = true; return; }
        if (keyboard.backspaceKey.wasPressedThisFrame)
        {
            // In replace mode Backspace clears everything, like deleting a selection; otherwise it
            // removes the last character.
            if (_exactInputReplaceOnNextDigit) _exactInputText = "";
            else if (!string.IsNullOrEmpty(_exactInputText)) _exactInputText = _exactInputText.Substring(0, _exactInputText.Length - 1);
            _exactInputReplaceOnNextDigit = false;
            return;
        }
        if (keyboard.deleteKey.wasPressedThisFrame) { _exactInputText = ""; _exactInputReplaceOnNextDigit = false; return; }
        // Keys held with Ctrl or Alt add no characters.
        if (ctrl || keyboard.leftAltKey.isPressed || keyboard.rightAltKey.isPressed) return;

        char typed = '\0';
        if (keyboard.digit0Key.wasPressedThisFrame || keyboard.numpad0Key.wasPressedThisFrame) typed = '0';
        else if (keyboard.digit1Key.wasPressedThisFrame || keyboard.numpad1Key.wasPressedThisFrame) typed = '1';
        else if (keyboard.digit2Key.wasPressedThisFrame || keyboard.numpad2Key.wasPressedThisFrame) typed = '2';
        else if (keyboard.digit3Key.wasPressedThisFrame || keyboard.numpad3Key.wasPressedThisFrame) typed = '3';
        else if (keyboard.digit4Key.wasPressedThisFrame || keyboard.numpad4Key.wasPressedThisFrame) typed = '4';
        else if (keyboard.digit5Key.wasPressedThisFrame || keyboard.numpad5Key.wasPressedThisFrame) typed = '5';
        else if (keyboard.digit6Key.wasPressedThisFrame || keyboard.numpad6Key.wasPressedThisFrame) typed = '6';
        else if (keyboard.digit7Key.wasPressedThisFrame || keyboard.numpad7Key.wasPressedThisFrame) typed = '7';
        else if (keyboard.digit8Key.wasPressedThisFrame || keyboard.numpad8Key.wasPressedThisFrame) typed = '8';
        else if (keyboard.digit9Key.wasPressedThisFrame || keyboard.numpad9Key.wasPressedThisFrame) typed = '9';
        else if (keyboard.periodKey.wasPressedThisFrame || keyboard.numpadPeriodKey.wasPressedThisFrame || keyboard.commaKey.wasPressedThisFrame) typed = '.';
        if (typed == '\0') return;
        if (_exactInputReplaceOnNextDigit) { _exactInputText = ""; _exactInputReplaceOnNextDigit = false; }
        // Only one decimal point is kept, and a leading point becomes "0.", so typing ".5" yields
        // "0.5".
        if (typed == '.') { if (_exactInputText.Contains(".")) return; if (_exactInputText.Length == 0) _exactInputText = "0"; }
        // Input is capped at 9 characters; further keys are dropped without feedback.
        if (_exactInputText.Length < 9) _exactInputText += typed;
    }

    /// <summary>
    /// Validates and applies the modal's value and returns status text; on any failure the modal
    /// stays open so the value can be corrected.
    /// </summary>
    private string CommitExactInput()
    {
        if (!_exactInputOpen) return "No exact stat entry active";
        if (Plugin.SafetyBlocksChanges) return "Multiplayer-safe mode blocks stat edits";
        StatRow row = StatRow.Definitions.Find(r => r.Name == _exactInputStat);
        if (row == null) return "Stat no longer available";
        string text = (_exactInputText ?? "").Trim();
        // Invariant parsing comes first, with the current culture as a fallback.
        if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float requested) &&
            !float.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out requested))
            return "Enter a number, e.g. 35 or 150 (editor bonus, not total stat)";
        // NaN, infinity, negatives and values above the row's maximum are all rejected before
        // anything is applied.
        if (float.IsNaN(requested) || float.IsInfinity(requested) || requested < 0f || requested > row.Maximum)
            return "Bonus must be between 0 and " + row.Maximum.ToString("0.##", CultureInfo.InvariantCulture);

        string result;
        if (_exactInputSpell)
        {
            // The spell path rechecks availability because the selected spell or its stats may
            // have changed while the modal was open.
            if (!Plugin.SpellStatAvailable(_exactInputSpellName, row.Name)) return "That spell/stat is no longer available";
            float before = Plugin.SpellBonus(_exactInputSpellName, row.Name);
            if (!Plugin.ApplySpellBonus(_exactInputSpellName, row.Name, requested, out string err)) return "SPELL ERROR: " + err;
            float after = Plugin.SpellBonus(_exactInputSpellName, row.Name);
            result = _exactInputSpellName + " " + row.Label + ": bonus " + before.ToString("0.##") + " -> " + after.ToString("0.##");
        }
        else
        {
            StatRow target = Plugin.Rows.Find(r => r.Name == row.Name);
            if (target == null || Plugin.LocalPlayer == null || !Plugin.Enabled.Value) return "Character stat isn't editable right now";
            float before = target.Applied;
            Plugin.Apply(target, requested);
            float after = target.Applied;
            // An unchanged bonus counts as failure only when the request differed: requesting 50
            // with 20 before and after reports a block, while requesting 20 when it is already 20
            // succeeds.
            if (Math.Abs(before - after) < 0.0001f && Math.Abs(requested - before) > 0.0001f)
                return "Stat unchanged: game limit, stat cap or API prevented the edit";
            result = target.Label + ": bonus " + before.ToString("0.##") + " -> " + after.ToString("0.##");
        }
        // The modal closes and stats refresh only on success.
        _exactInputOpen = false;
        _nextStatRefresh = 0f;
        return result + " (rounded to step " + row.Step.ToString("0.##") + ")";
    }

    /// <summary>
    /// Draws the modal over the already drawn panel; the row is looked up by name, and the raw
    /// stored name is shown when no definition matches.
    /// </summary>
    private void DrawExactInputModal()
    {
        ExactModalGeometry(out float x, out float y, out float w);
        // A translucent layer over the whole panel dims everything behind the modal box.
        Fill(0, 0, _panelW, _panelH, new Color(0.025f, 0.05f, 0.075f, 0.85f));
        Fill(x, y, w, 255f, Background); Outline(x, y, w, 255f, Accent); Fill(x, y, 6f, 255f, Accent);
        StatRow row = StatRow.Definitions.Find(r => r.Name == _exactInputStat);
        Text(x + 22f, y + 12f, w - 44f, 37f, "SET EXACT EDITOR BONUS", _heading);
        Text(x + 22f, y + 53f, w - 44f, 30f, (_exactInputSpell ? _exactInputSpellName + "  /  " : "") +
            (row == null ? _exactInputStat : row.Label), _label);
        Text(x + 22f, y + 82f, w - 44f, 32f, "Bonus only | min 0 | max " + (row == null ? "--" : row.Maximum.ToString("0.##")) +
            " | step " + (row == null ? "--" : row.Step.ToString("0.##")), _smallHint);
        Fill(x + 22f, y + 121f, w - 44f, 43f, CardAlt); Outline(x + 22f, y + 121f, w - 44f, 43f, Accent);
        string shown = string.IsNullOrEmpty(_exactInputText) ? "(type number)" : _exactInputText;
        // The trailing bar imitates a text caret; the text itself comes only from the keyboard
        // handlers.
        Text(x + 37f, y + 121f, w - 70f, 43f, shown + "  |", _label);
        DrawButton(x + w - 237f, y + 172f, 105f, 40f, "APPLY", true, false);
        DrawButton(x + w - 120f, y + 172f, 105f, 40f, "CANCEL", true, false);
        Text(x + 22f, y + 219f, w - 44f, 27f, "Type to replace  |  Backspace: erase  |  Enter: apply  |  Esc: cancel", _smallHint);
    }

    // Returns true if this row has an actionable button group; writes the requested delta.
    private static bool GetRowButtonDelta(float mx, float my, float bx, float by, float w, float step, out float delta)
    {
        // Delta stays 0 when no button is hit.
        delta = 0f;
        // Offsets from bx2 match DrawStatRow's buttons: −10 steps, −1 step, +1 step, +10 steps, so
        // with a step of 0.5 they give −5, −0.5, +0.5 and +5.
        float bx2 = bx + w - 272f;
        if (Hit(mx, my, bx2, by + 4f, 58f, 34f)) { delta = -step * 10f; return true; }
        if (Hit(mx, my, bx2 + 63f, by + 4f, 34f, 34f)) { delta = -step; return true; }
        if (Hit(mx, my, bx2 + 170f, by + 4f, 34f, 34f)) { delta = step; return true; }
        if (Hit(mx, my, bx2 + 209f, by + 4f, 58f, 34f)) { delta = step * 10f; return true; }
        return false;
    }

    /// <summary>
    /// Returns null without acting unless a player is present, the hook works, the mod is enabled
    /// and safety allows edits, matching the disabled state the rows are drawn with.
    /// </summary>
    private string ClickCharacterStats(float x, float y)
    {
        if (Plugin.LocalPlayer == null || !Plugin.PlayerHookOk || !Plugin.Enabled.Value || Plugin.SafetyBlocksChanges) return null;
        for (int section = 0; section < 3; section++)
        {
            // Sections map to row ranges 0–12, 13–22 and 23–32; the Count check skips rows
            // Plugin.Rows doesn't have.
            int start = section == 0 ? 0 : (section == 1 ? 13 : 23);
            int count = section == 0 ? 13 : 10;
            GetCharacterCardGeometry(section, out float bx, out float by, out float w);
            for (int r = 0; r < count && start + r < Plugin.Rows.Count; r++)
            {
                float rowY = by + CardHeaderH + ColumnHeaderH + r * RowH;
                // Rows only partly inside the body are skipped, just as DrawStatRow doesn't draw
                // them.
                if (rowY < BodyTop || rowY + RowH > BodyBottom) continue;
                var row = Plugin.Rows[start + r];
                // Applied bonus label is the direct keyboard editor (type exact number + Enter).
                if (Hit(x, y, bx + w - 172f, rowY + 4f, 66f, 34f))
                { OpenExactInput(row, false, null, row.Applied); return "Exact bonus editor opened for " + row.Label; }
                if (GetRowButtonDelta(x, y, bx, rowY, w, row.Step, out float delta))
                {
                    float before = row.Applied;
                    // The message compares Applied before and after, so a change limited by a cap
                    // or refused by the game is reported.
                    Plugin.Apply(row, before + delta);
                    _nextStatRefresh = 0f;
                    string result = row.Label + " +" + before.ToString("0.##") + " -> +" + row.Applied.ToString("0.##");
                    // Tolerance 0.0001 treats float noise as no change.
                    if (Math.Abs(before - row.Applied) < 0.0001f) result += " (no change; cap or game API)";
                    return result;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null under the same guard as character clicks; rows are positioned by index in
    /// SpellStatNames.
    /// </summary>
    private string ClickSpellStats(float x, float y)
    {
        if (Plugin.LocalPlayer == null || !Plugin.PlayerHookOk || !Plugin.Enabled.Value || Plugin.SafetyBlocksChanges) return null;
        // Rows intentionally occupy the same left/width geometry as DrawSpellView's fixed table card.
        string spell = Plugin.SelectedSpell;
        float bx = Side, w = SpellTableWidth();
        for (int i = 0; i < Plugin.SpellStatNames.Length; i++)
        {
            string key = Plugin.SpellStatNames[i];
            // Unavailable stats are skipped for clicking but still take their slot, because
            // DrawSpellView reserves a row position for every name.
            if (!Plugin.SpellStatAvailable(spell, key)) continue;
            var row = StatRow.Definitions.Find(r => r.Name == key);
            if (row == null) continue;
            // Row positions subtract the spell scroll and are clipped at SpellRowsTop, not
            // BodyTop, because the table header above stays fixed.
            float rowY = SpellRowsTop() + i * RowH - _spellScroll;
            if (rowY < SpellRowsTop() || rowY + RowH > BodyBottom) continue; // mask, not draw clip, protects hidden rows
            // Applied-bonus value is editable (same as CHARACTER STATS).
            if (Hit(x, y, bx + w - 172f, rowY + 4f, 66f, 34f))
            { OpenExactInput(row, true, spell, Plugin.SpellBonus(spell, key)); return "Exact bonus editor opened for " + spell + " " + row.Label; }
            if (GetRowButtonDelta(x, y, bx, rowY, w, row.Step, out float delta))
            {
                // Button deltas are added to the spell's current bonus; a false result carries its
                // error text back as feedback.
                float before = Plugin.SpellBonus(spell, key);
                bool changed = Plugin.ApplySpellBonus(spell, key, before + delta, out string err);
                _nextStatRefresh = 0f;
                if (!changed) return "SPELL ERROR: " + err;
                return spell + " " + row.Label + " +" + before.ToString("0.##") + " -> +" + Plugin.SpellBonus(spell, key).ToString("0.##");
            }
        }
        return null;
    }

    // Keeps hit testing identical to DrawStatCard positions after vertical card scrolling.
    private void GetCharacterCardGeometry(int section, out float x, out float y, out float w)
    {
        // Card positions per layout: in two columns, section 2 sits below section 0 at BodyTop + 5
        // + 658 + 22 = BodyTop + 685, minus the scroll.
        float cardHeight(int count) => CardHeaderH + ColumnHeaderH + count * RowH;
        int cols = Columns;
        w = ColumnWidth;
        // With three columns all cards share the same top and differ only in x.
        if (cols == 3) { x = Side + (section * (w + Gap)); y = BodyTop + 5f - _characterScroll; return; }
        if (cols == 2)
        {
            x = Side + (section == 1 ? w + Gap : 0f);
            y = BodyTop + 5f + (section == 2 ? cardHeight(13) + 22f : 0f) - _characterScroll;
            return;
        }
        // In one column the cards stack; section 2 starts at BodyTop + 5 + 658 + 22 + 526 + 22 =
        // BodyTop + 1233, minus the scroll.
        x = Side; y = BodyTop + 5f + (section == 1 ? cardHeight(13) + 22f : 0f) + (section == 2 ? cardHeight(13) + 22f + cardHeight(10) + 22f : 0f) - _characterScroll;
    }

    /// <summary>
    /// Table width leaves room for the guide when HasGuide is on; at 1840 the guide is min(515.2,
    /// 480) = 480, plus 18 gap, so the table is 1840 − 52 − 498 = 1290.
    /// </summary>
    private float SpellTableWidth()
    {
        // The spell table leaves room for the quick guide column when it is shown.
        float guideW = HasGuide ? Mathf.Clamp(_panelW * 0.28f, 322f, 480f) + Gap : 0f;
        // ClickSpellStats uses this same width, so button positions in the table line up.
        return _panelW - (Side * 2f) - guideW;
    }

    // Header/table chrome: SPELL ATTRIBUTES card top BodyTop+63; COLUMN strip +CardHeaderH.
    // Row slot 0 starts after both bands (+ColumnHeaderH).
    private float SpellRowsTop() => BodyTop + 149f;

    /// <summary>
    /// Runs on each Draw but builds styles only once, because _stylesReady is set whether building
    /// succeeded or not.
    /// </summary>
    private void EnsureStyles()
    {
        if (_stylesReady) return;
        try
        {
            _title = MakeStyle(27, FontStyle.Bold, TextMain, TextAnchor.MiddleLeft);
            _subtitle = MakeStyle(16, FontStyle.Normal, TextMute, TextAnchor.MiddleLeft);
            _heading = MakeStyle(19, FontStyle.Bold, TextMain, TextAnchor.MiddleLeft);
            _smallHeading = MakeStyle(15, FontStyle.Bold, TextMain, TextAnchor.MiddleLeft);
            _label = MakeStyle(16, FontStyle.Normal, TextMain, TextAnchor.MiddleLeft);
            _value = MakeStyle(17, FontStyle.Bold, TextMain, TextAnchor.MiddleCenter);
            _bonus = MakeStyle(17, FontStyle.Bold, Accent, TextAnchor.MiddleCenter);
            _muted = MakeStyle(14, FontStyle.Bold, TextMute, TextAnchor.MiddleCenter);
            _button = MakeStyle(16, FontStyle.Bold, TextMain, TextAnchor.MiddleCenter);
            _hint = MakeStyle(14, FontStyle.Normal, TextMute, TextAnchor.MiddleRight);
            _smallHint = MakeStyle(13, FontStyle.Normal, TextMute, TextAnchor.MiddleLeft);
            _activeTabText = MakeStyle(17, FontStyle.Bold, new Color(0.040f, 0.150f, 0.180f, 1f), TextAnchor.MiddleCenter);
        }
        catch (Exception ex)
        {
            // Without custom styles, Text() falls back to plain GUI.Label.
            _plainTextMode = true;
            Plugin.Logger.LogWarning("Custom IMGUI styles unavailable; using plain labels: " + ex.Message);
        }
        // Set after a failure too, so a failed build is never retried and plain labels stay in
        // use.
        _stylesReady = true;
    }

    /// <summary>
    /// Styles set only size, weight, anchor and the normal-state text colour, with no background.
    /// </summary>
    private static GUIStyle MakeStyle(int size, FontStyle weight, Color color, TextAnchor alignment)
        => new() { fontSize = size, fontStyle = weight, alignment = alignment, normal = { textColor = color } };

    // Zero or negative sizes are skipped. A white-textured style is created once so GUI.color tints
    // panels exactly; the default skin box is the fallback.
    private static GUIStyle _solidFillStyle;
    /// <summary>
    /// Static, so the white-texture style and its failure state are shared by every call; a failure
    /// switches Fill to the skin box from then on.
    /// </summary>
    private static bool _solidFillUnavailable;
    private static bool _solidFillReported;
    /// <summary>
    /// GUI.color is set to the fill colour and always restored in finally, so a throw while drawing
    /// cannot leave later drawing tinted.
    /// </summary>
    private static void Fill(float x, float y, float w, float h, Color color)
    {
        // Zero and negative sizes return before GUI.color is touched.
        if (w <= 0f || h <= 0f) return;
        var old = GUI.color;
        try
        {
            GUI.color = color;
            var rect = new Rect(x, y, w, h);
            if (!_solidFillUnavailable)
            {
                try
                {
                    if (_solidFillStyle == null)
                    {
                        _solidFillStyle = new GUIStyle();
                        _solidFillStyle.normal.background = Texture2D.whiteTexture;
                        if (!_solidFillReported)
                        { _solidFillReported = true; Plugin.Logger.LogInfo("UI: true-colour white-textured panels enabled"); }
                    }
                    GUI.Box(rect, "", _solidFillStyle);
                    return;
                }
                catch (Exception)
                {
                    // Flagged before logging, so this warning is written once and later fills go
                    // straight to the fallback.
                    _solidFillUnavailable = true;
                    Plugin.Logger.LogWarning("UI: white-textured panels unsupported; using fallback skin panels");
                }
            }
            GUI.Box(rect, "");
        }
        finally { GUI.color = old; }
    }

    private static void Line(float x, float y, float w, Color color) => Fill(x, y, w, 1, color);

    /// <summary>
    /// Edges are 1.5 px drawn inside the rectangle; rectangles 2 px or smaller get no outline.
    /// </summary>
    private static void Outline(float x, float y, float w, float h, Color color)
    {
        if (w <= 2f || h <= 2f) return;
        Fill(x, y, w, 1.5f, color);
        Fill(x, y + h - 1.5f, w, 1.5f, color);
        Fill(x, y, 1.5f, h, color);
        Fill(x + w - 1.5f, y, 1.5f, h, color);
    }

    /// <summary>
    /// Styled label first; if a styled label ever throws, plain labels are used for every later
    /// call, and null text draws as an empty label.
    /// </summary>
    private void Text(float x, float y, float w, float h, string text, GUIStyle style)
    {
        if (w <= 0f || h <= 0f) return;
        var rect = new Rect(x, y, w, h);
        if (!_plainTextMode)
        {
            try { GUI.Label(rect, text ?? "", style); return; }
            catch (Exception ex)
            {
                _plainTextMode = true;
                Plugin.Logger.LogWarning("Styled IMGUI label unavailable; switching to plain labels: " + ex.Message);
            }
        }
        GUI.Label(rect, text ?? "");
    }

    /// <summary>
    /// Uses the pointer position from the most recent UpdateHover, which Update sets every frame
    /// while the overlay is open.
    /// </summary>
    private bool Hover(float x, float y, float w, float h) => Hit(_mouseLX, _mouseLY, x, y, w, h);

    /// <summary>
    /// Draws only; clicks are detected elsewhere by testing the same rectangle.
    /// </summary>
    private void DrawButton(float x, float y, float w, float h, string title, bool enabled = true, bool selected = false)
    {
        bool hover = enabled && Hover(x, y, w, h);
        // Colour priority is disabled, then selected, then hover, then normal; disabled buttons
        // never show hover.
        var color = !enabled ? new Color(.125f, .180f, .230f, 1f) : selected ? new Color(.180f, .470f, .470f, 1f) : hover ? new Color(.320f, .470f, .580f, 1f) : new Color(.220f, .350f, .470f, 1f);
        Fill(x, y, w, h, color);
        Outline(x, y, w, h, selected ? Accent : hover ? Purple : Border);
        if (hover || selected) Fill(x, y + h - 4f, w, 4f, selected ? Accent : Purple);
        Text(x, y, w, h, title, _button);
    }

    /// <summary>
    /// The selected tab gets an accent fill, a light bottom bar, a left strip and dark text; the
    /// others use the normal button text style.
    /// </summary>
    private void DrawTab(float x, float y, float w, float h, string name, bool selected)
    {
        Fill(x, y, w, h, selected ? Accent : new Color(.210f, .320f, .420f, 1f));
        Outline(x, y, w, h, selected ? new Color(.800f, 1.000f, .960f, 1f) : Border);
        if (selected) Fill(x, y + h - 5f, w, 5f, new Color(.820f, 1.000f, .970f, 1f));
        if (selected) { Fill(x, y, 6f, h, Accent); Text(x, y, w, h, name, _activeTabText); return; }
        Text(x, y, w, h, name, _button);
    }

    /// <summary>
    /// Rectangles here must stay in step with ControlSettingsClick, which hit-tests the same
    /// positions by panel width.
    /// </summary>
    private void DrawSettings()
    {
        // Control Panel is fixed-height and must remain in place so its controls cannot
        // capture hover/click input meant for the scrollable stat cards below.
        float leftY = 136f;
        Fill(Side, 128f, _panelW - (Side * 2f), 52f, Card); Outline(Side, 128f, _panelW - (Side * 2f), 52f, Border);
        DrawButton(Side, leftY, 181f, 38f, Plugin.Enabled.Value ? "MOD ENABLED" : "MOD DISABLED", true, Plugin.Enabled.Value);
        Text(Side + 217f, leftY, 132f, 38f, Plugin.SafetyBlocksChanges ? "XP (SAFE OFF)" : "XP MULTIPLIER", _smallHeading);
        DrawButton(382f, leftY + 2f, 36f, 34f, "-", Plugin.XpHookOk && !Plugin.SafetyBlocksChanges);
        Text(423f, leftY, 74f, 38f, "x" + Plugin.XpMultiplier.Value.ToString("0.0"), _value);
        DrawButton(502f, leftY + 2f, 36f, 34f, "+", Plugin.XpHookOk && !Plugin.SafetyBlocksChanges);
        // Gold sits in the first band from 1040 px wide and drops to the second band below that,
        // matching goldButtonX/Y in ControlSettingsClick.
        float goldRowX = _panelW >= 1040f ? Side + 622f : Side, goldRowY = _panelW >= 1040f ? 138f : 186f;
        // A second band is drawn only below 1370 px, where the gold row or keep-bonuses button is
        // moved onto it.
        if (_panelW < 1370f) { Fill(Side, 180f, _panelW - (Side * 2f), 52f, Card); Outline(Side, 180f, _panelW - (Side * 2f), 52f, Border); }
        Text(goldRowX, goldRowY - 2f, 145f, 38f, Plugin.SafetyBlocksChanges ? "GOLD (SAFE OFF)" : "GOLD MULTIPLIER", _smallHeading);
        DrawButton(goldRowX + 148f, goldRowY, 36f, 34f, "-", Plugin.GoldHookOk && !Plugin.SafetyBlocksChanges);
        Text(goldRowX + 189f, goldRowY - 2f, 74f, 38f, "x" + Plugin.GoldMultiplier.Value.ToString("0.0"), _value);
        DrawButton(goldRowX + 268f, goldRowY, 36f, 34f, "+", Plugin.GoldHookOk && !Plugin.SafetyBlocksChanges);
        // Same three keep-bonuses positions as ControlSettingsClick.
        float keepX = _panelW >= 1370f ? _panelW - 307f : (_panelW >= 1040f ? Side : _panelW - 304f);
        float keepY = _panelW >= 1370f ? 136f : 185f;
        DrawButton(keepX, keepY, 280f, 38f, Plugin.KeepBonuses.Value ? "KEEP BONUSES ON" : "KEEP BONUSES OFF", true, Plugin.KeepBonuses.Value);
    }

    // Rows outside the body are skipped whole, so labels, values and buttons always scroll together.
    private void DrawStatRow(float x, float y, float w, string label, string current, float applied, bool enabled, bool available, float? maximumBonus = null)
    {
        // Clipping is by whole row against the body, so a row never draws over the control band or
        // the footer.
        if (y < BodyTop || y + RowH > BodyBottom) return;
        Fill(x, y, w, 43, available ? CardAlt : Card);
        Fill(x, y + RowH - 2f, w, 1, Border);
        // The left strip marks state: a border-coloured strip for unavailable stats, an accent
        // strip for a positive bonus.
        if (!available) Fill(x + 1f, y + 1f, 3f, 41f, Border);
        else if (applied > 0.0001f) Fill(x, y, 4f, 43, Accent);
        Text(x + 13, y, Math.Max(90f, w - 404f), 43, label, _label);
        Text(x + w - 390f, y, 105f, 43, current ?? "--", available ? _value : _muted);

        float bx = x + w - 272f;
        // With a maximum, minus is enabled only above 0 and plus only below the maximum: for
        // Projectiles capped at 6, plus is disabled at 6 and minus at 0.
        bool edit = enabled && (!maximumBonus.HasValue || applied > 0.0001f);
        DrawButton(bx, y + 4, 58, 34, "-10", edit);
        DrawButton(bx + 63f, y + 4, 34, 34, "-", edit);
        // The applied value sits between the minus and plus buttons; clicking it opens exact keyboard entry.
        if (enabled && available && Hover(bx + 100f, y + 4f, 66f, 34f)) Outline(bx + 100f, y + 4f, 66f, 34f, Purple);
        Text(bx + 102f, y, 63, 43, available ? "+" + applied.ToString("0.##") : "--", applied > 0.0001f && available ? _bonus : _value);
        // Without a maximum, plus is enabled whenever editing is allowed.
        bool add = enabled && (!maximumBonus.HasValue || applied < maximumBonus.Value - 0.0001f);
        DrawButton(bx + 170f, y + 4, 34, 34, "+", add);
        DrawButton(bx + 209f, y + 4, 58, 34, "+10", add);
    }

    // Header and column strip are drawn only while they fit inside the body.
    private void DrawStatCard(int section, string title, Color accent, int start, int count)
    {
        // The header band is drawn clipped to the body while any part of it is visible; its title
        // text appears only when the whole band fits.
        GetCharacterCardGeometry(section, out float x, out float y, out float w);
        if (y + CardHeaderH >= BodyTop && y < BodyBottom)
        {
            // hy and hb are the header's top and bottom clipped to the body, so a half-scrolled
            // header shows just its visible slice.
            float hy = Math.Max(y, BodyTop), hb = Math.Min(y + CardHeaderH, BodyBottom);
            Fill(x, hy, w, hb - hy, Header);
            Fill(x, hy, w, 2f, Border);
            // Title and count text are drawn only when the full header fits, so partial text never
            // sticks out above the body.
            if (y >= BodyTop && y + CardHeaderH <= BodyBottom)
            {
                Fill(x, y, 5f, CardHeaderH, accent);
                Text(x + 15f, y, w - 185f, CardHeaderH, title, _heading);
                Text(x + w - 160f, y, 146f, CardHeaderH, count.ToString() + " STATS", _hint);
            }
        }
        // The column strip follows the header and is drawn only when it is fully inside the body.
        float columns = y + CardHeaderH;
        if (columns >= BodyTop && columns + ColumnHeaderH <= BodyBottom)
        {
            Fill(x, columns, w, ColumnHeaderH, Nav);
            Text(x + 13, columns, 180f, ColumnHeaderH, "STAT", _smallHint);
            Text(x + w - 390f, columns, 105f, ColumnHeaderH, "CURRENT", _muted);
            Text(x + w - 272f, columns, 248f, ColumnHeaderH, "BONUS (CLICK VALUE TO TYPE)", _muted);
        }
        for (int i = 0; i < count && start + i < StatRow.Definitions.Count; i++)
        {
            float rowY = columns + ColumnHeaderH + i * RowH;
            if (rowY < BodyTop || rowY + RowH > BodyBottom) continue;
            // Live Plugin.Rows entries are preferred, falling back to static definitions so the
            // cards still lay out with their labels before rows exist.
            var def = Plugin.Rows.Count > start + i ? Plugin.Rows[start + i] : StatRow.Definitions[start + i];
            string cur = "--";
            // On a cache miss TryGetValue sets cur to null, which DrawStatRow shows as "--".
            if (Plugin.LocalPlayer != null) _readCache.TryGetValue(def.Name, out cur);
            bool enabled = Plugin.Enabled.Value && Plugin.PlayerHookOk && Plugin.LocalPlayer != null && !Plugin.SafetyBlocksChanges;
            // Projectiles is the only character row given a maximum, 6, which drives its button
            // enabling.
            DrawStatRow(x, rowY, w, def.Name == "Projectiles" ? "PROJECTILES [+6]" : def.Label, cur, def.Applied, enabled, true, def.Name == "Projectiles" ? 6f : null);
        }
    }

    /// <summary>
    /// Draws the three fixed cards with the same row ranges ClickCharacterStats uses.
    /// </summary>
    private void DrawCharacterView()
    {
        ClampScroll();
        DrawStatCard(0, "CORE STATS", Accent, 0, 13);
        DrawStatCard(1, "RUN & UTILITY", Purple, 13, 10);
        DrawStatCard(2, "SPECIAL MODIFIERS", Accent, 23, 10);
    }

    /// <summary>
    /// Refreshes spell displays on every draw, then draws the spell selector, the fixed table
    /// header and the scrolled rows.
    /// </summary>
    private void DrawSpellView()
    {
        Plugin.RefreshSpellDisplays(false);
        ClampScroll();
        float topY = BodyTop;
        float rowX = Side;
        Text(rowX + 5f, topY, 280f, 24f, "INDIVIDUAL SPELL EDITING", _smallHint);
        Text(rowX + 5f, topY + 23f, 350f, 32f, "SELECTED SPELL", _heading);
        float selectorX = _panelW - 334f;
        // Selector arrows are enabled only with more than one equipped spell; their rectangles
        // match the ones HandlePointerDown tests.
        DrawButton(selectorX, topY + 4f, 38f, 38f, "<", Plugin.EquippedSpells.Count > 1);
        Fill(selectorX + 43f, topY + 4f, 222f, 38f, Header);
        string shown = Plugin.SelectedSpell ?? "NO SPELL";
        // Only the display label changes for the spell named "Dice"; lookups still use
        // Plugin.SelectedSpell.
        if (string.Equals(shown, "Dice", StringComparison.Ordinal)) shown = "LOADED DICE";
        Text(selectorX + 48f, topY + 4f, 212f, 38f, shown, _value);
        DrawButton(_panelW - 58f, topY + 4f, 38f, 38f, ">", Plugin.EquippedSpells.Count > 1);
        if (Plugin.EquippedSpells.Count == 0) Text(rowX + 5f, topY + 57f, 550f, 32f, "Start a run and equip a spell to edit it.", _subtitle);

        // Fixed table bounds: prevents its final rows from visually extending behind footer chrome.
        float tableX = rowX, tableY = topY + 63f, tableW = SpellTableWidth();
        // The table header and column strip stay fixed; only the rows below SpellRowsTop scroll.
        Fill(tableX, tableY, tableW, CardHeaderH, Header);
        Outline(tableX, tableY, tableW, CardHeaderH, Border);
        Fill(tableX, tableY, 5f, CardHeaderH, Accent);
        Text(tableX + 16f, tableY, tableW - 40f, CardHeaderH, "SPELL ATTRIBUTES", _heading);
        // Table columns are pinned inside the fixed card, directly below the card title band.
        float columnY = tableY + CardHeaderH;
        Fill(tableX, columnY, tableW, ColumnHeaderH, Nav);
        Text(tableX + 13f, columnY, 180f, ColumnHeaderH, "STAT", _smallHint);
        Text(tableX + tableW - 390f, columnY, 105f, ColumnHeaderH, "CURRENT", _muted);
        Text(tableX + tableW - 272f, columnY, 248f, ColumnHeaderH, "BONUS (CLICK VALUE TO TYPE)", _muted);

        string spell = Plugin.SelectedSpell;
        for (int i = 0; i < Plugin.SpellStatNames.Length; i++)
        {
            string key = Plugin.SpellStatNames[i];
            var def = StatRow.Definitions.Find(r => r.Name == key);
            if (def == null) continue;
            // Slot index i counts every stat name, so rows keep fixed positions whether or not
            // they are available.
            float rowY = SpellRowsTop() + i * RowH - _spellScroll;
            if (rowY < SpellRowsTop() || rowY + RowH > BodyBottom) continue;
            bool available = Plugin.SpellStatAvailable(spell, key);
            bool verified = Plugin.SpellStatVerified(spell, key);
            bool enabled = available && Plugin.Enabled.Value && Plugin.PlayerHookOk && Plugin.LocalPlayer != null && !Plugin.SafetyBlocksChanges;
            float applied = Plugin.SpellBonus(spell, key);
            // Current value shows "N/A" when the stat isn't available for this spell and "--" when
            // available but not verified.
            string cur = available ? (verified ? Plugin.SpellCurrent(spell, key) : "--") : "N/A";
            DrawStatRow(tableX, rowY, tableW, key == "Projectiles" && available ? "PROJECTILES (" + Plugin.ProjectileCapLabel(spell) + ")" : def.Label, cur, applied,
                enabled, available, key == "Projectiles" ? Plugin.ProjectileBonusLimit(spell) : null);
        }

        // The second column stays fixed beside the table and never inherits the table scroll.
        if (HasGuide)
        {
            // Match its vertical bounds to the fixed stat table instead of running through footer chrome.
            float guideX = tableX + tableW + Gap, guideY = tableY;
            float guideW = _panelW - Side - guideX, guideH = Math.Min(320f, BodyBottom - tableY);
            // The guide is drawn only if at least 310 of its 320 px fit above BodyBottom;
            // otherwise it is skipped entirely.
            if (guideH >= 310f)
            {
                Fill(guideX, guideY, guideW, guideH, Card); Outline(guideX, guideY, guideW, guideH, Border);
                Fill(guideX, guideY, guideW, CardHeaderH, Header); Fill(guideX, guideY, 5f, CardHeaderH, Purple);
                Text(guideX + 16f, guideY, guideW - 32f, CardHeaderH, "QUICK GUIDE", _heading);
                float ly = guideY + 61f, lx = Gap, lw = guideW - 36f;
                Text(guideX + lx, ly, guideW - 30f, 28f, "Editing selected spell", _smallHeading);
                Text(guideX + lx, ly + 37f, lw, 30f, "Only the selected spell changes.", _smallHint);
                Text(guideX + lx, ly + 84f, lw, 28f, "AVAILABLE: edit controls active", _smallHint);
                Text(guideX + lx, ly + 125f, lw, 28f, "N/A: stat not exposed", _smallHint);
                Text(guideX + lx, ly + 166f, lw, 28f, "PROJECTILES: " + Plugin.ProjectileCapLabel(spell), _smallHint);
                Text(guideX + lx, ly + 206f, lw, 28f, "F9: inspect spell diagnostics", _smallHint);
            }
        }
    }

    /// <summary>
    /// Draws the options tab: picker or catalog if one is active, otherwise the header card, the
    /// six settings rows and an info block.
    /// </summary>
    private void DrawLab()
    {
        if (_scrollPickerView) { DrawScrollOnlyPicker(); return; }
        if (_catalogView) { DrawCatalogPreview(); return; }
        float leftX = Side, cardW = _panelW - (Side * 2f);
        float cardY = BodyTop + 2f;
        Fill(leftX, cardY, cardW, 85, Card); Outline(leftX, cardY, cardW, 85, Border); Fill(leftX, cardY, 6, 85, Accent);
        Text(leftX + Gap, cardY + 8, cardW - 36, 29, "SCROLL OPTIONS  /  F11", _heading);
        Text(leftX + Gap, cardY + 41, cardW - 35, 32,
            Plugin.MultiplayerSafeMode.Value && Plugin.SafetyBlocksChanges
                ? "SAFE MODE: " + Plugin.SafetyModeDescription
                : Plugin.TestChestOnlyMode.Value
                    ? "CHEST-ONLY ACTIVE: no extra F10 rewards; wait for a genuine chest."
                    : "F10 opens a scroll menu. F10 again closes the menu it opened.", _smallHint);
        // This tab skips the settings band and its feedback line, so the last action is shown
        // here.
        Text(leftX + 17, BodyTop + 88f, cardW - 30, 19f, "LAST: " + _feedback, _smallHint);

        float rowX = 43f, rowW = _panelW - (Side * 2f) - 34f, x = rowX + rowW - 218f;
        float firstY = BodyTop + 109f;
        string[] labels = new[] { "MULTIPLAYER SAFE MODE (RECOMMENDED)", "F10 SCROLL MENU SHORTCUT", "F10 MENU: ORIGINAL 3 OR ALL DEBUG SCROLLS", "CHEST-ONLY: SHOW CHOICES ON REAL SCROLL PICKUPS", "FRIENDS: ENABLE MP CHEST FILTER (UNVERIFIED)", "CARD FILTER TIMING (IF THE FULL SHOP FLASHES)" };
        for (int i = 0; i < labels.Length; i++)
        {
            // Rows are 54 px apart and 43 tall; positions must match ClickLab.
            float y = firstY + i * 54 - _labScroll;
            if (y < firstY - 10 || y + 43f > BodyBottom) continue;
            Fill(rowX, y, rowW, 43f, i % 2 == 0 ? CardAlt : Card); Outline(rowX, y, rowW, 43f, Border);
            Text(rowX + 12, y, rowW - 242, 43f, labels[i], _label);
            if (i == 0) DrawButton(x, y, 208f, 43f, Plugin.MultiplayerSafeMode.Value ? "ON: PROTECTED" : "OFF: EXPERIMENT", true, Plugin.MultiplayerSafeMode.Value);
            else if (i == 1) DrawButton(x, y, 208f, 43f, Plugin.TestF10Enabled.Value ? "ENABLED" : "DISABLED", true, Plugin.TestF10Enabled.Value);
            else if (i == 2) DrawButton(x, y, 208f, 43f, Plugin.TestF10AllDebugArtifacts.Value ? "ALL DEBUG SCROLLS" : "ORIGINAL 3", true, Plugin.TestF10AllDebugArtifacts.Value);
            else if (i == 3) DrawButton(x, y, 208f, 43f, Plugin.TestChestOnlyMode.Value ? "ON: REAL CHESTS" : "OFF", true, Plugin.TestChestOnlyMode.Value);
            else if (i == 4) DrawButton(x, y, 208f, 43f, Plugin.MultiplayerSafeMode.Value ? "BLOCKED BY SAFE" : (Plugin.TestChestMultiplayer.Value ? "ARMED: MP RISK" : "OFF (DEFAULT)"), !Plugin.MultiplayerSafeMode.Value, Plugin.TestChestMultiplayer.Value && !Plugin.MultiplayerSafeMode.Value);
            else if (i == 5)
            {
                // The delay is shown clamped to 0.15..1.50 even if config holds a value outside
                // that range.
                DrawButton(x, y, 46f, 43f, "-"); Text(x + 49, y, 110f, 43f, Mathf.Clamp(Plugin.TestAutoFilterSettleDelay.Value, 0.15f, 1.50f).ToString("0.00") + " sec", _value); DrawButton(x + 162, y, 46f, 43f, "+");
            }
        }
        // The info block sits 14 px below the six rows and scrolls with them; if it would not end
        // above BodyBottom it is left out entirely.
        float infoY = firstY + 324f + 14f - _labScroll;
        if (infoY + 112f < BodyBottom)
        {
            Text(rowX + 10, infoY, rowW - 20, 30, "SAFETY STATUS: " + Plugin.SafetyModeDescription, _smallHint);
            Text(rowX + 10, infoY + 34, rowW - 20, 30, Plugin.TestChestOnlyMode.Value ? "Chest-only: no extra F10 rewards. Safe mode ON keeps multiplayer chests vanilla." : "F10 creates extra reward menus in solo; chest-only mode avoids extra rewards.", _smallHint);
            Text(rowX + 10, infoY + 67, rowW - 20, 30, "Multiplayer card filtering is UNVERIFIED. Disabling safety does NOT guarantee server acceptance.", _smallHint);
            Text(rowX + 10, infoY + 99, rowW - 20, 30, "F8 stats  |  F11 options  |  F9 diagnostics  |  F12 reload config", _smallHint);
        }
    }

    /// <summary>
    /// Draws the picker header, the back and filter buttons at the rectangles ClickLab tests, and
    /// the scrolled list of titles.
    /// </summary>
    private void DrawScrollOnlyPicker()
    {
        float leftX = Side, cardW = _panelW - (Side * 2f);
        Fill(leftX, BodyTop + 2, cardW, 102, Card); Outline(leftX, BodyTop + 2, cardW, 102, Border); Fill(leftX, BodyTop + 2, 6, 102, Purple);
        Text(leftX + Gap, BodyTop + 10, cardW - 285, 33, "SCROLL-ONLY DEBUG CATALOG  /  SOLO TEST", _heading);
        Text(leftX + Gap, BodyTop + 47, cardW - 270, 43, Plugin.ScrollOnlyStatus, _smallHint);
        DrawButton(leftX + cardW - 240, BodyTop + Gap, 213, 42, "BACK TO TEST LAB");
        DrawButton(leftX + cardW - 466, BodyTop + Gap, 212, 42, "FILTER NATIVE CARDS", Plugin.ScrollOnlyReady);
        // List rows start 124 px below BodyTop, the same origin MaxScroll uses for the picker.
        float y = BodyTop + 124f;
        if (!Plugin.ScrollOnlyReady)
        { Text(leftX + Gap, y + 17, cardW - 36, 40, "Waiting for native debug reward cards (or check LogOutput.log).", _smallHint); return; }
        for (int i = 0; i < Plugin.ScrollOnlyTitles.Count; i++)
        {
            // Rows are 49 px apart and RowH tall, and are hidden when not fully between the list
            // top and BodyBottom.
            float rowY = y + i * 49 - _labScroll;
            if (rowY < y || rowY + RowH > BodyBottom) continue;
            Fill(leftX + 12, rowY, cardW - 24, RowH, i % 2 == 0 ? CardAlt : Card);
            Text(leftX + 25, rowY, cardW - 232, 43, Plugin.ScrollOnlyTitles[i], _label);
            Text(leftX + cardW - 210, rowY + 3, 180, 37, "NATIVE CARD ONLY", _smallHint);
        }
    }

    /// <summary>
    /// Draws the read-only catalog with 39 px row spacing, matching the catalog branch of
    /// MaxScroll.
    /// </summary>
    private void DrawCatalogPreview()
    {
        float leftX = Side, cardW = _panelW - (Side * 2f);
        Fill(leftX, BodyTop + 2, cardW, 102, Card); Outline(leftX, BodyTop + 2, cardW, 102, Border); Fill(leftX, BodyTop + 2, 6, 102, Purple);
        Text(leftX + Gap, BodyTop + 10, cardW - 285, 33, "ITEM CATALOG  /  READ-ONLY INVESTIGATION", _heading);
        Text(leftX + Gap, BodyTop + 47, cardW - 270, 43, Plugin.ScrollCatalogStatus ?? "", _smallHint);
        DrawButton(leftX + cardW - 240, BodyTop + Gap, 213, 42, "BACK TO TEST LAB");
        DrawButton(leftX + cardW - 466, BodyTop + Gap, 212, 42, "FILTER NATIVE CARDS", Plugin.ScrollOnlyReady);
        float y = BodyTop + 124f;
        if (Plugin.ScrollCatalogPreview.Count == 0)
        { Text(leftX + Gap, y + 17, cardW - 36, 40, "No items available. Check LogOutput.log for CATALOG STEP messages.", _smallHint); return; }
        // Each entry is drawn as plain text; rows only partly inside the list area are skipped.
        for (int i = 0; i < Plugin.ScrollCatalogPreview.Count; i++)
        {
            float rowY = y + i * 39 - _labScroll;
            if (rowY < y || rowY + 35 > BodyBottom) continue;
            Fill(leftX + 12, rowY, cardW - 24, 35f, i % 2 == 0 ? CardAlt : Card);
            Text(leftX + 25, rowY, cardW - 54, 35f, Plugin.ScrollCatalogPreview[i], _label);
        }
    }

    /// <summary>
    /// Footer button widths and order must match the footer hit tests in HandlePointerDown; labels
    /// change with the active tab and panel width.
    /// </summary>
    private void DrawFooter()
    {
        Line(Side, FooterTop - 3, _panelW - (Side * 2f), Border);
        // The guard gives a zero-height fill, which Fill skips, if FooterTop is not positive.
        Fill(2f, FooterTop, _panelW - 4f, FooterTop > 0f ? _panelH - FooterTop - 2f : 0f, Header);
        bool iconFooter = _panelW < 1070f;
        float resetW = iconFooter ? 168f : 265f, multW = iconFooter ? 145f : 220f, centerW = iconFooter ? 108f : 185f, logW = iconFooter ? 99f : 183f;
        float fx = Side;
        DrawButton(fx, FooterTop + 9f, resetW, 39f, _labTab ? (Plugin.TestChestOnlyMode.Value ? (iconFooter ? "F10 BLOCKED" : "F10 DISABLED - CHEST MODE") : (iconFooter ? "F10 SCROLL" : "OPEN SCROLL NOW")) : _spellTab ? (iconFooter ? "RESET SPELL" : "RESET SELECTED SPELL") : (iconFooter ? "RESET STATS" : "RESET STAT BONUSES"));
        fx += resetW + 8f;
        DrawButton(fx, FooterTop + 9f, multW, 39f, _labTab ? (iconFooter ? "RELOAD CFG" : "RELOAD SETTINGS") : (iconFooter ? "RESET MULT." : "RESET MULTIPLIERS"));
        fx += multW + 8f;
        DrawButton(fx, FooterTop + 9f, centerW, 39f, iconFooter ? "CENTER" : "CENTER WINDOW");
        fx += centerW + 8f;
        DrawButton(fx, FooterTop + 9f, logW, 39f, _labTab ? (iconFooter ? "F9 LOG" : "F9 DIAGNOSTICS") : (iconFooter ? "F9 LOG" : "F9 DIAGNOSTICS"));
        // The hint text appears only at 1500 px and wider, where it fits between the log button
        // and the scroll arrows.
        if (_panelW >= 1500f) Text(fx + logW + 24f, FooterTop + 9f, _panelW - (fx + logW + 175f), 39f, "MOUSE WHEEL TO SCROLL  |  DRAG CORNER TO RESIZE", _hint);
        DrawButton(_panelW - 125f, FooterTop + 9f, 38f, 39f, "^");
        DrawButton(_panelW - 82f, FooterTop + 9f, 38f, 39f, "v");
        // The resize grip highlights on hover or during a resize, using the same 43 px corner
        // HandlePointerDown tests.
        bool resizeHover = Hover(_panelW - 43f, _panelH - 43f, 43f, 43f);
        Fill(_panelW - 40f, _panelH - 40f, 39f, 39f, resizeHover || _resizing ? Accent : new Color(.130f, .380f, .430f, 1f));
        Text(_panelW - 35f, _panelH - 40f, 33f, 36f, "///", _activeTabText);
    }

    /// <summary>
    /// Sets the window matrix, draws the frame, tabs, settings, active view, footer and modal in
    /// that order, and restores GUI.matrix and GUI.color in finally.
    /// </summary>
    private void Draw()
    {
        var oldMatrix = GUI.matrix;
        var oldColor = GUI.color;
        try
        {
            // A low depth value asks Unity to layer this OnGUI output above GUI drawn at higher
            // depths.
            GUI.depth = -1000;
            // Translation to the window position and uniform scale make every later coordinate a
            // logical panel coordinate, which UpdateHover inverts for hit tests.
            GUI.matrix = Matrix4x4.TRS(new Vector3(_windowX, _windowY, 0f), Quaternion.identity, new Vector3(_scale, _scale, 1f));
            EnsureStyles();
            // A translucent shadow fills the full panel and the opaque background is inset by 2
            // px, leaving a thin dark edge.
            Fill(0, 0, _panelW, _panelH, new Color(0, 0, 0, 0.37f));
            Fill(2, 2, _panelW - 4, _panelH - 4, Background); Outline(2, 2, _panelW - 4, _panelH - 4, Border);
            Fill(2, 2, _panelW - 4, 60, Header); Fill(2, 61, _panelW - 4, 64, Nav); Line(2, 60, _panelW - 4, Border);
            Text(30, 5, Math.Min(720f, _panelW - 125f), 48, "SPELL BRIGADE  /  STAT EDITOR", _title);
            if (_panelW >= 1190f) Text(_panelW - 450f, 7, 345f, 46, "v" + Plugin.Version + "  |  DRAG TITLE BAR TO MOVE", _hint);
            DrawButton(_panelW - 76f, 10f, 52f, 42f, "X");
            DrawTab(Side, 74f, TabOneWidth, RowH, "CHARACTER STATS", !_spellTab && !_labTab);
            DrawTab(TabTwoX, 74f, TabTwoWidth, RowH, "SPELL STATS", _spellTab && !_labTab);
            DrawTab(TabThreeX, 74f, TabThreeWidth, RowH, "SCROLL OPTIONS (F11)", _labTab);
            if (_panelW >= 1290f) Text(TabThreeX + TabThreeWidth + 22f, 77f, _panelW - (TabThreeX + TabThreeWidth + Side + 30f), 38f, Plugin.Status, _subtitle);
            if (!_labTab)
            {
                DrawSettings();
                // Wide layouts show the last action (or the multiplayer-safe notice) beside the settings;
                // narrow layouts show it below the second settings row.
                if (_panelW >= 1370f)
                Text(Side + 5f, 193, _panelW - (Side * 2f) - 10f, 32,
                    Plugin.SafetyBlocksChanges ? "MULTIPLAYER SAFE: editing disabled until solo mode is verified" : "Last action: " + _feedback, _smallHint);
                else
                Text(Side + 5f, 238, _panelW - (Side * 2f) - 10f, 32, "Last action: " + _feedback, _smallHint);
            }
            // The footer is drawn after the body and the modal last, so each covers what came
            // before it.
            if (_labTab) DrawLab();
            else if (_spellTab) DrawSpellView();
            else DrawCharacterView();
            DrawFooter();
            // The modal draws over the whole panel, including the footer.
            if (_exactInputOpen) DrawExactInputModal();
        }
        finally { GUI.matrix = oldMatrix; GUI.color = oldColor; }
    }
}
