using System;
using System.Diagnostics;
using System.Security.Principal;

namespace JalnoTro.LocalSign.SDK.Services
{
    public static class ProcessService
    {
        public static bool IsRunningAsAdminstrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Asks the process to close its main window, then kills it if it has not exited within
        /// five seconds. Returns whether it has exited; false for null.
        /// </summary>
        public static bool CloseProcess(Process process)
        {
            if (process == null)
            {
                return false;
            }

            try
            {
                if (!process.HasExited && !(process.CloseMainWindow() && process.WaitForExit(5000)))
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }

                return process.HasExited;
            }
            catch (Exception ex)
            {
                LoggingSerivce.Warn("Unable to close process", ex);
                return false;
            }
        }
    }
}
