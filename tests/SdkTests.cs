/*
 * Checks plugin discovery and selection, config persistence, JSON round trips and logging against
 * the SDK, with the three plugin builds laid out beside the tests. GlobalConfig.With sets the
 * config file around each selection check. Two tests point the static
 * LoggingSerivce.LogFileLocation at a fresh file before reading back what was written.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Helpers;
using JalnoTro.LocalSign.SDK.Configuration;
using JalnoTro.LocalSign.SDK.Services;
using Xunit;
using Sdk = JalnoTro.LocalSign.SDK;

namespace LocalSign.Tests
{
    public class PluginDiscoveryTests
    {
        private readonly Sdk.LocalSign _localSign = Sdk.LocalSign.GetInstance();

        [Fact]
        public void GetAvailablePluginsFindsTheThreePluginBuilds()
        {
            var plugins = _localSign.GetAvailablePlugins();

            // The order is part of what is checked, and the next line's index 1 relies on the
            // Topaz build coming second.
            Assert.Equal(new[] { "WacomSTUPlugin.dll", "TopazPlugin.dll", "DesktopPlugin.exe" }, plugins.Select(p => Path.GetFileName(p.PluginPath)));
            Assert.Equal(typeof(TopazPlugin.TopazPlugin), plugins[1].Type);
        }

        [Fact]
        public void GetCurrentPluginTakesTheConfiguredPluginByNameOrPath()
        {
            var desktop = _localSign.GetAvailablePlugins().Single(p => p.PluginPath.EndsWith("DesktopPlugin.exe"));

            // Both directions are checked: the name must lead to the same path, and the path must
            // lead to the same name.
            GlobalConfig.With(desktop.Name, null, () => Assert.Equal(desktop.PluginPath, _localSign.GetCurrentPlugin().PluginPath));
            GlobalConfig.With(desktop.PluginPath, null, () => Assert.Equal(desktop.Name, _localSign.GetCurrentPlugin().Name));
        }

        [Fact]
        public void GetCurrentPluginFallsBackToTheFirstAndWarnsOfAWrongOne()
        {
            var first = _localSign.GetAvailablePlugins()[0];
            // GetTempFileName creates an empty file, so the first DoesNotContain only sees what is
            // logged after this point.
            var log = Path.GetTempFileName();
            LoggingSerivce.LogFileLocation = log;

            // An empty ActivePlugin selects the first plugin without a warning. An unknown name
            // also falls back to the first plugin, but it logs the name it could not find.
            GlobalConfig.With("", null, () => Assert.Equal(first.PluginPath, _localSign.GetCurrentPlugin().PluginPath));
            Assert.DoesNotContain("Invalid plugin", File.ReadAllText(log));

            GlobalConfig.With("No Such Plugin", null, () => Assert.Equal(first.PluginPath, _localSign.GetCurrentPlugin().PluginPath));
            Assert.Contains("Invalid plugin indicated in config: No Such Plugin", File.ReadAllText(log));
        }

        [Fact]
        public void ValidatePluginAcceptsOnlyAnAvailablePlugin()
        {
            var topaz = _localSign.GetAvailablePlugins().Single(p => p.PluginPath.EndsWith("TopazPlugin.dll"));

            Assert.True(Sdk.LocalSign.ValidatePlugin(topaz.Name));
            Assert.True(Sdk.LocalSign.ValidatePlugin(topaz.PluginPath));
            // A path of the plugin shape that names no discovered build is refused.
            Assert.False(Sdk.LocalSign.ValidatePlugin("Plugins/Nothing/NothingPlugin.dll"));
        }
    }

    public class ConfigTests
    {
        [Fact]
        public void SavedSettingsAreReadBackByANewConfig()
        {
            // With writes the settings through one Config and restores the file afterwards, and a
            // second, new Config must read them back.
            GlobalConfig.With("/Topaz Plugin", "{\"Model\":\"SignatureGemLCD1X5\"}", () =>
            {
                var settings = new Config().Settings;

                Assert.Equal("/Topaz Plugin", settings.ActivePlugin);
                Assert.Equal("{\"Model\":\"SignatureGemLCD1X5\"}", settings.PluginSettings);
            });
        }
    }

    public class JsonTests
    {
        [Fact]
        public void AnObjectHoldingAnArrayRoundTrips()
        {
            var json = Json.Encode(new { name = "pad", points = new[] { new { x = 1, y = 2 }, new { x = 3, y = 4 } } });

            dynamic decoded = Json.Decode(json);

            Assert.Equal("pad", decoded.name);
            Assert.Equal(2, decoded.points.Length);
            Assert.Equal(3, decoded.points[1].x);
            // Re-encoding the decoded dynamic object must give the identical string, so member
            // order and the nested array survive the round trip.
            Assert.Equal(json, Json.Encode(decoded));
            // The typed overload maps the JSON keys onto Point's lowercase properties by name.
            Assert.Equal(4, Json.Decode<Point[]>("[{\"x\":3,\"y\":4}]")[0].y);
        }

        [Fact]
        public void ADecodedArrayEncodesAsAnArray()
        {
            var decoded = Json.Decode("[{\"a\":1},2]");

            // A top-level array decodes to DynamicJsonArray, which must encode back as an array.
            Assert.IsType<DynamicJsonArray>(decoded);
            Assert.Equal("[{\"a\":1},2]", Json.Encode(decoded));
        }

        public class Point
        {
            public int x { get; set; }
            public int y { get; set; }
        }
    }

    public class LoggingTests
    {
        [Fact]
        public void ALogLineReachesTheFileAtLogFileLocation()
        {
            // The folder named by a fresh GUID does not exist yet, so reading the file back
            // succeeds only if Error creates the folder as well as the file.
            var log = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/installer.log");
            LoggingSerivce.LogFileLocation = log;

            LoggingSerivce.Error("pad failed", new InvalidOperationException("boom"));

            var text = File.ReadAllText(log);
            Assert.Contains("ERROR pad failed", text);
            Assert.Contains("InvalidOperationException: boom", text);
        }
    }
}
