// Stand-in for BepInEx (BepInEx, .Configuration, .Logging): the plugin attribute, the plugin base class
// with its log and its settings, read from BepInEx/config/<GUID>.cfg under the working folder.
// The file is only read: a setting it lacks keeps its default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The Version argument is dropped here; BepInEx's attribute keeps it as a Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }

        public string Name { get; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        // Reads "Key = Value" lines under "[Section]" headers; lines starting with # are comments.
        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            var section = string.Empty;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0) values[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description, null));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Each call makes a fresh entry; BepInEx's ConfigFile gives back the entry already
            // bound to the same section and key.
            var entry = new ConfigEntry<T>(configDescription.AcceptableValues) { Value = defaultValue };
            string text;
            if (values.TryGetValue(section + "." + key, out text))
            {
                try
                {
                    entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    // A value that does not read as T leaves the default.
                }
            }
            return entry;
        }
    }

    public class ConfigDescription
    {
        /// <summary>
        /// The description text is thrown away; BepInEx keeps it and writes it above the setting in
        /// the .cfg file.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues)
        {
            AcceptableValues = acceptableValues;
        }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        readonly T min, max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        public override object Clamp(object value)
        {
            var v = (T)value;
            return v.CompareTo(min) < 0 ? min : v.CompareTo(max) > 0 ? max : v;
        }
    }

    public class ConfigEntry<T>
    {
        readonly AcceptableValueBase acceptableValues;
        T value;

        internal ConfigEntry(AcceptableValueBase acceptableValues)
        {
            this.acceptableValues = acceptableValues;
        }

        // Kept inside the setting's acceptable range.
        public T Value
        {
            get { return value; }
            // BepInEx also raises SettingChanged and saves the file when a value is set; here the
            // value is only clamped.
            set { this.value = acceptableValues == null ? value : (T)acceptableValues.Clamp(value); }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Log("Info", data);
        }

        public void LogWarning(object data)
        {
            Log("Warning", data);
        }

        public void LogError(object data)
        {
            Log("Error", data);
        }

        void Log(string level, object data)
        {
            Console.WriteLine("[" + level + ": " + sourceName + "] " + data);
        }
    }
}
