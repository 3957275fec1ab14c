/*
 * Describes the settings a configurable plugin offers. Each field has a Type and a Name, and the
 * drop-down kind also holds the choices a settings screen lists as value and label pairs.
 */
using System.Collections.Generic;
using JalnoTro.LocalSign.SDK.Common;

namespace JalnoTro.LocalSign.SDK.Plugins.Configuration
{
    public class PluginConfigurationField
    {
        public PluginConfigurationField(PluginConfigurationFieldType type, string name)
        {
            Type = type;
            Name = name;
        }

        public PluginConfigurationFieldType Type { get; }
        public string Name { get; }
    }

    /// <summary>
    /// A field whose value is picked from dataItems, keyed by value with the label shown.
    /// </summary>
    public class PluginConfigurationDropDownListField : PluginConfigurationField
    {
        public PluginConfigurationDropDownListField(PluginConfigurationFieldType type, string name, IDictionary<string, string> dataItems = null)
            : base(type, name)
        {
            // A null dataItems becomes an empty dictionary, so DataItems is never null and a list
            // with no choices can be read without checks.
            DataItems = dataItems ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> DataItems { get; }
    }
}
