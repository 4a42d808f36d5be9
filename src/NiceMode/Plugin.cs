/*
 * A BepInEx plugin that loads replacement UI text and truck-screen dialogue from tab-separated
 * files, then uses Harmony postfixes to change game state. The postfixes rewrite localization
 * tables, the truck screen's nickname and message pools, level fog, light and bloom values,
 * post-process color grading, and material colors. Awake binds all config entries, fills the
 * static text caches and only then installs patches. Look patches are installed only when their
 * toggle is on at startup, so flipping those toggles needs a restart. Sets of instance IDs keep
 * each level and material from being edited more than once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.Rendering.PostProcessing;

namespace NiceMode
{
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "solrivan.NiceMode";
        public const string NAME = "Nice Mode";
        public const string VERSION = "0.1.1";

        internal static ManualLogSource Log;
        /// <summary>
        /// Folder containing the plugin assembly; ReadDataLines looks here for loose data files
        /// before falling back to embedded resources.
        /// </summary>
        internal static string PluginDir;

        internal static ConfigEntry<bool> EnableTextOverrides;
        internal static ConfigEntry<bool> EnableFriendLines;
        internal static ConfigEntry<string> FriendName;

        internal static ConfigEntry<bool> EnableColorGrade;
        internal static ConfigEntry<float> Saturation;
        internal static ConfigEntry<float> Contrast;
        internal static ConfigEntry<float> ShadowLift;

        internal static ConfigEntry<bool> EnableLevelMood;
        internal static ConfigEntry<string> FogColorHex;
        internal static ConfigEntry<string> AmbientColorHex;
        internal static ConfigEntry<float> FogDistanceMultiplier;
        internal static ConfigEntry<float> Bloom;

        internal static ConfigEntry<bool> EnablePastelMaterials;
        internal static ConfigEntry<float> PastelStrength;
        internal static ConfigEntry<bool> PastelMonsters;
        internal static ConfigEntry<float> MonsterGlow;

        void Awake()
        {
            // Log and PluginDir must be set before the loaders below, which write to the log and
            // build paths from this folder.
            Log = Logger;
            PluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            EnableTextOverrides = Config.Bind("Text", "EnableTextOverrides", true,
                "Cheerful names for levels, monsters, items, upgrades and HUD text (Localization/*.tsv).");
            EnableFriendLines = Config.Bind("Text", "EnableFriendLines", true,
                "Replace the Taxman's truck-screen dialogue with Your Best Friend's lines (TaxmanLines.tsv).");
            FriendName = Config.Bind("Text", "FriendName", "Your Best Friend :)",
                "Nickname shown for the Taxman on the truck screen.");

            EnableColorGrade = Config.Bind("Look", "EnableColorGrade", true,
                "Bright, saturated, lifted-shadow color grade. The heart of Nice Mode.");
            Saturation = Config.Bind("Look", "Saturation", 45f,
                new ConfigDescription("Extra saturation added to the game's color grading (-100..100).", new AcceptableValueRange<float>(-100f, 100f)));
            Contrast = Config.Bind("Look", "Contrast", -15f,
                new ConfigDescription("Contrast adjustment added to the game's color grading. Negative = softer, dreamier.", new AcceptableValueRange<float>(-100f, 100f)));
            ShadowLift = Config.Bind("Look", "ShadowLift", 0.18f,
                new ConfigDescription("How much to brighten the darkest parts of the image (0 = game default, 0.5 = very washed out).", new AcceptableValueRange<float>(0f, 0.6f)));

            EnableLevelMood = Config.Bind("Look", "EnableLevelMood", true,
                "Rewrite every level's fog, ambient light, bloom and vignette to a pastel mood.");
            FogColorHex = Config.Bind("Look", "FogColor", "#F6B8E0", "Fog color (hex). Cotton-candy pink by default.");
            AmbientColorHex = Config.Bind("Look", "AmbientColor", "#C9B8F5", "Ambient light color (hex). Soft lavender by default.");
            FogDistanceMultiplier = Config.Bind("Look", "FogDistanceMultiplier", 1.6f,
                new ConfigDescription("Multiplies fog start/end distance so rooms feel airier.", new AcceptableValueRange<float>(0.5f, 4f)));
            Bloom = Config.Bind("Look", "Bloom", 6f,
                new ConfigDescription("Bloom intensity for every level. Vanilla levels sit around 1-3.", new AcceptableValueRange<float>(0f, 20f)));

            EnablePastelMaterials = Config.Bind("Look", "EnablePastelMaterials", true,
                "Re-tint world and prop materials toward a pastel palette when a level is generated.");
            PastelStrength = Config.Bind("Look", "PastelStrength", 0.7f,
                new ConfigDescription("How far material colors move toward their pastel target (0 = off, 1 = full pastel).", new AcceptableValueRange<float>(0f, 1f)));
            PastelMonsters = Config.Bind("Look", "PastelMonsters", true,
                "Also pastelize monster materials. Baby-pink Headman, anyone?");
            MonsterGlow = Config.Bind("Look", "MonsterGlow", 0.35f,
                new ConfigDescription("Soft emissive glow added to monsters so pastel shows even on dark textures (0 = none, 1 = neon plush).", new AcceptableValueRange<float>(0f, 1f)));

            // Data is cached before patching so the postfixes find filled dictionaries; it loads
            // even when the text toggles are off, because those toggles are only checked when the
            // text is applied.
            LoadTextOverrides();
            LoadFriendLines();

            // Localization and truck patches are always installed and check their toggles at call
            // time; level mood and color grade need their toggle now, and pastel materials also
            // need a strength above zero.
            var harmony = new Harmony(GUID);
            harmony.PatchAll(typeof(LocalizationPatches));
            harmony.PatchAll(typeof(TruckScreenPatches));
            if (EnableLevelMood.Value) harmony.PatchAll(typeof(LevelMoodPatches));
            if (EnableColorGrade.Value) harmony.PatchAll(typeof(ColorGradePatches));
            if (EnablePastelMaterials.Value && PastelStrength.Value > 0f) harmony.PatchAll(typeof(PastelPatches));

            Log.LogInfo(NAME + " " + VERSION + " loaded. Everything is fine. :)");
        }

        // ---------------------------------------------------------------
        // Text + dialogue data (small, loaded once, cached in memory)
        // ---------------------------------------------------------------

        internal static Dictionary<string, List<string>> FriendLines = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Table name (HUD, Menu, Game) mapped to key/replacement pairs; written once by
        /// LoadTextOverrides and read by ApplyTextOverrides whenever LocalizationManager wakes.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, string>> TextOverrides = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// A file under the plugin folder overrides the embedded resource of the same data; if
        /// neither exists it returns an empty array and a null source, which callers treat as "no
        /// data".
        /// </summary>
        static string[] ReadDataLines(string relativePath, string resourceName, out string source)
        {
            // Relative paths are written with forward slashes and converted so they also resolve
            // on platforms with a different separator.
            string path = Path.Combine(PluginDir, relativePath.Replace('/', Path.DirectorySeparatorChar));
            if (File.Exists(path))
            {
                source = path;
                return File.ReadAllLines(path);
            }
            var asm = Assembly.GetExecutingAssembly();
            using (var stream = asm.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    source = null;
                    return new string[0];
                }
                using (var reader = new StreamReader(stream))
                {
                    source = "embedded:" + resourceName;
                    // Splitting on both CRLF and LF handles either line ending; empty pieces are
                    // kept here and dropped by the callers' blank-line check.
                    return reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                }
            }
        }

        static void LoadTextOverrides()
        {
            // Each name is both the file stem (Localization/HUD.tsv) and the string table looked
            // up later, so a new table needs a matching file and resource name.
            string[] tables = new[] { "HUD", "Menu", "Game" };
            foreach (var table in tables)
            {
                string source;
                var lines = ReadDataLines("Localization/" + table + ".tsv", "NiceMode." + table + ".tsv", out source);
                if (source == null) { Log.LogWarning("No data for table " + table); continue; }
                var entries = new Dictionary<string, string>();
                foreach (var raw in lines)
                {
                    // Removes a leading byte-order mark so it cannot become part of the first key.
                    var line = raw.TrimStart('\uFEFF');
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;
                    int tab = line.IndexOf('\t');
                    // IndexOf returns -1 for lines with no tab and 0 for lines starting with one;
                    // both are skipped, so every key is non-empty before trimming.
                    if (tab <= 0) continue;
                    // Keys are trimmed, values are not; a literal backslash-n becomes a newline,
                    // so "LEVEL_1<tab>Happy\nPlace" stores "Happy", line break, "Place". A
                    // repeated key overwrites the earlier one.
                    entries[line.Substring(0, tab).Trim()] = line.Substring(tab + 1).Replace("\\n", "\n");
                }
                TextOverrides[table] = entries;
                Log.LogInfo("Loaded " + entries.Count + " text overrides for table " + table + " from " + source);
            }
        }

        /// <summary>
        /// Unlike the text tables, repeated keys accumulate: every line for a message name is
        /// appended to that name's pool in file order.
        /// </summary>
        static void LoadFriendLines()
        {
            string source;
            var lines = ReadDataLines("TaxmanLines.tsv", "NiceMode.TaxmanLines.tsv", out source);
            if (source == null) { Log.LogWarning("TaxmanLines.tsv not found."); return; }
            foreach (var raw in lines)
            {
                var line = raw.TrimStart('\uFEFF');
                if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;
                int tab = line.IndexOf('\t');
                if (tab <= 0) continue;
                string key = line.Substring(0, tab).Trim();
                // The value keeps everything after the first tab untouched; no trimming and no
                // backslash-n conversion happen here.
                string value = line.Substring(tab + 1);
                List<string> list;
                // Two lines "Greeting<tab>Hi" and "greeting<tab>Hey" land in one pool of two
                // entries, since the dictionary ignores key case.
                if (!FriendLines.TryGetValue(key, out list))
                {
                    list = new List<string>();
                    FriendLines[key] = list;
                }
                list.Add(value);
            }
            Log.LogInfo("Loaded Best Friend dialogue for " + FriendLines.Count + " message types from " + source);
        }

        /// <summary>
        /// Pushes the cached overrides into the game's string tables for the project locale only;
        /// entries in other locales are untouched.
        /// </summary>
        internal static void ApplyTextOverrides()
        {
            if (!EnableTextOverrides.Value) return;
            int applied = 0;
            foreach (var tableEntry in TextOverrides)
            {
                // Each table is wrapped separately so a failure in one table is logged and the
                // remaining tables are still processed.
                try
                {
                    var table = LocalizationSettings.StringDatabase.GetTable(tableEntry.Key, LocalizationSettings.ProjectLocale);
                    if (table == null)
                    {
                        Log.LogWarning("String table not found: " + tableEntry.Key);
                        continue;
                    }
                    foreach (var kv in tableEntry.Value)
                    {
                        var entry = table.GetEntry(kv.Key);
                        // Existing keys get their value replaced and unknown keys are added as new
                        // entries; both count toward the logged total.
                        if (entry != null) entry.Value = kv.Value;
                        else table.AddEntry(kv.Key, kv.Value);
                        applied++;
                    }
                }
                catch (Exception e)
                {
                    Log.LogError("Failed applying overrides to table " + tableEntry.Key + ": " + e.Message);
                }
            }
            Log.LogInfo("Applied " + applied + " cheerful text overrides.");
        }

        // ---------------------------------------------------------------
        // Small shared helpers
        // ---------------------------------------------------------------

        internal static Color ParseHex(string hex, Color fallback)
        {
            // Any string TryParseHtmlString rejects, such as an empty or malformed hex value,
            // yields the fallback color instead of throwing.
            Color c;
            return ColorUtility.TryParseHtmlString(hex, out c) ? c : fallback;
        }
    }

    // =====================================================================
    // Localization: apply cheerful text once the string databases exist.
    // =====================================================================
    [HarmonyPatch(typeof(LocalizationManager), "Awake")]
    internal static class LocalizationPatches
    {
        /// <summary>
        /// Runs after LocalizationManager.Awake, when the string database can be queried, and
        /// applies the cached text each time that Awake runs.
        /// </summary>
        [HarmonyPostfix]
        static void Postfix()
        {
            Plugin.ApplyTextOverrides();
        }
    }

    // =====================================================================
    // Truck telephone: the Taxman's nickname and message pools.
    // =====================================================================
    [HarmonyPatch(typeof(TruckScreenText), "Start")]
    internal static class TruckScreenPatches
    {
        /// <summary>
        /// Private fields found by name; if the game has no such field the lookup is null and the
        /// matching assignment is skipped.
        /// </summary>
        static readonly FieldInfo NicknameField = AccessTools.Field(typeof(TruckScreenText), "nicknameTaxman");
        static readonly FieldInfo CurrentNicknameField = AccessTools.Field(typeof(TruckScreenText), "currentNickname");

        [HarmonyPostfix]
        static void Postfix(TruckScreenText __instance)
        {
            try
            {
                // The nickname is replaced regardless of EnableFriendLines; an empty FriendName
                // leaves the game's own nickname in place.
                if (NicknameField != null && !string.IsNullOrEmpty(Plugin.FriendName.Value))
                {
                    NicknameField.SetValue(__instance, Plugin.FriendName.Value);
                    if (CurrentNicknameField != null) CurrentNicknameField.SetValue(__instance, Plugin.FriendName.Value);
                }

                // Pool replacement below is skipped when friend lines are disabled or the screen
                // has no pages, but the nickname change above still stands.
                if (!Plugin.EnableFriendLines.Value || __instance.pages == null) return;
                int replaced = 0;
                foreach (var page in __instance.pages)
                {
                    if (page == null || page.textLines == null) continue;
                    foreach (var line in page.textLines)
                    {
                        if (line == null || string.IsNullOrEmpty(line.messageName)) continue;
                        List<string> pool;
                        // Lookup ignores case because FriendLines was built with
                        // OrdinalIgnoreCase; names with no pool or an empty pool keep their
                        // original lines.
                        if (!Plugin.FriendLines.TryGetValue(line.messageName, out pool) || pool.Count == 0) continue;
                        // A fresh list per message keeps each screen's lines separate from the
                        // shared cached pool.
                        line.textLines = new List<string>(pool);
                        replaced++;
                    }
                }
                Plugin.Log.LogInfo("Your Best Friend rewrote " + replaced + " truck screen message pools.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("TruckScreenText patch failed: " + e);
            }
        }
    }

    // =====================================================================
    // Level mood: pastel fog/light/bloom on every level definition at boot.
    // =====================================================================
    [HarmonyPatch(typeof(RunManager), "Awake")]
    internal static class LevelMoodPatches
    {
        /// <summary>
        /// Instance IDs of levels already edited; needed because FogStartDistance and
        /// FogEndDistance are multiplied, which would compound on every later RunManager.Awake.
        /// </summary>
        static readonly System.Collections.Generic.HashSet<int> Done = new System.Collections.Generic.HashSet<int>();

        [HarmonyPostfix]
        static void Postfix(RunManager __instance)
        {
            try
            {
                int count = 0;
                // Only regular, shop and arena levels are counted in the log; lobby and tutorial
                // are edited but not counted.
                count += Apply(__instance.levels);
                count += Apply(__instance.levelShop);
                count += Apply(__instance.levelArena);
                Apply(__instance.levelLobby);
                Apply(__instance.levelTutorial);
                Plugin.Log.LogInfo("Pastel mood applied to " + count + " level definitions.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Level mood patch failed: " + e);
            }
        }

        static int Apply(List<Level> levels)
        {
            if (levels == null) return 0;
            int n = 0;
            foreach (var level in levels)
                if (Apply(level)) n++;
            return n;
        }

        static bool Apply(Level level)
        {
            // The ID is recorded before editing, so a level reached through two lists is changed
            // only once.
            if (level == null || Done.Contains(level.GetInstanceID())) return false;
            Done.Add(level.GetInstanceID());

            // The fallbacks are used only when the configured hex strings fail to parse.
            var fog = Plugin.ParseHex(Plugin.FogColorHex.Value, new Color(0.96f, 0.72f, 0.88f));
            var ambient = Plugin.ParseHex(Plugin.AmbientColorHex.Value, new Color(0.79f, 0.72f, 0.96f));

            level.FogColor = fog;
            // With start 10 and multiplier 1.6 the fog now starts at 16; without the Done set a
            // second pass would push it to 25.6.
            level.FogStartDistance *= Plugin.FogDistanceMultiplier.Value;
            level.FogEndDistance *= Plugin.FogDistanceMultiplier.Value;
            level.AmbientColor = ambient;
            // Moves 70% of the way from the level's own adaptation color to the configured
            // ambient, so a little of the original tint remains.
            level.AmbientColorAdaptation = Color.Lerp(level.AmbientColorAdaptation, ambient, 0.7f);
            level.ColorTemperature = 12f;
            level.ColorFilter = Color.Lerp(level.ColorFilter, new Color(1f, 0.93f, 0.98f), 0.8f);
            level.BloomIntensity = Plugin.Bloom.Value;
            // Only lowers the threshold: 1.2 becomes 0.9, while 0.5 stays 0.5.
            level.BloomThreshold = Mathf.Min(level.BloomThreshold, 0.9f);
            level.VignetteIntensity = 0f;
            level.VignetteColor = fog;
            return true;
        }
    }

    // =====================================================================
    // Color grading: bigger saturation/contrast, lifted shadows so nothing
    // in the dungeon is ever completely black.
    // =====================================================================
    [HarmonyPatch(typeof(PostProcessing), "Setup")]
    internal static class ColorGradePatches
    {
        /// <summary>
        /// Private PostProcessing fields read and written through reflection; any that are absent
        /// become null and their step is skipped.
        /// </summary>
        static readonly FieldInfo ColorGradingField = AccessTools.Field(typeof(PostProcessing), "colorGrading");
        static readonly FieldInfo SatBaseField = AccessTools.Field(typeof(PostProcessing), "colorGradingSaturation");
        static readonly FieldInfo ConBaseField = AccessTools.Field(typeof(PostProcessing), "colorGradingContrast");

        [HarmonyPostfix]
        static void Postfix(PostProcessing __instance)
        {
            try
            {
                var grading = ColorGradingField == null ? null : ColorGradingField.GetValue(__instance) as ColorGrading;
                if (grading == null)
                {
                    Plugin.Log.LogWarning("ColorGrading not found on PostProcessing.");
                    return;
                }

                // Offsets are added to the component's current values and clamped; game saturation
                // 10 plus 45 gives 55, while 80 plus 45 is clamped to 100.
                float baseSat = grading.saturation.value + Plugin.Saturation.Value;
                float baseCon = grading.contrast.value + Plugin.Contrast.Value;
                baseSat = Mathf.Clamp(baseSat, -100f, 100f);
                baseCon = Mathf.Clamp(baseCon, -100f, 100f);

                grading.saturation.value = baseSat;
                grading.contrast.value = baseCon;
                // The component's own stored saturation and contrast fields get the same results,
                // so code reading those fields sees the graded values.
                if (SatBaseField != null) SatBaseField.SetValue(__instance, baseSat);
                if (ConBaseField != null) ConBaseField.SetValue(__instance, baseCon);

                float lift = Plugin.ShadowLift.Value;
                // With lift 0 the game's lift, gamma and gain stay as they are.
                if (lift > 0f)
                {
                    // Each parameter's override flag is set so the post-process stack uses the new
                    // value instead of the profile default.
                    grading.lift.overrideState = true;
                    grading.lift.value = new Vector4(1f, 0.96f, 1f, lift);
                    grading.gamma.overrideState = true;
                    // Gamma and gain scale with lift: the default 0.18 gives gamma 0.063 and gain
                    // 0.045 in the w component.
                    grading.gamma.value = new Vector4(1f, 1f, 1f, lift * 0.35f);
                    grading.gain.overrideState = true;
                    grading.gain.value = new Vector4(1f, 1f, 1f, lift * 0.25f);
                }

                Plugin.Log.LogInfo("Color grade applied: saturation " + baseSat + ", contrast " + baseCon + ", lift " + lift);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Color grade patch failed: " + e);
            }
        }
    }

    // =====================================================================
    // Pastel materials: hue-targeted shift toward a cotton-candy palette.
    //
    // No per-frame work: each material is visited once.
    // =====================================================================
    internal static class Pastel
    {
        /// <summary>
        /// Visited serves the world pass and MonsterVisited the monster pass; because the sets are
        /// separate, a material can be edited once by each pass.
        /// </summary>
        static readonly System.Collections.Generic.HashSet<int> Visited = new System.Collections.Generic.HashSet<int>();
        static readonly System.Collections.Generic.HashSet<int> MonsterVisited = new System.Collections.Generic.HashSet<int>();
        // Pastel hue wheel: roses, mints, sky blues, butter, lavender, peach.
        static readonly float[] Hues = new[] { 0.9305556f, 0.44444445f, 0.5555556f, 0.15277778f, 0.7638889f, 0.06944445f, 0.5138889f, 0.9722222f };
        /// <summary>
        /// Every property on this list that a material has gets recolored, so a shader exposing
        /// several tint properties has all of them changed.
        /// </summary>
        static readonly string[] ColorProps = { "_Color", "_BaseColor", "_MainColor", "_TintColor", "_ColorTint", "_Tint", "_AlbedoColor" };
        /// <summary>
        /// Shader names are matched case-insensitively; any hit makes the world pass leave the
        /// material alone.
        /// </summary>
        static readonly string[] SkipShaderWords = { "UI", "TextMeshPro", "TMP", "Sprites", "GUI", "Skybox", "Particles" };
        static readonly string[] SkipMaterialWords = { "Player", "player", "Map", "map", "UI", "Cosmetic" };

        /// <summary>
        /// The reason string is used only in the log line.
        /// </summary>
        internal static void PastelizeAll(string reason)
        {
            // Strength is re-clamped to 0..1 and checked here, because the value can differ from
            // the one seen at startup.
            float t = Mathf.Clamp01(Plugin.PastelStrength.Value);
            if (t <= 0f) return;

            int total = 0, skipped = 0;
            Material[] all;
            try
            {
                // FindObjectsOfTypeAll also returns inactive objects and loaded assets, so
                // materials not yet in use are covered too.
                all = Resources.FindObjectsOfTypeAll<Material>();
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Could not enumerate materials: " + e.Message);
                return;
            }

            foreach (var m in all)
            {
                if (m == null) continue;
                int id = m.GetInstanceID();
                if (Visited.Contains(id)) continue;
                // IDs are recorded before the skip test, so a skipped material is never tested or
                // recolored by a later world pass.
                Visited.Add(id);

                if (ShouldSkip(m)) { skipped++; continue; }
                if (Pastelize(m, t)) total++;
            }

            Plugin.Log.LogInfo("Pastelized " + total + " materials (" + skipped + " skipped) after " + reason + ".");
        }

        /// <summary>
        /// Colors are replaced outright rather than blended, so PastelStrength has no effect here;
        /// only PastelMonsters and MonsterGlow apply.
        /// </summary>
        internal static void PastelizeMonster(Component root)
        {
            if (root == null || !Plugin.PastelMonsters.Value) return;
            float glow = Mathf.Clamp01(Plugin.MonsterGlow.Value);
            int count = 0;
            // Passing true includes inactive child renderers; particle renderers are excluded by
            // type here and by shader name below.
            foreach (var r in root.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null || r is ParticleSystemRenderer) continue;
                // sharedMaterials are edited, so every renderer using the same material, including
                // other copies of the monster, shows the change.
                foreach (var m in r.sharedMaterials)
                {
                    if (m == null) continue;
                    int id = m.GetInstanceID();
                    if (MonsterVisited.Contains(id)) continue;
                    MonsterVisited.Add(id);

                    string shaderName = m.shader == null ? string.Empty : m.shader.name;
                    if (shaderName.IndexOf("Particles", StringComparison.OrdinalIgnoreCase) >= 0) continue;

                    // Each material gets its own candy hue from its name.
                    float hue = Hues[Mathf.Abs((m.name ?? string.Empty).GetHashCode()) % Hues.Length];
                    // Body uses saturation 0.4 at full value; trim shifts the hue by 0.08 and
                    // wraps, so a hue of 0.95 gives a trim hue of 0.03.
                    Color body = Color.HSVToRGB(hue, 0.4f, 1f);
                    Color trim = Color.HSVToRGB((hue + 0.08f) % 1f, 0.55f, 1f);

                    // Only alpha survives from the original color, keeping transparency settings
                    // intact.
                    foreach (var prop in ColorProps)
                    {
                        if (!m.HasProperty(prop)) continue;
                        var original = m.GetColor(prop);
                        var candy = body;
                        candy.a = original.a;
                        m.SetColor(prop, candy);
                    }
                    if (m.HasProperty("_FresnelColor")) m.SetColor("_FresnelColor", trim);
                    // The _EMISSION keyword is enabled so emission-capable shaders draw it; each
                    // channel keeps the larger of the existing emission and body times glow.
                    if (glow > 0f && m.HasProperty("_EmissionColor"))
                    {
                        m.EnableKeyword("_EMISSION");
                        var e = m.GetColor("_EmissionColor");
                        Color add = body * glow;
                        m.SetColor("_EmissionColor", new Color(
                            Mathf.Max(e.r, add.r), Mathf.Max(e.g, add.g), Mathf.Max(e.b, add.b), 1f));
                    }
                    count++;
                }
            }
            if (count > 0) Plugin.Log.LogInfo("Candy-coated " + count + " monster materials on " + root.name + ".");
        }

        /// <summary>
        /// Returns true for materials the world pass must not touch: UI-like shaders, player, map,
        /// UI or cosmetic materials, and enemy materials left to the monster pass.
        /// </summary>
        static bool ShouldSkip(Material m)
        {
            string shaderName = m.shader == null ? string.Empty : m.shader.name;
            foreach (var s in SkipShaderWords)
                if (shaderName.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            string matName = m.name ?? string.Empty;
            foreach (var s in SkipMaterialWords)
                if (matName.IndexOf(s, StringComparison.Ordinal) >= 0) return true;
            if (matName.IndexOf("Enemy", StringComparison.OrdinalIgnoreCase) >= 0
                || matName.IndexOf("Headman", StringComparison.Ordinal) >= 0
                || matName.IndexOf("HeadGrabber", StringComparison.Ordinal) >= 0)
                return true;
            return false;
        }

        /// <summary>
        /// Blends each present color property toward a pastel target and returns whether any
        /// property existed.
        /// </summary>
        static bool Pastelize(Material m, float t)
        {
            bool changed = false;
            // Hue taken from the material name, used when the color is too gray or dark to have a
            // meaningful hue of its own.
            float hue = Hues[Mathf.Abs((m.name ?? string.Empty).GetHashCode()) % Hues.Length];
            foreach (var prop in ColorProps)
            {
                if (!m.HasProperty(prop)) continue;
                var c = m.GetColor(prop);
                float alpha = c.a;

                float h, s, v;
                Color.RGBToHSV(c, out h, out s, out v);
                // Below saturation 0.18 or value 0.25 the name hue is used; otherwise the color's
                // own hue is kept. Red (0.8, 0.1, 0.1) keeps hue 0, targets (0.9, 0.558, 0.558),
                // and at strength 0.7 becomes about (0.87, 0.42, 0.42).
                float targetHue = (s < 0.18f || v < 0.25f) ? hue : h;
                var targetCol = Color.HSVToRGB(targetHue, 0.38f, Mathf.Max(v, 0.9f));
                var newCol = Color.Lerp(c, targetCol, t);
                newCol.a = alpha;
                m.SetColor(prop, newCol);
                changed = true;
            }
            // Emission changes only when a base color changed and the emission is visibly lit; hue
            // and brightness stay while saturation moves toward 0.45 by strength times 0.6, which
            // is 0.42 at the default strength.
            if (changed && m.HasProperty("_EmissionColor"))
            {
                var e = m.GetColor("_EmissionColor");
                if (e.maxColorComponent > 0.05f)
                {
                    float h, s, v;
                    Color.RGBToHSV(e, out h, out s, out v);
                    m.SetColor("_EmissionColor", Color.Lerp(e, Color.HSVToRGB(h, 0.45f, v), t * 0.6f));
                }
            }
            return changed;
        }
    }

    /// <summary>
    /// These postfixes are installed only when pastel materials are enabled with a strength above
    /// zero at startup.
    /// </summary>
    [HarmonyPatch]
    internal static class PastelPatches
    {
        /// <summary>
        /// After a level is generated its materials are in memory, so the world pass runs then.
        /// </summary>
        [HarmonyPatch(typeof(LevelGenerator), "GenerateDone")]
        [HarmonyPostfix]
        static void AfterGenerate()
        {
            Pastel.PastelizeAll("level generation");
        }

        /// <summary>
        /// Shares its target with ColorGradePatches; a second world pass here catches materials
        /// loaded with a scene, and the Visited set skips already handled ones.
        /// </summary>
        [HarmonyPatch(typeof(PostProcessing), "Setup")]
        [HarmonyPostfix]
        static void AfterPostSetup()
        {
            Pastel.PastelizeAll("scene setup");
        }

        /// <summary>
        /// Recolors each enemy as it spawns, covering monsters created after level generation.
        /// </summary>
        [HarmonyPatch(typeof(EnemyParent), "Spawn")]
        [HarmonyPostfix]
        static void AfterEnemySpawn(EnemyParent __instance)
        {
            Pastel.PastelizeMonster(__instance);
        }

        /// <summary>
        /// Also runs on GenerateDone, picking up enemies already present so they don't wait for a
        /// spawn call.
        /// </summary>
        [HarmonyPatch(typeof(LevelGenerator), "GenerateDone")]
        [HarmonyPostfix]
        static void AfterGenerateMonsters()
        {
            try
            {
                var enemies = Resources.FindObjectsOfTypeAll<EnemyParent>();
                foreach (var e in enemies)
                {
                    // FindObjectsOfTypeAll also returns prefab assets, whose scene is not valid;
                    // only enemies placed in a scene are processed.
                    if (e == null || !e.gameObject.scene.IsValid()) continue;
                    Pastel.PastelizeMonster(e);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Monster pass skipped: " + ex.Message);
            }
        }
    }
}
