using System.Linq;
using NiceMode;
using UnityEngine;
using Xunit;

namespace NiceMode.Tests
{
    // Patches are process-wide: the plugin is woken once, as BepInEx does, for the whole run.
    public class PluginTests
    {
        static PluginTests()
        {
            new GameObject("BepInEx_Manager").AddComponent<Plugin>().gameObject.SendMessage("Awake");
        }

        // ---- J1 load
        [Fact]
        public void AwakeBindsSettingsAndLoadsTheShippedData()
        {
            Assert.True(Plugin.EnableTextOverrides.Value);
            Assert.Equal("#F6B8E0", Plugin.FogColorHex.Value);
            Assert.Equal(45f, Plugin.Saturation.Value);
            Assert.Equal(new[] { "HUD", "Menu", "Game" }, Plugin.TextOverrides.Keys);
            Assert.All(Plugin.TextOverrides.Values, table => Assert.NotEmpty(table));
            Assert.Equal("Bobblehead Buddy", Plugin.TextOverrides["Game"]["ENEMY_HEADMAN"]);
            Assert.Equal(3, Plugin.FriendLines["levelDone"].Count);
        }
    }
}
