/*
 * Static settings: the SignalR URL, with Port parsed from it (6584), shared and per-user data
 * folders, and the assembly version that LocalSignHubWrapper adds to pad metadata.
 */
using System;
using System.Reflection;

namespace JalnoTro.LocalSign.SDK
{
    public class Utils
    {
        public const string LocalSignSignalrUrl = "https://localhost:6584";
        
        public static string AppDataDir { get; } = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/JalnoTro/LocalSign/";
        public static string AppUserDataDir { get; } = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/JalnoTro/LocalSign/";
        
        public static int Port { get; } = new Uri(LocalSignSignalrUrl).Port;
        public static string LocalSignVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}
