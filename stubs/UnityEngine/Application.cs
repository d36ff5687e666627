/*
 * Stand-in for the Unity API: Application, Screen, SystemInfo and Debug. Their values come from
 * the settings of UnityEngine.StandIn.Runtime (editor flag, data folder, platform) and the
 * machine; Quit is recorded for the player, OpenURL is only logged, Debug writes to the console.
 */
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class Application
    {
        public static bool isEditor { get { return Runtime.IsEditor; } }

        public static RuntimePlatform platform { get { return Runtime.CurrentPlatform(); } }

        public static bool isMobilePlatform
        {
            get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; }
        }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(Runtime.DataPath);
                return Runtime.DataPath;
            }
        }

        public static string dataPath { get { return Runtime.DataPath; } }

        /// <summary>Name and version of the program that runs the game (the player settings of a build).</summary>
        public static string productName { get { return AppName().Name; } }

        public static string version { get { return AppName().Version.ToString(2); } }

        private static System.Reflection.AssemblyName AppName()
        {
            return (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName();
        }

        public static void Quit()
        {
            Runtime.QuitRequested = true;
            Console.WriteLine("[quit]");
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("[open url] " + url);
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = 1920, height = 1080, refreshRate = 60 }; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return Environment.MachineName + "-" + Environment.UserName; }
        }

        public static string deviceModel { get { return Environment.OSVersion.Platform.ToString(); } }

        public static DeviceType deviceType { get { return DeviceType.Desktop; } }

        public static string deviceName { get { return Environment.MachineName; } }

        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }

        public static void LogFormat(string format, params object[] args) { Console.WriteLine(format, args); }

        public static void LogWarning(object message) { Console.WriteLine("[warning] " + message); }

        public static void LogError(object message) { Console.WriteLine("[error] " + message); }

        public static void LogException(Exception exception) { Console.WriteLine("[exception] " + exception); }
    }
}
