/*
 * Checks that the plug-in entry lists the two simulated light sources on the bus with their
 * serial, port, product and manufacturer.
 */
using System.Linq;
using Thorlabs.Device.Plugin.Plugin;
using Xunit;

namespace Thorlabs.Device.Plugin.Tests
{
    [Collection("Plugin")]
    public class DeviceListTests
    {
        [Fact]
        public void ListsTheLightSourcesOnTheBusAndTheirNumber()
        {
            var entry = new SLSDevicePluginEntry();

            var devices = entry.GetAvailableDevices();

            Assert.Equal(new[] { "SIM00001", "SIM00002" }, devices.Select(d => d.SerialNumber));
            Assert.Equal(new[] { "COM3", "COM4" }, devices.Select(d => d.Port));
            Assert.All(devices, d => Assert.Equal("SLS60x", d.Product));
            Assert.All(devices, d => Assert.Equal("Simulator", d.Manufactory));
            // The out overload returns the count, 2 here, and joins the serials with semicolons.
            Assert.Equal(2, entry.GetAvailableDevices(out string serials));
            Assert.Equal("SIM00001;SIM00002", serials);
        }
    }
}
