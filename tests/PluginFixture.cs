using System.Runtime.InteropServices;
using CommonServiceLocator;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Plugin;
using Unity;
using Xunit;

namespace Thorlabs.Device.Plugin.Tests
{
    /// <summary>
    /// Sets up the container as the hosted plug-in does, with one data service registered in it
    /// and open on the first simulated light source. The service locator, the event aggregator
    /// and the simulated bus are shared, so every test runs in this one collection.
    /// </summary>
    public class PluginFixture
    {
        public const string Serial = "SIM00001";

        public PluginFixture()
        {
            var container = PluginExtension.GetUnityContainer(false);
            container.RegisterInstance(new SLSDataService());
            DataService.TryOpenDevice(Serial);
        }

        public SLSDataService DataService => ServiceLocator.Current.GetInstance<SLSDataService>();

        /// <summary>
        /// Sets the open light source's warning and error flags, as a fault would.
        /// </summary>
        public static void SimulateFault(int warning, int error)
        {
            SimulateFault(SLSCommandProvider.GetHandle(Serial), warning, error);
        }

        [DllImport("SLS60xCommandLib_win32.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SimulateFault(int hdl, int warning, int error);
    }

    [CollectionDefinition("Plugin")]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }
}
