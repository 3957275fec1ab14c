using System;
using System.Linq;
using System.Reflection;

namespace JalnoTro.LocalSign.SDK.Plugins
{
    public class PadPluginInfo
    {
        private Type _type;

        public string Name { get; set; }
        public string PluginPath { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// The IPadPlugin class of the assembly at PluginPath, loaded on first use. Loading can
        /// throw ReflectionTypeLoadException.
        /// </summary>
        public Type Type
        {
            get
            {
                if (_type == null)
                {
                    _type = Assembly.LoadFrom(PluginPath).GetTypes()
                        .FirstOrDefault(t => typeof(IPadPlugin).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
                }

                return _type;
            }
        }
    }
}
