// Stand-in for the host's common types (Thorlabs.Device.Shared), which no registry serves.
using System;
using Thorlabs.Device.Shared.Common;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Shared.Common
{
    public class DeviceInfo
    {
        public string SerialNumber { get; set; }
        public string Product { get; set; }
        public string Manufactory { get; set; }
        public string Port { get; set; }
        public Func<DevicePlugin> CreatePlugin { get; set; }
    }

    public static class AppearanceConfiguration
    {
        public static string ThemeName { get; } = "Material";
        public static bool IsButtonTextDisplay { get; private set; }
        public static int RibbonButtonSize { get; private set; } = 32;
        public static int RibbonIconSize { get; private set; } = 16;
        public static bool IsShowHideMenu { get; private set; }

        /// <summary>
        /// Large ribbon buttons show their text under a larger icon.
        /// </summary>
        public static void SetRibbonAppearance(bool isLarge)
        {
            IsButtonTextDisplay = isLarge;
            RibbonButtonSize = isLarge ? 64 : 32;
            RibbonIconSize = isLarge ? 32 : 16;
        }

        public static void SetShowHideMenu(bool isShow)
        {
            IsShowHideMenu = isShow;
        }
    }

    /// <summary>
    /// The folder that file dialogs open in: the last one set, the user's Documents until then.
    /// </summary>
    public static class RepositoryManager
    {
        private static string currentDirectory;

        public static string GetCurrentDirectory()
        {
            return currentDirectory ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        public static void SetCurrentDirectory(string directory)
        {
            currentDirectory = directory;
        }
    }
}

namespace Thorlabs.Device.Shared.Interfaces
{
    /// <summary>
    /// What a stand-alone host asks of a plug-in entry.
    /// </summary>
    public interface IPluginEntry
    {
        DeviceInfo[] GetAvailableDevices();
    }
}

namespace Thorlabs.Device.Shared.Helper
{
    public static class LogHelper
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine("ERROR " + message);
        }

        public static void Info(string message)
        {
            Console.Error.WriteLine("INFO " + message);
        }
    }
}
