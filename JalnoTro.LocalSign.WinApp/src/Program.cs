using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JalnoTro.LocalSign.SDK.Services;
using JalnoTro.LocalSign.WinApp.Resources;

namespace JalnoTro.LocalSign.WinApp
{
    static class Program
    {
        /// <summary>
        /// Runs an admin task when the arguments name one; otherwise starts the one LocalSign
        /// window, minimized with -minimizeToTray (the installer's Run value).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                AdminTasks.HandleAdminTaskOnProgramStart(args);

                // A lock on a shared file marks the running instance; it goes with the process.
                using (var instanceLock = new FileStream(Path.Combine(Path.GetTempPath(), "JalnoTro.LocalSign.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    try
                    {
                        instanceLock.Lock(0, 1);
                    }
                    catch (IOException)
                    {
                        MessageBox.Show(Strings.Program_ExistingInstanceDetected_Message, Strings.Program_ExistingInstanceDetected_Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
                    Application.Run(new MainForm
                    {
                        WindowState = args.Contains("-minimizeToTray") ? FormWindowState.Minimized : FormWindowState.Normal
                    });
                }
            }
            catch (Exception ex)
            {
                LoggingSerivce.Error("Unexpected error in LocalSign", ex);
                MessageBox.Show(Strings.Program_UnexpectedError_Message, Strings.Program_UnexpectedError_Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
