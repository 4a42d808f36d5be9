// Stand-in for Unity Localization (UnityEngine.Localization, .Settings, .Tables): string tables by name,
// which the game side puts in LocalizationSettings.StringDatabase.Tables. There is one locale only.
using System.Collections.Generic;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public class Locale
    {
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        public static Locale ProjectLocale { get; } = new Locale();

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
    }

    public class LocalizedStringDatabase
    {
        public readonly Dictionary<string, StringTable> Tables = new Dictionary<string, StringTable>();

        // Null for a table the game does not have.
        public StringTable GetTable(string tableReference, Locale locale)
        {
            StringTable table;
            return Tables.TryGetValue(tableReference, out table) ? table : null;
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    public class StringTable
    {
        readonly Dictionary<string, StringTableEntry> entries = new Dictionary<string, StringTableEntry>();

        public StringTableEntry GetEntry(string key)
        {
            StringTableEntry entry;
            return entries.TryGetValue(key, out entry) ? entry : null;
        }

        public StringTableEntry AddEntry(string key, string localized)
        {
            var entry = new StringTableEntry { Value = localized };
            entries[key] = entry;
            return entry;
        }
    }

    public class StringTableEntry
    {
        public string Value { get; set; }
    }
}
