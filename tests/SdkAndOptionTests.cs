/*
 * Checks the dark mode option and the device SDK the host calls by action name. The SDK describes
 * as JSON the SLSDataService methods marked ExportAction, with their parameters, ranges, enum
 * definitions and units. It invokes a Set action with one double or a Get action that returns a
 * double. The tests compare that list with reflection over SLSDataService and round-trip each
 * action through the shared device.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Thorlabs.Device.Plugin.Common;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Plugin.ViewModel;
using Thorlabs.PluginInterfaces;
using Xunit;

namespace Thorlabs.Device.Plugin.Tests
{
    /// <summary>
    /// Jobs 10 and 11: the dark mode option, and the device SDK the host calls.
    /// </summary>
    [Collection("Plugin")]
    public class SdkAndOptionTests
    {
        private readonly SLSDataService dataService;

        public SdkAndOptionTests(PluginFixture fixture)
        {
            dataService = fixture.DataService;
        }

        [Fact]
        public void DarkModeIsReadFromTheDeviceAndSetOnIt()
        {
            // With dark control and the error LED both enabled, the option reads On.
            dataService.SetDarkMode(DarkControl.enable);
            dataService.SetErrorLEDStatus(Led.enable);
            var options = new ModeOptionViewModel();
            Assert.Equal(DarkMode.On, options.Dark);

            // Setting Off is expected to disable the error LED but to leave the device's dark
            // control enabled.
            options.Dark = DarkMode.Off;

            Assert.Equal((int)Led.disable, dataService.GetErrorLEDStatus());
            Assert.Equal((int)DarkControl.enable, dataService.GetDarkMode());
        }

        [Fact]
        public void TheActionListDescribesEachExportedAction()
        {
            var actions = JArray.Parse(new SLSDeviceSDK(dataService).GetActions());

            var exported = typeof(SLSDataService).GetMethods().Where(m => m.IsDefined(typeof(ExportActionAttribute), false)).Select(m => m.Name);
            // Both sides are sorted, so only the set of names must match, not their order.
            Assert.Equal(exported.OrderBy(n => n), actions.Select(a => (string)a["Name"]).OrderBy(n => n));
            var power = actions.Single(a => (string)a["Name"] == "SetPowerIntensity")["Parameters"].Single();
            Assert.Equal("PowerIntensity", (string)power["Name"]);
            Assert.Equal(0.1, (double)power["Min"]);
            Assert.Equal(100, (double)power["Max"]);
            Assert.Equal((int)BaseType.Double, (int)power["ParamType"]);
            var lamp = actions.Single(a => (string)a["Name"] == "SetLampStatus")["Parameters"].Single();
            Assert.Equal((int)BaseType.Enum, (int)lamp["ParamType"]);
            // Enum parameters are described as name,value pairs joined by commas.
            Assert.Equal("Off,0,On,1", (string)lamp["EnumDefinition"]);
            Assert.Equal("℃", (string)actions.Single(a => (string)a["Name"] == "GetLampTemperature")["Unit"]);
        }

        [Fact]
        public void EachListedActionReachesTheDevice()
        {
            var sdk = new SLSDeviceSDK(dataService);
            var names = JArray.Parse(sdk.GetActions()).Select(a => (string)a["Name"]).ToList();
            // Nonzero fault flags make the warning and error getters nonzero too, because the Get
            // loop asserts that every value differs from 0.
            PluginFixture.SimulateFault(2, 4);
            try
            {
                foreach (var name in names.Where(n => n.StartsWith("Set")))
                {
                    // 0 and 1 are valid for every setter, enums included, and each is read back
                    // through the Get action of the same name.
                    foreach (var value in new[] { 0.0, 1.0 })
                    {
                        sdk.InvokeNonQueryAction(name, value);
                        sdk.InvokeQueryAction("Get" + name.Substring(3), out double read);
                        Assert.True(value == read, name + " " + value);
                    }
                }
                foreach (var name in names.Where(n => n.StartsWith("Get")))
                {
                    sdk.InvokeQueryAction(name, out double value);
                    Assert.True(value != 0, name);
                    Assert.Equal(System.Convert.ToDouble(typeof(SLSDataService).GetMethod(name).Invoke(dataService, null)), value);
                }
            }
            finally
            {
                PluginFixture.SimulateFault(0, 0);
            }
            // An unknown action name does not throw and leaves the out value at 0.
            sdk.InvokeQueryAction("GetNothing", out double unknown);
            Assert.Equal(0.0, unknown);
        }
    }
}
