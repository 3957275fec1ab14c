/*
 * Runs a fixed set of privileged tasks. If the current process already has admin rights, the task
 * runs in place; otherwise the same executable is relaunched elevated, with the task key and
 * encoded arguments on its command line. RunAdminTask is the caller-side entry point. The
 * relaunched process must call HandleAdminTaskOnProgramStart at startup, which runs the task and
 * exits with a code the parent reads as success or failure. Both paths look tasks up in the same
 * table and decode arguments through _tryRunAdminTask, so arguments are Base64-encoded before they
 * reach it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using JalnoTro.LocalSign.SDK;
using JalnoTro.LocalSign.SDK.Plugins;

namespace JalnoTro.LocalSign.SDK.Services
{
    public class AdminTasks
    {

        /// <summary>
        /// Maps each command-line key to its action; lookups are case-sensitive because the
        /// dictionary uses the default string comparer.
        /// </summary>
        private static Dictionary<string, Action<string[]>> Tasks { get; } = new Dictionary<string, Action<string[]>>() 
        {
            { regenSSL, args => new SSL().GenerateSelfSignedSSLCert() },
            {
                savePluginConfig,
                args =>
                {
                    // The action receives already-decoded arguments; fewer than two throws, which
                    // _tryRunAdminTask turns into a false result.
                    if(args == null || args.Length < 2) 
                    {
                        throw new Exception("Saving plugin data requires two arguments: pluginPath and configData");
                    }
                    string pluginPath = args[0];
                    string configData = args[1];
                    // Creates a new instance of the available plugin whose path matches and hands
                    // it the configuration text; the instance is not stored anywhere.
                    LoggingSerivce.Info($@"Saving custom configuration for {pluginPath} using {configData}");

                    (Activator.CreateInstance(LocalSign.GetInstance().GetAvailablePlugins()
                        .FirstOrDefault(p => p.PluginPath == pluginPath)
                        .Type) as IConfigurablePadPlugin)
                        .SaveConfiguration(configData);
                }
            }
        };

        /// <summary>
        /// An unknown key throws before anything runs. Returns true whenever the task was
        /// attempted, even if it failed; the task's own result reaches the caller only through
        /// onComplete.
        /// </summary>
        public static bool RunAdminTask(string taskKey, string[] arguments, Action<bool> onComplete, string messageBoxText)
        {
            if(!Tasks.ContainsKey(taskKey))
            {
                string error = $@"Task '{taskKey}' is an invalid admin task";
                LoggingSerivce.Error(error);
                throw new Exception(error);
            }
            
            // Each argument is Base64-encoded so values with spaces or quotes survive being joined
            // with spaces into a command line, since Base64 output has no spaces; for example "a
            // b" becomes "YSBi". Null arguments become an empty list, and encoding happens on both
            // paths because _tryRunAdminTask always decodes.
            List<string> args = arguments
                ?.Select(a => Convert.ToBase64String(Encoding.UTF8.GetBytes(a)))
                .ToList() ?? new List<string>();

            // When already elevated, the task runs synchronously on the calling thread and no
            // dialog is shown.
            if (ProcessService.IsRunningAsAdminstrator())//if running as admin run task now
            {
                bool success = _tryRunAdminTask(
                    Tasks.First(t => t.Key == taskKey),
                    args.ToArray());
                onComplete(success);
                return true;
            }
            else if (MessageBox.Show(messageBoxText, $@"Admin Privileges Required", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
            {
                // The key goes first and unencoded, matching what HandleAdminTaskOnProgramStart
                // reads as args[0].
                args.Insert(0, taskKey);
                using (Process process = _startAdminLocalSign(args.ToArray()))
                {
                    try
                    {
                        process.Start();
                    }
                    catch (Win32Exception ex)
                    {
                        // Declining the system elevation prompt fails the start, and nothing ran.
                        LoggingSerivce.Error($@"Failed to start LocalSign as an administrator for admin task '{taskKey}'", ex);
                        onComplete.Invoke(false);
                        return true;
                    }
                    // Blocks the caller until the elevated process ends; its exit code of 0 or -1
                    // is the only result passed back.
                    process.WaitForExit();
                    bool success = process.ExitCode == 0;
                    onComplete.Invoke(success);
                }
                return true;
            }
            // False means the user cancelled the dialog and nothing ran; onComplete is not
            // called.
            return false;
        }

        /// <summary>
        /// Returns quietly when there are no arguments or the first is not a known task key, so
        /// normal launches continue; otherwise it either throws or ends the process.
        /// </summary>
        public static void HandleAdminTaskOnProgramStart(string[] args)
        {
            LoggingSerivce.Info($@"Checking for admin tasks to run with {args.Length} args: {string.Join(" ", args)}");
            if(args.Length == 0)
            {
                return;
            }
            string taskName = args[0];
            if(!Tasks.ContainsKey(taskName))
            {
                return;
            }

            KeyValuePair<string, Action<string[]>> task = Tasks.FirstOrDefault(t => taskName == t.Key);

            if(!ProcessService.IsRunningAsAdminstrator())
            {
                string error = $@"The admin task, '{taskName}' was not run because this process is not running as an admin.";
                LoggingSerivce.Error(error);
                throw new Exception(error);
            }

            bool success = _tryRunAdminTask(
                task,
                args.Skip(1).ToArray());

            // Terminates the process here, so code after this call at startup never runs once a
            // task was executed.
            Environment.Exit(success ? 0 : -1);
        }

        /// <summary>
        /// Decodes the Base64 arguments back to UTF-8 text and runs the action; any exception,
        /// including malformed Base64, is logged and reported as false.
        /// </summary>
        private static bool _tryRunAdminTask(KeyValuePair<string, Action<string[]>> task, string[] args)
        {
            try
            {
                args = args
                    .Select(a => Encoding.UTF8.GetString(Convert.FromBase64String(a)))
                    .ToArray();
                task.Value(args);
                return true;
            }
            catch (Exception ex)
            {
                LoggingSerivce.Error($@"Failed to run admin task '{task.Key}'", ex);
                return false;
            }
        }

        /// <summary>
        /// The runas verb asks Windows to start this same executable elevated; Start is left to the
        /// caller so a declined prompt can be caught.
        /// </summary>
        private static Process _startAdminLocalSign(string[] args)
        {
            return new Process()
            {
                StartInfo =
                {
                    Verb = "runas",
                    Arguments = string.Join(" ", args),
                    FileName = Application.ExecutablePath
                }
            };
        }

        /// <summary>
        /// These values serve both as dictionary keys and as the first command-line argument of the
        /// elevated process.
        /// </summary>
        public const string regenSSL = "-regenSSL";
        public const string savePluginConfig = "-savePluginConfig";
    }
}
