using JalnoTro.LocalSign.SDK.Plugins.Configuration;

namespace JalnoTro.LocalSign.SDK.Plugins
{
    /// <summary>
    /// A pad plugin that takes settings: Configure applies them at start, SaveConfiguration stores
    /// them for the device.
    /// </summary>
    public interface IConfigurablePadPlugin
    {
        void Configure(string configurationData);
        void SaveConfiguration(string configurationData);
        IPluginConfiguration PluginConfiguration { get; }
    }
}
