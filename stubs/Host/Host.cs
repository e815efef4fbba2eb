// Stand-in for the host program: does what BepInEx and Unity do for the plug-in and no more. It
// finds the [BepInPlugin] class, calls Load(), then runs Unity's frames (Awake once, then Update,
// an OnGUI call per input event and one to draw) while a person plays with plain commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using Game;
using UnityEngine;
using UnityEngine.InputSystem;

public sealed class Host
{
    public const float FrameTime = 0.15f;
    public const string Help = @"Commands:
  start                 start a solo run          join        a second player joins the run
  xp N                  the player gains N XP     endrun      end the run for gold
  chest                 open a chest              pick N      pick visible reward card N (from 1)
  key K                 press F8..F12, Shift+F10, Esc, Enter, Backspace, or a digit
  type DIGITS           type digits and points    wait S      let S seconds pass
  click X Y | click TEXT [#N]    click a point, or the Nth label showing TEXT
  drag X1 Y1 X2 Y2      drag with the left button wheel X Y N  turn the wheel N notches at X Y
  screen                what the window shows     state       the player's real stats, spells, XP and gold
  help                  this text                 quit";

    private readonly TextWriter _out;
    private readonly HashSet<MonoBehaviour> _awake = new();

    public Host(TextWriter output)
    {
        _out = output;
        Keyboard.current = new Keyboard();
        Mouse.current = new Mouse();
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    public static void Main()
    {
        var host = new Host(Console.Out);
        LoadPlugins();
        host.Frame();
        Console.WriteLine("Type help for commands.");
        string line;
        while ((line = Console.ReadLine()) != null && host.Execute(line)) { }
    }

    /// <summary>As BepInEx does: every [BepInPlugin] class in the plug-in assembly is created and loaded.</summary>
    public static void LoadPlugins(string assembly = "StatEditor")
    {
        // Only the one named assembly is searched, and each plugin is created and loaded at once,
        // whereas BepInEx scans every assembly in its plugins folder and orders plugins by their
        // dependencies.
        foreach (var type in Assembly.Load(assembly).GetTypes().Where(t => t.IsSubclassOf(typeof(BasePlugin)) && t.GetCustomAttribute<BepInPlugin>() != null))
            ((BasePlugin)Activator.CreateInstance(type)).Load();
    }

    public void Frame(Action<Keyboard, Mouse> input = null, params Event[] events)
    {
        // Time moves by a fixed 0.15 s per frame, not by real elapsed time as in Unity.
        Time.unscaledTime += FrameTime;
        input?.Invoke(Keyboard.current, Mouse.current);
        var components = BasePlugin.Components.ToList();
        foreach (var component in components)
        {
            // Awake is called on a component's first frame, just before its first Update, and
            // Start and LateUpdate are never sent, while Unity calls Awake when the object is
            // created and Start before the first Update.
            if (_awake.Add(component)) Call(component, "Awake");
            Call(component, "Update");
        }
        foreach (var component in components)
        {
            // Each input event and one closing Repaint get an OnGUI call, with no Layout event
            // before them as Unity's IMGUI sends. The labels are cleared before every call, so
            // after the frame GUI.Labels holds only the last component's Repaint.
            foreach (var e in events.Append(new Event { type = EventType.Repaint }))
            {
                Event.current = e;
                GUI.Labels.Clear();
                Call(component, "OnGUI");
            }
        }
        // A fresh keyboard releases every key after one frame, so no key stays held as it can in
        // Unity's Input System. The mouse keeps isPressed and only loses its per-frame flags.
        Keyboard.current = new Keyboard();
        Mouse.current.leftButton.wasPressedThisFrame = Mouse.current.leftButton.wasReleasedThisFrame = false;
    }

    private static void Call(MonoBehaviour component, string method) =>
        component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);

    public bool Execute(string line)
    {
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        string rest = string.Join(" ", words.Skip(1));
        try
        {
            switch (words[0].ToLowerInvariant())
            {
                case "start": World.StartSoloRun(); Frame(); _out.WriteLine("Solo run started"); break;
                case "join": World.Join(); Frame(); _out.WriteLine("A second player joined the run"); break;
                case "xp": World.Local.AddExperience(Number(words[1])); _out.WriteLine("XP total " + World.Local.Experience); break;
                case "endrun":
                    var reward = World.EndRun();
                    foreach (var field in typeof(GoldReward).GetFields()) _out.WriteLine(field.Name + " = " + field.GetValue(reward));
                    _out.WriteLine("Gold " + World.Local.Gold);
                    break;
                case "chest": RewardScreen.OpenChest(); Frame(); _out.WriteLine("Chest opened"); break;
                case "pick": (RewardScreen.Current ?? throw new InvalidOperationException("No reward screen is open")).Pick(int.Parse(words[1]) - 1); Frame(); break;
                case "key": Press(rest); break;
                case "type": foreach (char c in rest) Press(c.ToString()); break;
                case "click": Click(rest); break;
                case "drag": Drag(Number(words[1]), Number(words[2]), Number(words[3]), Number(words[4])); break;
                case "wheel": Wheel(Number(words[1]), Number(words[2]), Number(words[3])); break;
                case "wait": for (float t = 0f; t < Number(words[1]); t += FrameTime) Frame(); break;
                case "screen": foreach (var (text, rect) in GUI.Labels.Where(l => l.Text != "")) _out.WriteLine(rect + " " + text); break;
                case "state": PrintState(); break;
                case "help": _out.WriteLine(Help); break;
                case "quit": return false;
                default: _out.WriteLine("Unknown command; type help"); break;
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException or FormatException or IndexOutOfRangeException)
        {
            _out.WriteLine("Error: " + ex.Message);
        }
        return true;
    }

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>One frame with the key down (through the Input System and an IMGUI event), then one frame of rest.</summary>
    public void Press(string key)
    {
        bool shift = key.StartsWith("shift+", StringComparison.OrdinalIgnoreCase);
        string name = (shift ? key.Substring(6) : key).ToLowerInvariant();
        string control = name == "esc" ? "escape" : name == "." ? "period" : char.IsDigit(name[0]) ? "digit" + name : name;
        if (Keyboard.current[control] == null) throw new ArgumentException("Unknown key " + key);
        var code = name == "enter" ? KeyCode.Return : name == "esc" ? KeyCode.Escape : name.StartsWith("f") && Enum.TryParse(name, true, out KeyCode f) ? f : KeyCode.None;
        Frame((keyboard, _) =>
        {
            keyboard[control].isPressed = keyboard[control].wasPressedThisFrame = true;
            keyboard.leftShiftKey.isPressed = shift;
        }, new Event { type = EventType.KeyDown, keyCode = code, shift = shift });
        Frame();
    }

    /// <summary>"X Y", or a label's text with an optional "#N" for its Nth copy: the centre of that label.</summary>
    public Vector2 Locate(string target)
    {
        var words = target.Split(' ');
        if (words.Length == 2 && float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) return new Vector2(x, y);
        int hash = target.LastIndexOf(" #", StringComparison.Ordinal);
        bool numbered = hash > 0 && int.TryParse(target.Substring(hash + 2), out _);
        int nth = numbered ? int.Parse(target.Substring(hash + 2)) : 1;
        string text = numbered ? target.Substring(0, hash) : target;
        var rect = GUI.Labels.Where(l => l.Text == text).Skip(nth - 1).Select(l => (Rect?)l.Screen).FirstOrDefault()
            ?? throw new ArgumentException("No label shows " + text);
        return new Vector2(rect.x + rect.width / 2f, rect.y + rect.height / 2f);
    }

    private Event MouseEvent(EventType type, Vector2 at) => new() { type = type, button = 0, mousePosition = at };

    private void MouseFrame(Vector2 at, bool down, bool up, EventType type) => Frame((_, mouse) =>
    {
        // The Input System measures y from the bottom of the screen.
        mouse.position.value = new Vector2(at.x, Screen.height - at.y);
        mouse.leftButton.isPressed = !up;
        mouse.leftButton.wasPressedThisFrame = down;
        mouse.leftButton.wasReleasedThisFrame = up;
    }, MouseEvent(type, at));

    public void Click(string target)
    {
        var at = Locate(target);
        MouseFrame(at, true, false, EventType.MouseDown);
        MouseFrame(at, false, true, EventType.MouseUp);
    }

    public void Drag(float x1, float y1, float x2, float y2)
    {
        MouseFrame(new Vector2(x1, y1), true, false, EventType.MouseDown);
        MouseFrame(new Vector2(x2, y2), false, false, EventType.MouseDrag);
        MouseFrame(new Vector2(x2, y2), false, true, EventType.MouseUp);
    }

    public void Wheel(float x, float y, float notches)
    {
        var e = MouseEvent(EventType.ScrollWheel, new Vector2(x, y));
        e.delta = new Vector2(0f, notches);
        Frame(null, e);
        Frame();
    }

    private void PrintState()
    {
        _out.WriteLine("Cursor " + (Cursor.visible ? "visible" : "hidden") + ", " + Cursor.lockState + "; players in run " + World.Players.Count);
        var player = World.Local;
        _out.WriteLine("XP " + player.Experience + "  Gold " + player.Gold + "  Items: " + string.Join(", ", player.Items));
        _out.WriteLine("Stats: " + string.Join("  ", typeof(PlayerStats).GetFields().Select(f => f.Name + "=" + f.GetValue(player.Stats))));
        foreach (var spell in player.Spells)
            _out.WriteLine("Spell " + spell.Name + ": " + string.Join("  ", spell.GetType().GetFields().Where(f => f.Name != "Name").Select(f => f.Name + "=" + f.GetValue(spell))));
        var screen = RewardScreen.Current;
        _out.WriteLine(screen == null ? "Reward screen closed" : "Reward screen open, " + (screen.Cards.Count - screen.Visible.Count) + " hidden: "
            + string.Join(", ", screen.Visible.Select((c, i) => (i + 1) + ". " + c.Title + (c.IsScroll ? " (scroll)" : ""))));
    }
}
