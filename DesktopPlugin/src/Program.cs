/*
 * Entry point of the emulator process: it logs startup and runs MainForm on an STA thread with
 * visual styles enabled.
 */
using System;
using System.Windows.Forms;
using JalnoTro.LocalSign.SDK.Services;

namespace DesktopPlugin
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            LoggingSerivce.Info("Emulator starting...");

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
            catch (Exception ex)
            {
                // Any exception that escapes the form is logged, then Main blocks on a console
                // read before returning.
                LoggingSerivce.Error("An Error occurred while starting the emulator", ex);
                Console.ReadLine();
            }
        }
    }
}
