/*
 * Runs custom steps after the MSI installs or uninstalls the app, through the AfterInstall and
 * AfterUninstall handlers that InitializeComponent attaches. After install it moves the startup
 * entry from the current user's Run key to the machine's Run key, creates data directories, makes
 * sure self-signed SSL certs exist, copies msiexec parameters into the global config, registers
 * the Wacom COM dll and starts the app. After uninstall it removes the certs, the Run entry and
 * the dll registration, then closes running instances. Every step except the machine Run key write
 * goes through _tryInstallAction, so a failing step is logged and the later steps still run.
 */
using JalnoTro.LocalSign.SDK.Configuration;
using JalnoTro.LocalSign.SDK.Services;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Utils = JalnoTro.LocalSign.SDK.Utils;

namespace JalnoTro.LocalSign.WinApp
{
    /// <summary>
    /// RunInstaller(true) lets the install tooling find this class and run its event handlers.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private const string _appName = "LocalSign";
        private const string _appEmulatorName = "DesktopPlugin";
        private const string _startupProgramsRegistry = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private IContainer components;
        /// <summary>
        /// Read from the installer context on each access, and the two paths below derive from it:
        /// assemblyPath C:\Apps\LocalSign\LocalSign.exe gives installFolder C:\Apps\LocalSign.
        /// </summary>
        private string assemblyPath => Context.Parameters["assemblyPath"];
        private string installFolder => Path.GetDirectoryName(assemblyPath);
        private string _wacomCOMDllToRegister => installFolder + @"\plugins\Wacom STU Plugin\wgssSTU.dll";
        /// <summary>
        /// Computed once, when the instance is built.
        /// </summary>
        private string logFileLocation { get; } = Utils.AppDataDir + "/logs/localsign-installer.log";

        public ProjectInstaller()
        {
            // Set before InitializeComponent and before any handler logs, so all installer
            // messages go to this file.
            LoggingSerivce.LogFileLocation = logFileLocation;
            InitializeComponent();
        }

        private void ProjectInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            LoggingSerivce.Info("Setting LocalSign to start when the OS starts for all users.");

            // Runs before the machine-level value is written, so the per-user value is gone by the
            // time the machine-level one exists.
            _tryInstallAction("Removing unused user-level registry value", () =>
            {
                _removeUnusedCurrentUserStartupProgramIfExists();
            });

