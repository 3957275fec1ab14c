using System.IO;
using Newtonsoft.Json;

namespace JalnoTro.LocalSign.SDK.Configuration
{
    /// <summary>
    /// LocalSign's settings, kept as JSON in GlobalConfigFile; the constructor reads the file when
    /// it exists.
    /// </summary>
    public class Config
    {
        public string GlobalConfigFile { get; } = Utils.AppDataDir + "config.json";

        public ConfigSettings Settings { get; private set; } = new ConfigSettings();

        public Config()
        {
            if (File.Exists(GlobalConfigFile))
            {
                Settings = JsonConvert.DeserializeObject<ConfigSettings>(File.ReadAllText(GlobalConfigFile)) ?? new ConfigSettings();
            }
        }

        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(Settings, Formatting.Indented));
        }
    }

    public class ConfigSettings
    {
        /// <summary>The plugin's Name or PluginPath, as GetAvailablePlugins gives them.</summary>
        public string ActivePlugin { get; set; }

        /// <summary>The configuration text handed to a configurable plugin.</summary>
        public string PluginSettings { get; set; }
    }
}
