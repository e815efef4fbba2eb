// Stand-in for the BepInEx 6 IL2CPP loader's API: the plug-in attribute, BasePlugin, a settings file
// really kept in BepInEx/config/<guid>.cfg and a log appended to BepInEx/LogOutput.log, both under
// the game folder (the current directory).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public const string LogPath = "BepInEx/LogOutput.log";
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);

        private void Write(string level, object data)
        {
            string line = $"[{level,-7}:{SourceName}] {data}";
            Console.WriteLine(line);
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
            File.AppendAllText(LogPath, line + Environment.NewLine);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; init; }
        public string Key { get; init; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; init; }
        public string Description { get; init; }
        public abstract object BoxedValue { get; }
        internal abstract string Text { get; }
        internal abstract void Parse(string text);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;
        internal ConfigEntry(ConfigFile file, T value) { _file = file; _value = value; }

        /// <summary>Setting a different value saves the file, as BepInEx does.</summary>
        public T Value
        {
            get => _value;
            set { if (Equals(_value, value)) return; _value = value; _file.Save(); }
        }

        public override object BoxedValue => _value;

        internal override string Text => _value is bool b ? (b ? "true" : "false") : Convert.ToString(_value, CultureInfo.InvariantCulture);

        internal override void Parse(string text)
        {
            try { _value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
            catch (FormatException) { }
        }
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new();
        private Dictionary<string, string> _onDisk = new();
        public string ConfigFilePath { get; }
        /// <summary>Every bound setting, in the order bound.</summary>
        public IReadOnlyList<ConfigEntryBase> Values => _entries;

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            Read();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Binding the same section and key again adds a second entry in this stub, whereas
            // BepInEx returns the entry already bound.
            var entry = new ConfigEntry<T>(this, defaultValue) { Definition = new() { Section = section, Key = key }, Description = description };
            TakeFromDisk(entry);
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Reads the file again; each bound setting found in it takes the file's value.</summary>
        public void Reload()
        {
            Read();
            foreach (var entry in _entries) TakeFromDisk(entry);
        }

        private void TakeFromDisk(ConfigEntryBase entry)
        {
            if (_onDisk.TryGetValue(entry.Definition.Section + "." + entry.Definition.Key, out var text)) entry.Parse(text);
        }

        public void Save()
        {
            var lines = new List<string>();
            foreach (var section in _entries.GroupBy(e => e.Definition.Section))
            {
                lines.Add("[" + section.Key + "]");
                foreach (var entry in section)
                    lines.AddRange(new[] { "", "# " + entry.Description, entry.Definition.Key + " = " + entry.Text });
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, lines);
        }

        private void Read()
        {
            _onDisk = new Dictionary<string, string>();
            if (!File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) _onDisk[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        /// <summary>Every component added with AddComponent; the host runs their Awake, Update and OnGUI.</summary>
        public static readonly List<MonoBehaviour> Components = new();
        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public abstract void Load();

        public T AddComponent<T>() where T : MonoBehaviour
        {
            if (!ClassInjector.Registered.Contains(typeof(T)))
                throw new InvalidOperationException(typeof(T).Name + " was not registered with ClassInjector");
            var component = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero);
            Components.Add(component);
            return component;
        }
    }
}
