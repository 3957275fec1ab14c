namespace JalnoTro.LocalSign.SDK.Plugins.Configuration
{
    public interface IPluginConfiguration
    {
        PluginConfigurationField[] Fields { get; }
    }

    /// <summary>
    /// The settings a configurable plugin offers, as fields a settings screen can show.
    /// </summary>
    public class PluginConfiguration : IPluginConfiguration
    {
        public PluginConfiguration(PluginConfigurationField[] fields)
        {
            Fields = fields;
        }

        public PluginConfigurationField[] Fields { get; }
    }
}
