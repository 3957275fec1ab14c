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
        /// <summary>The test host gives the test domain a base folder without the trailing '/'
        /// that LocalSign.exe's has; the program appends "Plugins\" to it.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            if (!baseDirectory.EndsWith("/"))
            {
                // Mono reads the base folder from this setup object and ignores SetData("APPBASE").
                var setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
                setup.ApplicationBase = baseDirectory + "/";
            }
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
