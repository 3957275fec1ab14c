/*
 * Lazily creates a shared instance that finds signature-pad plugins on disk, picks the configured
 * one and runs it behind a self-hosted SignalR server. A plugin is the first *Plugin.exe or
 * *Plugin.dll in each subfolder of Plugins under the application base directory. GetCurrentPlugin
 * matches the configured name or path and otherwise falls back to the first plugin found.
 * InitializePlugin needs PluginInfo set first: it replaces any earlier plugin, starts the web
 * server once, hands the plugin to the hub wrapper, relays its device events through
 * SignatureDeviceConnectedChanged and wraps other failures in LocalSignException.
 */
using System.Collections.Generic;
using JalnoTro.LocalSign.SDK.Configuration;
using JalnoTro.LocalSign.SDK.Plugins;
using JalnoTro.LocalSign.SDK.Services;
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Owin.Hosting;

namespace JalnoTro.LocalSign.SDK
{
    
    public sealed class LocalSign : IDisposable
    {
        public LocalSign() { }

        private static readonly object syncRoot = new object();
        /// <summary>
        /// Volatile so that a thread skipping the lock in GetInstance sees a fully built instance
        /// once the field is non-null.
        /// </summary>
        private static volatile LocalSign LocalSignInstance;

        /// <summary>
        /// A public delegate field, raised with true on device connect and false on disconnect;
        /// assigning it replaces any earlier handler.
        /// </summary>
        public Action<bool> SignatureDeviceConnectedChanged;

        /// <summary>
        /// Handle of the running web app; null until InitializePlugin first starts it, and null
        /// again after Dispose.
        /// </summary>
        private IDisposable _server;

        public PadPluginInfo PluginInfo { get; set; }
        private IPadPlugin ActivePlugin { get; set; }

        #region Private Methods
        private void _signatureDeviceConnected() {
            this.SignatureDeviceConnectedChanged?.Invoke(true);
        }

        private void _signatureDeviceDisconnected() {
            this.SignatureDeviceConnectedChanged?.Invoke(false);
        }

        #endregion
        #region Public Methods

        public static LocalSign GetInstance()
        {
            if (LocalSignInstance == null)
            {
                lock (syncRoot)
                {
                    // The second check stops two threads that both passed the first check from
                    // each creating an instance.
                    if (LocalSignInstance == null)
                    {
                        LocalSignInstance = new LocalSign();
                    }
                }
            }

            return LocalSignInstance;
        }


        public List<PadPluginInfo> GetAvailablePlugins()
        {
            var plugins = new List<PadPluginInfo>();

            var path = AppDomain.CurrentDomain.BaseDirectory + "Plugins\\";

            // Creation failures are swallowed; if the folder still does not exist, GetDirectories
            // below throws DirectoryNotFoundException.
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                    // ignored
                }
            }

            var folders = Directory.GetDirectories(path);
            foreach (var folder in folders)
            {
                // Executables are listed before DLLs, so when a folder holds both, the .exe is
                // chosen.
                var files = Directory.GetFiles(folder, "*Plugin.exe").Concat(Directory.GetFiles(folder, "*Plugin.dll")).ToArray();
                if (!files.Any())
                {
                    continue;
                }
                
                var file = files[0];
                // The name is the folder path minus the plugins path, so C:\App\Plugins\PadA
                // becomes PadA. A matching file that is not a .NET assembly makes GetAssemblyName
                // throw and ends the whole listing.
                plugins.Add(new PadPluginInfo
                {
                    Name = folder.Replace(path, string.Empty),
                    PluginPath = file,
                    Version = AssemblyName.GetAssemblyName(file).Version.ToString()
                });
            }

