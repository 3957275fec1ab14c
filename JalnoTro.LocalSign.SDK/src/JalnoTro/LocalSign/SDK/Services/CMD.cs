/*
 * Runs an external program, waits for it to finish, logs the command with its captured standard
 * output, and returns that output.
 */
using System.Diagnostics;

namespace JalnoTro.LocalSign.SDK.Services
{
    public class CMD
    {
        public string Run(string fileName, string args)
        {

            using Process process = new Process()
            {
                StartInfo =
                {
                    FileName = fileName,
                    Arguments = args,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };

            process.Start();

            // Reading all output before WaitForExit keeps the child from blocking on a full output
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            LoggingSerivce.Info($"Running CMD: {fileName} {args}\n Output:\n{output}");
            return output;
        }
    }
}
