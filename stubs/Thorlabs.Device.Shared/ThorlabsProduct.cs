// Stand-in for the host's product settings (Thorlabs.Device.Shared), which no registry serves.
using System;
using System.Configuration;
using System.IO;

namespace Thorlabs.Device.Shared
{
    public static class ThorlabsProduct
    {
        private static Configuration personalizationConfig;

        public static string ProductName { get; } = "SLS";

        /// <summary>
        /// Upper-case text that a device's info must contain for the plug-in to list it.
        /// </summary>
        public static string HardwareFilterName { get; } = "SLS";

        public static string WorkDirectory { get; set; } = Environment.CurrentDirectory;

        public static string InstallDirectory { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The user's settings file in the work directory, opened on first use.
        /// </summary>
        public static Configuration PersonalizationConfig
        {
            get
            {
                if (personalizationConfig == null)
                {
                    var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(WorkDirectory, "Personalization.config") };
                    personalizationConfig = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                }
                return personalizationConfig;
            }
        }
    }
}