            //At the app level, set the registry value that runs this program on startup.
            using (RegistryKey startupRegistryKey = Registry.LocalMachine.OpenSubKey(_startupProgramsRegistry, true))
            {
                // The path is quoted so a folder with spaces stays one argument, e.g. "C:\Program
                // Files\LocalSign\LocalSign.exe" -minimizeToTray.
                var assemblyValue = "\"" + assemblyPath + "\" -minimizeToTray";
                // OpenSubKey returns null when the subkey is missing; the null-conditional then
                // skips the write and the check below handles it.
                startupRegistryKey?.SetValue(_appName, assemblyValue);

                if (startupRegistryKey == null)
                {
                    var msg = @"Unable to set LocalSign app to start when the machine starts up. Registry sub key " + _startupProgramsRegistry + @" in the current user's registry was either not found or you didn't run the installer as an admin. LocalSign will have to be started up manually to sign documents with external devices. Or manually add " + assemblyValue + " to your startup programs.";
                    LoggingSerivce.Error(msg);
                    // Unlike the wrapped steps, this exception leaves the handler, so none of the
                    // later install steps run.
                    throw new Exception("The LocalSign installer must be run as an Administrator: " + msg);
                }
                
                LoggingSerivce.Info("Successfully set registry " + _startupProgramsRegistry + @"\" + _appName + " to " + assemblyValue);
            }

            //Setup localsign dirs
            _tryInstallAction("Creating common data directory", () =>
            {
                Directory.CreateDirectory(Utils.AppDataDir);
            });

            _tryInstallAction("Creating common user data directory", () =>
            {
                Directory.CreateDirectory(Utils.AppUserDataDir);
            });

            //Setup and configure https ssl certs (self-signed)
            _tryInstallAction("Checking Self-Signed SSL Certs", () =>
            {
                var ssl = new SSL();
                // Any level other than NO_ACTION_NEEDED leads to generating and installing new
                // certs.
                if (ssl.ValidateCerts() != CertNotificationLevel.NO_ACTION_NEEDED)
                {
                    LoggingSerivce.Info("Generating and Installing Self-Signed SSL certs (this requires admin rights)");
                    ssl.GenerateSelfSignedSSLCert();
                }
                else
                {
                    LoggingSerivce.Info("No need to generate SSL Certs, as the machine already has a valid LocalSign Self-Signed Cert installed and configured.");
                }
            });

            _tryInstallAction("Setting config values from custom parameters passed to msiexec", () =>
            {
                var config = new Config();
                // A parameter not passed to msiexec comes back as null and keeps the earlier value
                // in the global config file.
                config.Settings.ActivePlugin = _tryGetParam("ActivePlugin") ?? config.Settings.ActivePlugin;
                config.Settings.PluginSettings = _tryGetParam("PluginSettings") ?? config.Settings.PluginSettings;

                // Saves even when neither parameter was passed, rewriting the global file with the
                // values it loaded.
                config.Save(config.GlobalConfigFile);
            });

            //Register libraries/dlls used by localsign, but must be registered on the machine
            _tryInstallAction("Registering Wacom COM dll", () =>
            {
                var cmd = new CMD();
                // /s keeps regsvr32 silent; the dll path is quoted because the plugin folder name
                // contains spaces.
                cmd.Run("regsvr32", "/s \"" + _wacomCOMDllToRegister + "\"");
            });

            _tryInstallAction("Starting LocalSign windows app", () =>
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // Starts the exe by a fixed name in the install folder, not by the assemblyPath
                // parameter.
                startInfo.FileName = Path.Combine(installFolder, "LocalSign.exe");
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;

                Process.Start(startInfo);
            });
        }

        private void ProjectInstaller_AfterUninstall(object sender, InstallEventArgs e)
        {
            // Runs the reverse of the install steps; each is wrapped, so a failure in one does not
            // stop the rest.
            _tryInstallAction("Removing Self-signed SSL certs (this requires admin rights)", () =>
            {
                var ssl = new SSL();
                ssl.RemoveCertFromStores();
            });

            _tryInstallAction("Removing LocalSign from startup programs registry", () =>
            {
                using (RegistryKey startupRegistryKey = Registry.LocalMachine.OpenSubKey(_startupProgramsRegistry, true))
                {
                    // Checks that the value exists first, so DeleteValue is only called on a value
                    // that is there.
                    if (startupRegistryKey != null && startupRegistryKey.GetValueNames().Contains(_appName))
                    {
                        startupRegistryKey?.DeleteValue(_appName);
                        LoggingSerivce.Info("Successfully removed registry " + _startupProgramsRegistry + @"\" + _appName);
                    }
                    else
                    {
                        LoggingSerivce.Info("Registry " + _startupProgramsRegistry + @"\" + _appName + " doesn't exist, so no need to remove it.");
                    }
                }
            });

            _tryInstallAction("Unregistering Wacom COM dll", () =>
            {
                var cmd = new CMD();
                cmd.Run("regsvr32", "/u /s \"" + _wacomCOMDllToRegister + "\"");
            });

            _tryInstallAction("Close any running localsign instances", () =>
            {
                // Gathers processes under both the app name and the emulator name into one list.
                List<Process> processes = Process.GetProcessesByName(_appName).ToList();
                processes.AddRange(Process.GetProcessesByName(_appEmulatorName));
                // ToList runs CloseProcess once per process; without it each Any and Count below
                // would enumerate the query again and call CloseProcess again. With three
                // processes of which two close, it logs "Closed 2." and then "Failed to close 1".
                var closeSucceeded = processes.Select(p => ProcessService.CloseProcess(p)).ToList();
                if (closeSucceeded.Any(r => r))
                {
                    LoggingSerivce.Info($"Closed {closeSucceeded.Count(r => r)}.");
                }
                if (closeSucceeded.Any(r => !r))
                {
                    LoggingSerivce.Warn($"Failed to close {closeSucceeded.Count(r => !r)}");
                }
                // True only when no process was found under either name.
                if (!closeSucceeded.Any())
                {
                    LoggingSerivce.Info("Found no local sign apps to close.");
                }
            });
        }

        /// <summary>
        /// Logs the step, runs it, and logs any exception along with the log file path instead of
        /// rethrowing it, so the caller moves on to its next step.
        /// </summary>
        private void _tryInstallAction(string logMsg, Action action)
        {
            try
            {
                LoggingSerivce.Info(logMsg);
                action.Invoke();
            }
            catch (Exception e)
            {
                LoggingSerivce.Error("Error while running custom installation action: " + logMsg + " See " + LoggingSerivce.LogFileLocation + " for more information.", e);
            }
        }

        /// <summary>
        /// Returns null for an absent key, so callers can fall back with ?? to an existing value.
        /// </summary>
        private string _tryGetParam(string key)
        {
            if (!Context.Parameters.ContainsKey(key))
            {
                return null;
            }
            return Context.Parameters[key];
        }

        private void _removeUnusedCurrentUserStartupProgramIfExists()
        {
            using (RegistryKey startupRegistryKey = Registry.CurrentUser.OpenSubKey(_startupProgramsRegistry, true))
            {
                var regValDescription = "registry value " + _startupProgramsRegistry + @"\" + _appName + " for the current user";
                // GetValue returns null when the value is absent, which leads to the "does not
                // exist" branch.
                if (startupRegistryKey.GetValue(_appName) != null)
                {
                    startupRegistryKey?.DeleteValue(_appName);

                    if (startupRegistryKey != null)
                    {
                        LoggingSerivce.Info("Successfully deleted the now-unused " + regValDescription + ". We now set this at the machine level, so that localsign is started for all users.");
                    }
                    else
                    {
                        LoggingSerivce.Warn("Unable to delete " + regValDescription + ".");
                    }
                }
                else
                {
                    LoggingSerivce.Info(regValDescription + " does not exist, so no need to delete it.");
                }
            }
        }

        /// <summary>
        /// Disposes the component container when there is one, then lets the base Installer
        /// dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called from the constructor, so both handlers are attached before the installer raises
        /// its events.
        /// </summary>
        private void InitializeComponent()
        {
            this.AfterInstall += new InstallEventHandler(this.ProjectInstaller_AfterInstall);
            this.AfterUninstall += new InstallEventHandler(this.ProjectInstaller_AfterUninstall);
        }
    }
}
