// Stand-in for Windows' installutil. Mono's own (/usr/lib/mono/4.5/installutil.exe) refuses custom
// parameters such as /ActivePlugin= and gives installers no Context, and Mono's Installer.Install
// raises no events. This one runs each [RunInstaller(true)] class of the assembly with a Context
// holding the parameters and assemblypath, raising the install (or, with /u, uninstall) events.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InstallUtilTool
{
    static class InstallUtil
    {
        static int Main(string[] args)
        {
            var uninstall = args.Any(a => a == "/u" || a == "/uninstall" || a == "-u");
            var assemblyPath = args.Where(a => !a.StartsWith("/") && !a.StartsWith("-")).Select(Path.GetFullPath).FirstOrDefault();
            if (assemblyPath == null)
            {
                Console.WriteLine("Usage: installutil [/u] [/name=value ...] assembly");
                return 1;
            }

            // Mono's InstallContext would keep the slash in each name and lower-case the values.
            var parameters = args.Where(a => a.StartsWith("/") && a.Contains("=")).Select(a => a.Substring(1).Split(new[] { '=' }, 2))
                .Concat(new[] { new[] { "assemblypath", assemblyPath } }).ToArray();
            var steps = uninstall
                ? new[] { "OnBeforeUninstall", "Uninstall", "OnAfterUninstall" }
                : new[] { "OnBeforeInstall", "Install", "OnAfterInstall", "OnCommitting", "Commit", "OnCommitted" };

            try
            {
                foreach (var type in Assembly.LoadFrom(assemblyPath).GetTypes()
                    .Where(t => typeof(Installer).IsAssignableFrom(t) && t.GetCustomAttributes<RunInstallerAttribute>().Any(r => r.RunInstaller)))
                {
                    var installer = (Installer)Activator.CreateInstance(type);
                    installer.Context = new InstallContext();
                    foreach (var parameter in parameters)
                    {
                        installer.Context.Parameters[parameter[0]] = parameter[1];
                    }
                    var state = new Hashtable();
                    foreach (var step in steps)
                    {
                        Console.WriteLine(type.Name + ": " + step);
                        type.GetMethod(step, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IDictionary) }, null)
                            .Invoke(installer, new object[] { state });
                    }
                }
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine("An exception occurred: " + ex.InnerException);
                return 1;
            }

            Console.WriteLine(uninstall ? "The uninstall has completed." : "The install has completed.");
            return 0;
        }
    }
}
