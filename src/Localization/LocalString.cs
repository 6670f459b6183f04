#region using

using Thorlabs.Device.Shared.Localization;

#endregion using

namespace Thorlabs.Device.Plugin.Localization
{
    public class LocalString : LocalizationExtensionTemplate<PluginLocalizationKey>
    {
        /// <summary>
        /// This constructor must be declared, or you can't use this class to create WPF element defination. 
        /// </summary>
        public LocalString()
            : base(PluginLocalizationService.GetInstance())
        {
        }

        /// <summary>
        /// Sets Kind directly for use from code; the parameterless constructor leaves it unset for
        /// XAML.
        /// </summary>
        public LocalString(PluginLocalizationKey kind)
            : base(PluginLocalizationService.GetInstance())
        {
            Kind = kind;
        }
    }

    public class PluginLocalizationService : LocalizationServiceTemplate<PluginLocalizationKey>
    {
        private static PluginLocalizationService instance;
        private PluginLocalizationService() : base()
        {
        }

        /// <summary>
        /// Runs the first time the type is touched, including through GetInstance, so the shell's
        /// service is registered before any instance is handed out.
        /// </summary>
        static PluginLocalizationService()
        {
            instance = new PluginLocalizationService();
            PluginLocalizationShell.ResiterService(instance);
        }

        public static PluginLocalizationService GetInstance()
        {
            return instance;
        }
    }

    /// <summary>
    /// This class must be declared, for instance, you can't declare class variable like this.
    /// private static PluginLocalizationShell o = new PluginLocalizationShell();
    /// </summary>
    public class PluginLocalizationShell : LocalizationClassTemplate<PluginLocalizationKey>
    {
        /// <summary>
        /// Overwrites the shared service on every call; the last registration wins.
        /// </summary>
        public static void ResiterService(ILocalizationService _service)
        {
            service = _service;
        }

        /// <summary>
        /// This constructor must be declared. 
        /// </summary>
        public PluginLocalizationShell() : base()
        { }
    }
}
