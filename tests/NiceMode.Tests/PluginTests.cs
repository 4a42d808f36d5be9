/*
 * Drives the Nice Mode plugin against the stub engine with xUnit: a static constructor wakes the
 * plugin once, then each test builds game objects, sends the game method that a patch hooks, and
 * checks the result. The tests share process-wide state: the static localization tables, the
 * plugin's static settings and data, and the list of every object made, which
 * Resources.FindObjectsOfTypeAll reads. The two tests that change a plugin setting or the data
 * folder put them back in finally blocks. xUnit runs the tests of one class one after another, so
 * these changes do not overlap.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

namespace NiceMode.Tests
{
    // Patches are process-wide: the plugin is woken once, as BepInEx does, for the whole run,
    // and each test then sends the game's method as the engine would.
    public class PluginTests
    {
        static PluginTests()
        {
            new GameObject("BepInEx_Manager").AddComponent<Plugin>().gameObject.SendMessage("Awake");
        }

        static T Send<T>(T component, string method) where T : Component
        {
            component.gameObject.SendMessage(method);
            return component;
        }

        static Material NewMaterial(string name, string shader, Color color)
        {
            var material = new Material(new Shader { name = shader }) { name = name };
            material.SetColor("_Color", color);
            return material;
        }

        // ---- load
        [Fact]
        public void AwakeBindsSettingsAndLoadsTheShippedData()
        {
            // These are the shipped defaults, so the checks hold only while the working folder has
            // no config file under BepInEx/config changing them; the stub ConfigFile would read
            // one.
            Assert.True(Plugin.EnableTextOverrides.Value);
            Assert.Equal("#F6B8E0", Plugin.FogColorHex.Value);
            Assert.Equal(45f, Plugin.Saturation.Value);
            Assert.Equal(new[] { "HUD", "Menu", "Game" }, Plugin.TextOverrides.Keys);
            Assert.All(Plugin.TextOverrides.Values, table => Assert.NotEmpty(table));
            Assert.Equal("Bobblehead Buddy", Plugin.TextOverrides["Game"]["ENEMY_HEADMAN"]);
            Assert.Equal(3, Plugin.FriendLines["levelDone"].Count);
        }

        // ---- cheerful text
        static (StringTable hud, StringTable game) GameTables()
        {
            // The database is static, so Clear drops tables left by earlier tests; no Menu table
            // is made, which is the missing table the test name means.
            var tables = LocalizationSettings.StringDatabase.Tables;
            tables.Clear();
            tables["HUD"] = new StringTable();
            tables["HUD"].AddEntry("HUD_HAUL", "Haul");
            tables["Game"] = new StringTable();
            tables["Game"].AddEntry("LEVEL_MANOR", "Manor");
            return (tables["HUD"], tables["Game"]);
        }

        [Fact]
        public void LocalizationAwakeReplacesAndAddsEntriesAndSkipsAMissingTable()
        {
            var (hud, game) = GameTables();
            Send(new GameObject("Localization").AddComponent<LocalizationManager>(), "Awake");
            Assert.Equal("Hugs collected", hud.GetEntry("HUD_HAUL").Value);
            // HUD_GOAL was not in the table before the send, so finding it shows an entry being
            // added, not only replaced.
            Assert.Equal("Friendship goal", hud.GetEntry("HUD_GOAL").Value);
            Assert.Equal("Sunny Cottage", game.GetEntry("LEVEL_MANOR").Value);
        }

        [Fact]
        public void TextOverridesOffLeavesTablesAlone()
        {
            var (hud, _) = GameTables();
            // The setting is static and shared by every test, so it is set back to true in finally
            // even if Awake throws.
            Plugin.EnableTextOverrides.Value = false;
            try
            {
                Send(new GameObject("Localization").AddComponent<LocalizationManager>(), "Awake");
            }
            finally
            {
                Plugin.EnableTextOverrides.Value = true;
            }
            Assert.Equal("Haul", hud.GetEntry("HUD_HAUL").Value);
            Assert.Null(hud.GetEntry("HUD_GOAL"));
        }

        // ---- Best Friend
        [Fact]
        public void TruckScreenStartRenamesTheTaxmanAndRewritesKnownPools()
        {
            var truck = new GameObject("Truck Screen").AddComponent<TruckScreenText>();
            var page = new TruckScreenText.Page();
            foreach (var name in new[] { "welcome", "taxDue" })
                page.textLines.Add(new TruckScreenText.Message { messageName = name, textLines = { "Pay up." } });
            truck.pages.Add(page);

            Send(truck, "Start");
            Assert.Equal("Your Best Friend :)", Traverse.Create(truck).Field("nicknameTaxman").GetValue<string>());
            Assert.Equal("Your Best Friend :)", Traverse.Create(truck).Field("currentNickname").GetValue<string>());
            Assert.Equal(Plugin.FriendLines["welcome"], page.textLines[0].textLines);
            // taxDue is expected to keep its line, while welcome takes the whole pool the plugin
            // loaded under that name.
            Assert.Equal(new[] { "Pay up." }, page.textLines[1].textLines);
        }

        // ---- level mood
        [Fact]
        public void RunManagerAwakeGivesEveryLevelThePastelMoodOnce()
        {
            var run = new GameObject("Run Manager").AddComponent<RunManager>();
            run.levels.Add(new Level { FogStartDistance = 10f, VignetteIntensity = 0.5f });
            run.levelShop.Add(new Level { FogStartDistance = 10f });
            run.levelArena.Add(new Level { FogStartDistance = 10f });
            run.levelLobby = new Level { FogStartDistance = 10f };
            run.levelTutorial = new Level { FogStartDistance = 10f };

            // Awake is sent twice and the checks expect one application's result, for example a
            // fog start of 10 ending at 16, so the second send must not move it further.
            Send(Send(run, "Awake"), "Awake");
            foreach (var level in run.levels.Concat(run.levelShop).Concat(run.levelArena).Append(run.levelLobby).Append(run.levelTutorial))
            {
                // The channels are those of #F6B8E0, the default fog colour checked above: F6, B8
                // and E0 are 246, 184 and 224.
                Assert.Equal(new Color(246 / 255f, 184 / 255f, 224 / 255f), level.FogColor);
                Assert.Equal(new Color(201 / 255f, 184 / 255f, 245 / 255f), level.AmbientColor);
                Assert.Equal(16f, level.FogStartDistance, 3);
                Assert.Equal(6f, level.BloomIntensity);
                Assert.Equal(0f, level.VignetteIntensity);
            }
        }

        // ---- colour grade
        [Fact]
        public void PostProcessingSetupRaisesAndClampsTheGradeAndLiftsShadows()
        {
            var post = new GameObject("Post Processing").AddComponent<PostProcessing>();
            var fields = Traverse.Create(post);
            var grading = fields.Field("colorGrading").GetValue<ColorGrading>();
            // Both start near the limits; the test expects the results held at exactly 100 and
            // -100.
            grading.saturation.value = 80f;
            grading.contrast.value = -90f;

            Send(post, "Setup");
            Assert.Equal(100f, grading.saturation.value);
            Assert.Equal(-100f, grading.contrast.value);
            Assert.Equal(100f, fields.Field("colorGradingSaturation").GetValue<float>());
            Assert.Equal(-100f, fields.Field("colorGradingContrast").GetValue<float>());
            Assert.True(grading.lift.overrideState && grading.gamma.overrideState && grading.gain.overrideState);
            Assert.Equal(new Vector4(1f, 0.96f, 1f, 0.18f), grading.lift.value);
        }

        // ---- pastel world
        [Fact]
        public void GenerateDoneMovesWorldMaterialsTowardPastelOnce()
        {
            var rug = NewMaterial("Rug", "Standard", new Color(1f, 0f, 0f, 0.5f));
            var button = NewMaterial("Button", "UI/Default", new Color(1f, 0f, 0f));
            var player = NewMaterial("Player Body", "Standard", new Color(1f, 0f, 0f));
            var generator = new GameObject("Level Generator").AddComponent<LevelGenerator>();

            Send(generator, "GenerateDone");
            var pastel = rug.GetColor("_Color");
            // Red has hue 0, saturation 1 and value 1; the expected (1, 0.434, 0.434) is what
            // HSVToRGB gives for hue 0, saturation 0.566 and value 1, since p = 1 - 0.566.
            Assert.Equal(1f, pastel.r, 3);
            Assert.Equal(0.434f, pastel.g, 3);
            Assert.Equal(0.434f, pastel.b, 3);
            Assert.Equal(0.5f, pastel.a);
            Assert.Equal(new Color(1f, 0f, 0f), button.GetColor("_Color"));
            Assert.Equal(new Color(1f, 0f, 0f), player.GetColor("_Color"));

            // Resetting the rug to red and generating again leaves it red, so a material already
            // changed is not changed a second time.
            rug.SetColor("_Color", new Color(1f, 0f, 0f));
            Send(generator, "GenerateDone");
            Assert.Equal(new Color(1f, 0f, 0f), rug.GetColor("_Color"));
        }

        // ---- candy monsters
        [Fact]
        public void EnemySpawnCandyCoatsItsRenderersButNotParticles()
        {
            var enemy = new GameObject("Headman").AddComponent<EnemyParent>();
            var skin = NewMaterial("Headman Skin", "Standard", new Color(0.1f, 0.1f, 0.1f, 0.8f));
            skin.SetColor("_EmissionColor", new Color(0f, 0f, 0f));
            var smoke = NewMaterial("Headman Smoke", "Standard", new Color(0.1f, 0.1f, 0.1f));
            enemy.gameObject.AddComponent<Renderer>().sharedMaterials = new[] { skin };
            enemy.gameObject.AddComponent<ParticleSystemRenderer>().sharedMaterials = new[] { smoke };

            Send(enemy, "Spawn");
            float h, s, v;
            Color.RGBToHSV(skin.GetColor("_Color"), out h, out s, out v);
            Assert.Equal(0.4f, s, 3);
            Assert.Equal(1f, v, 3);
            Assert.Equal(0.8f, skin.GetColor("_Color").a);
            // The emission starts black and is expected to end with its brightest channel at 0.35,
            // with the _EMISSION keyword on.
            Assert.Equal(0.35f, skin.GetColor("_EmissionColor").maxColorComponent, 3);
            Assert.True(skin.IsKeywordEnabled("_EMISSION"));
            // In the stub ParticleSystemRenderer derives from Renderer, so a search for Renderer
            // components finds the smoke too; the expected colour shows it left alone.
            Assert.Equal(new Color(0.1f, 0.1f, 0.1f), smoke.GetColor("_Color"));
        }

        // ---- the rules these rest on
        [Fact]
        public void ParseHexFallsBackOnABadHex()
        {
            var fallback = new Color(0.1f, 0.2f, 0.3f);
            Assert.Equal(new Color(1f, 0f, 0f), Plugin.ParseHex("#FF0000", fallback));
            // pink has no leading #, so the parse fails and the fallback comes back.
            Assert.Equal(fallback, Plugin.ParseHex("pink", fallback));
        }

        [Fact]
        public void DataReaderPrefersTheFileBesideTheDllOverTheEmbeddedCopy()
        {
            // PluginDir and the loaded text are static, so both are put back in finally: the
            // folder is reset and the data reloaded for the tests that follow.
            var shippedDir = Plugin.PluginDir;
            var dir = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(dir, "Localization"));
            // A # comment line and a line with no tab are expected to be skipped, leaving one HUD
            // entry whose \n becomes a real line break.
            File.WriteAllLines(Path.Combine(dir, "Localization", "HUD.tsv"),
                new[] { "# HUD_DEAD\tcomment", "no tab here", "HUD_HAUL\tTwo\\nlines" });
            var load = AccessTools.Method(typeof(Plugin), "LoadTextOverrides");
            try
            {
                Plugin.PluginDir = dir;
                load.Invoke(null, null);
                Assert.Equal("Two\nlines", Assert.Single(Plugin.TextOverrides["HUD"]).Value);
                // The folder has no Menu file, so Menu comes from the embedded copy.
                Assert.Equal("See you soon!", Plugin.TextOverrides["Menu"]["MENU_QUIT"]);
            }
            finally
            {
                Plugin.PluginDir = shippedDir;
                load.Invoke(null, null);
                Directory.Delete(dir, true);
            }
        }
    }
}
