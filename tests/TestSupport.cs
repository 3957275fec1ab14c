using System;
using System.IO;
using System.Reflection;
using JalnoTro.LocalSign.SDK.Configuration;
using Xunit;

// Tests share the machine's config file, certificate stores and port 6584: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace LocalSign.Tests
{
    static class TestLayout
    {
        /// <summary>Tests run in the test host's own domain (xunit.runner.json: Mono can crash when
        /// it unloads a test domain whose threads still run), whose base folder is the host's; the
        /// program looks for "Plugins\" in its base folder, ending in '/' as LocalSign.exe's does.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            // Mono reads the base folder from this setup object and ignores SetData("APPBASE").
            var setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
            setup.ApplicationBase = Path.GetDirectoryName(typeof(TestLayout).Assembly.Location) + "/";
        }
    }

    /// <summary>Runs an action with the global config file holding the given settings, then puts
    /// the file back as it was.</summary>
    static class GlobalConfig
    {
        public static void With(string activePlugin, string pluginSettings, Action action)
        {
            var path = new Config().GlobalConfigFile;
            var saved = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                var config = new Config();
                config.Settings.ActivePlugin = activePlugin;
                config.Settings.PluginSettings = pluginSettings;
                config.Save(path);
                action();
            }
            finally
            {
                if (saved == null) File.Delete(path); else File.WriteAllText(path, saved);
            }
        }
    }
}