            // Sorted by name, descending, so the FirstOrDefault fallbacks pick the plugin whose
            // name sorts last.
            return plugins.OrderByDescending(p => p.Name).ToList();
        }

        public PadPluginInfo GetCurrentPlugin()
        {
            var config = new Config().Settings;
            var plugins = GetAvailablePlugins();
            // The setting may hold either the plugin's folder name or its full file path.
            var result = plugins.Find(p => p.PluginPath == config.ActivePlugin || p.Name == config.ActivePlugin);

            if (result == null && !string.IsNullOrWhiteSpace(config.ActivePlugin))
            {
                LoggingSerivce.Warn("Invalid plugin indicated in config: " + config.ActivePlugin + ". Available plugins are: " + string.Join(", ", plugins.Select(p => p.Name)));
            }

            // An empty setting and an unmatched one both fall back to the first plugin; with no
            // plugins the result is null.
            if (result == null)
            {
                result = plugins.FirstOrDefault();
            }

            return result;
        }

        public static bool ValidatePlugin(string plugin, Action onOk = null)
        {
            var plugins = GetInstance().GetAvailablePlugins();
            var selectedPlugin = plugins.FirstOrDefault(p => p.PluginPath == plugin || p.Name == plugin);

            if (selectedPlugin == null)
            {
                return false;
            }

            // Exceptions from creating the object, such as a missing parameterless constructor,
            // reach the caller instead of giving false.
            var instance = Activator.CreateInstance(selectedPlugin.Type) as IPadPlugin;

            if (instance == null)
            {
                return false;
            }

            onOk?.Invoke();
            return true;
        }

        /// <summary>
        /// Reports only by throwing. A refused TCP connection to the SignalR URL's host and port
        /// raises LocalSignException, other socket errors are ignored, and a successful connect
        /// just returns.
        /// </summary>
        public void IsServerRunning()
        {
            using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                try
                {
                    var uri = new Uri(Utils.LocalSignSignalrUrl);
                    s.Connect(uri.Host, uri.Port);
                }
                catch (SocketException ex)
                {
                    if (ex.SocketErrorCode == SocketError.ConnectionRefused)
                        throw new LocalSignException("LocalSign server isn't running. See logs for details.", ex);
                }
            }
        }

        public void InitializePlugin(string configurationData)
        {
            try
            {
                if (PluginInfo == null)
                {
                    throw new LocalSignException("No plugin selected");
                }

                try
                {
                    // Handlers are detached before disposal so the replaced plugin can no longer
                    // raise device events into this instance.
                    if (ActivePlugin != null)
                    {
                        ActivePlugin.Connected -= this._signatureDeviceConnected;
                        ActivePlugin.Disconnected -= this._signatureDeviceDisconnected;
                        ActivePlugin.Dispose();
                    }

                    ActivePlugin = Activator.CreateInstance(PluginInfo.Type) as IPadPlugin;

                    if (ActivePlugin == null)
                    {
                        throw new Exception("Failed to instantiate the plugin.");
                    }

                    // The server starts once per instance and is reused when a plugin is
                    // initialized again.
                    if (this._server == null)
                    {
                        this._server = WebApp.Start(Utils.LocalSignSignalrUrl);
                    }

                    LocalSignHubWrapper.Instance.Value.Init(ActivePlugin);
                    ActivePlugin.Connected += this._signatureDeviceConnected;
                    ActivePlugin.Disconnected += this._signatureDeviceDisconnected;
                    ActivePlugin.Initialize();

                    // Configuration runs after Initialize. A configurable plugin given null or
                    // empty data fails with LocalSignException; other plugins ignore the argument.
                    var configurablePlugin = ActivePlugin as IConfigurablePadPlugin;
                    if (configurablePlugin != null)
                    {
                        if (string.IsNullOrEmpty(configurationData))
                        {
                            throw new LocalSignException("No configuration data provided");
                        }

                        configurablePlugin.Configure(configurationData);
                    }
                }
                catch (ReflectionTypeLoadException rtlE)
                {
                    // Each loader exception is also logged so the individual type-load failures
                    // show up in the logs.
                    LoggingSerivce.Log.Error(rtlE);

                    if (rtlE.LoaderExceptions != null)
                    {
                        foreach (var ex in rtlE.LoaderExceptions)
                        {
                            LoggingSerivce.Log.Error("Exception occurred loading types from plugin assembly.", ex);
                        }
                    }

                    throw new LocalSignException("An error occurred during plugin initialization. Please view the logs for more information.", rtlE);
                }

                // This check runs after initialization has succeeded, so a missing device throws
                // even though the new plugin stays active.
                if (!ActivePlugin.IsConnected())
                {
                    throw new LocalSignException("Device is currently disconnected. Please plug in the device to use.");
                }
            }
            catch (LocalSignException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LoggingSerivce.Log.Error("Unhandled exception occurred in InitializePlugin()", ex);
                throw new LocalSignException(
                    "An error occurred during plugin initialization. Please view the logs for more information.", ex);
            }
        }
        #endregion

        public void Dispose()
        {
            // The plugin reference is kept, but _server is cleared so that a later
            // InitializePlugin starts a new server.
            ActivePlugin?.Dispose();
            _server?.Dispose();
            _server = null;
        }
    }
}
