namespace JalnoTro.LocalSign.SDK.Common
{
    /// <summary>
    /// Where a configuration field's value applies: SystemDefault is saved for the whole machine.
    /// </summary>
    public enum PluginConfigurationFieldType
    {
        SystemDefault
    }
}
