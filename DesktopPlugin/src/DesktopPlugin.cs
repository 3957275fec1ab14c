/*
 * Implements the pad plugin for a desktop signing emulator. Initialize wires callbacks on the
 * shared EmulatorIPCWrapper instance, then launches the emulator executable as a child process.
 * Points and connection changes arriving through those callbacks are raised again as the
 * PointData, Connected and Disconnected events. _isConnected tracks the latest connection state,
 * and the StartSignature, StopSignature and ClearSignature calls all ask the emulator to clear its
 * drawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using JalnoTro.LocalSign.SDK;
using JalnoTro.LocalSign.SDK.Plugins;
using JalnoTro.LocalSign.SDK.Services;
using System.Diagnostics;

namespace DesktopPlugin
{
    public class DesktopPlugin : IPadPlugin, IDisposable
    {
        /// <summary>
        /// Starts true and is overwritten by IPC connection messages and by the process exit
        /// handler; IsConnected returns it as is.
        /// </summary>
        private bool _isConnected = true;

        private Process _emulator;


        public void Initialize()
        {
            // Callbacks are set before the process starts so that messages the emulator sends as
            // soon as it connects find them in place.
            _configureIPC();
            _startEmulator();
        }

        private void _configureIPC()
        {
            // setup IPC
            EmulatorIPCWrapper.Instance.Value.OnData = (latestPoint) =>
            {
                PointData?.Invoke(latestPoint.X, latestPoint.Y);
            };
            EmulatorIPCWrapper.Instance.Value.OnConnectedChanged = (connected) =>
            {
                _isConnected = connected;
                if (connected) { Connected?.Invoke(); }
                else { Disconnected?.Invoke(); }
            };
        }

        private void _startEmulator()
        {
            try
            {
                // Built by plain concatenation, so the result depends on BaseDirectory ending with
                // a path separator.
                string emulatorPath = AppDomain.CurrentDomain.BaseDirectory + @"Plugins\Desktop Plugin\DesktopPlugin.exe";

                LoggingSerivce.Info($"Starting Emulator: \"{emulatorPath}\"");

                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = emulatorPath,
                    WindowStyle = ProcessWindowStyle.Normal,
                    CreateNoWindow = true,
                    ErrorDialog = true,
                    UseShellExecute = false
                };

                _emulator = Process.Start(startInfo);
                // EnableRaisingEvents must be true for Exited to fire, and an exit is reported as
                // a disconnection.
                _emulator.EnableRaisingEvents = true;
                _emulator.Exited += (obj, e) =>
                {
                    _isConnected = false;
                    Disconnected?.Invoke();
                };
                _isConnected = true;
            }
            catch (Exception ex)
            {
                LoggingSerivce.Error("Error while starting emulator", ex);
                // Wrapped and rethrown so that Initialize fails when the emulator cannot be
                // launched.
                throw new LocalSignException("Error while starting emulator", ex);
            }
        }

        public void Blank() {}

        public void StartSignature(string id, Object other)
        {
            EmulatorIPCWrapper.Instance.Value.ClearSignature();
        }

        public void StopSignature()
        {

            EmulatorIPCWrapper.Instance.Value.ClearSignature();
        }

        public void ClearSignature(){ EmulatorIPCWrapper.Instance.Value.ClearSignature(); }

        /// <summary>
        /// Same 667 by 333 size as the SigningBox panel in MainForm, whose points are forwarded
        /// without scaling.
        /// </summary>
        public Size GetSize(){ return new Size(667, 333); }

        public bool IsConnected(){ return _isConnected; }

        public IDictionary<string, string> GetTabletMetadata() 
        {
            return new Dictionary<string, string>
            { 
                {"ModelNumber", $"Emulator_{Assembly.GetExecutingAssembly().GetName().Version}"}
            };
        }

        public string GetTabletName() { return "Emulator"; }

        public event PointDataDelegate PointData;
        public event ConnectedDelegate Connected;
        public event DisconnectedDelegate Disconnected;


        public void Dispose() { ProcessService.CloseProcess(_emulator); }
    }
}
