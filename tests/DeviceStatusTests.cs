/*
 * Checks that opening, status reading and control go through SLSModel and SLSDataService against
 * the simulated light source. Most tests share the fixture's data service, which stays open on the
 * first device, so each test first writes the device state it needs through that service. Status
 * tests write the device state, call UpdateStatus, and read the model's properties. Control tests
 * set model properties and read the result back from the device. Device state and published events
 * outlive each test, so any fault a test sets is cleared in a finally block.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using CommonServiceLocator;
using Prism.Events;
using Thorlabs.Device.Plugin.Common;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.ViewModel;
using Xunit;

namespace Thorlabs.Device.Plugin.Tests
{
    /// <summary>
    /// Jobs 3, 4 and 5: connect, show the device's status, and control the light.
    /// </summary>
    [Collection("Plugin")]
    public class DeviceStatusTests
    {
        private readonly SLSDataService dataService;

        public DeviceStatusTests(PluginFixture fixture)
        {
            dataService = fixture.DataService;
        }

        [Fact]
        public void OpeningReadsTheVersionsAndAnUnknownSerialFails()
        {
            // A separate service, so that opening and failing here leave the shared service's
            // device open.
            var other = new SLSDataService();

            Assert.Equal(SLSDataService.SUCCESS, other.TryOpenDevice("SIM00002"));
            Assert.Equal("1.0", other.GetHardwareVersion());
            Assert.Equal("2.1", other.GetFirmwareVersion());
            Assert.Equal("SIM00002", other.SerialNO);

            // After the failed open the test expects an error code, an empty serial, no connection
            // and no handle left for the device opened just before.
            Assert.Equal(SLSDataService.ERROR, other.TryOpenDevice("SIM00003"));
            Assert.Equal("", other.SerialNO);
            Assert.False(other.IsConnected);
            Assert.Equal(-1, SLSCommandProvider.GetHandle("SIM00002"));
        }

        [Fact]
        public void StatusShowsWhatChangedOnTheDevice()
        {
            var model = new SLSModel(dataService);
            dataService.SetLampStatus(Light.On);
            dataService.SetShutterStatus(Shutter.Open);
            // Mode 3 reads as both analog and shutter input active; mode 2 (set further down)
            // reads as shutter input only.
            dataService.SetControlMode(3);
            dataService.SetPowerIntensity(52.3);

            model.UpdateStatus();

            Assert.True(model.IsLightOn);
            Assert.True(model.IsShutterOn);
            Assert.True(model.IsAnalogInActive);
            Assert.True(model.IsShutterInActive);
            // Compared to 6 decimal places.
            Assert.Equal(52.3, model.Power, 6);
            Assert.Equal(dataService.GetLampTemperature(), model.BulbTemperature, 1);
            Assert.Equal(dataService.GetLLGTemperature(), model.LLGTemperature, 1);
            Assert.True(model.BulbTemperature > 25);

            dataService.SetLampStatus(Light.Off);
            dataService.SetControlMode(2);
            model.UpdateStatus();

            Assert.False(model.IsLightOn);
            Assert.False(model.IsAnalogInActive);
            Assert.True(model.IsShutterInActive);

            // Under de-DE the decimal separator is a comma, so this checks that the temperatures
            // still read the same. The finally block puts the thread's culture back so later tests
            // on this thread are not affected.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                model.UpdateStatus();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal(dataService.GetLampTemperature(), model.BulbTemperature, 1);
        }

        [Fact]
        public void AFaultTurnsTheStateToWarningOrErrorAndIsPublished()
        {
            var states = new List<DeviceState>();
            // Every state the model publishes on the shared aggregator is recorded. The final
            // assert expects exactly one entry per change.
            ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<UpdateStateEvent>().Subscribe(states.Add);
            var model = new SLSModel(dataService);
            try
            {
                // The arguments are the warning flag and the error flag. A warning alone gives
                // Warning, any error gives Error with ErrFlag equal to the error value, and both
                // zero gives Normal.
                PluginFixture.SimulateFault(1, 0);
                model.UpdateStatus();
                Assert.Equal(DeviceState.Warning, model.CurrentDeviceState);

                PluginFixture.SimulateFault(1, 2);
                model.UpdateStatus();
                Assert.Equal(DeviceState.Error, model.CurrentDeviceState);
                Assert.Equal(2, model.ErrFlag);

                PluginFixture.SimulateFault(0, 0);
                model.UpdateStatus();
                Assert.Equal(DeviceState.Normal, model.CurrentDeviceState);
                Assert.Equal(new[] { DeviceState.Warning, DeviceState.Error, DeviceState.Normal }, states.ToArray());
            }
            finally
            {
                // Clears the fault even when an assert fails, so the shared device is not left
                // faulted for other tests.
                PluginFixture.SimulateFault(0, 0);
            }
        }

        [Fact]
        public void TheSequenceStopsWhenTheDeviceStopsIt()
        {
            // The model thinks a sequence is running while the device reports stop, and
            // UpdateStatus returns 1. While IsSequenceSwitching is true it returns 0. A model that
            // is not running, facing a running device, returns 0 and leaves the device stopped.
            var model = new SLSModel(dataService) { SequenceRunning = true };
            dataService.SetSequenceStatus(Seq.stop);

            Assert.Equal(1, model.UpdateStatus());

            model.IsSequenceSwitching = true;
            Assert.Equal(0, model.UpdateStatus());

            model.SequenceRunning = false;
            dataService.SetSequenceStatus(Seq.running);
            Assert.Equal(0, model.UpdateStatus());
            Assert.Equal((int)Seq.stop, dataService.GetSequenceStatus());
        }

        [Fact]
        public void TheSettersReachTheDevice()
        {
            var model = new SLSModel(dataService);
            // Starts from a known device state, because the shared service keeps whatever earlier
            // tests set.
            dataService.SetLampStatus(Light.Off);
            dataService.SetShutterStatus(Shutter.Close);
            dataService.SetControlMode(0);

            model.IsLightOn = true;
            model.IsShutterOn = true;
            Assert.Equal((int)Light.On, dataService.GetLampStatus());
            Assert.Equal((int)Shutter.Open, dataService.GetShutterStatus());

            model.IsAnalogInActive = true;
            Assert.Equal(1, dataService.GetControlMode());
            model.UpdateStatus();
            model.IsShutterInActive = true;
            Assert.Equal(3, dataService.GetControlMode());
            // A new model has not read the device's mode. The expected 2 therefore shows that the
            // mode is built from the model's own flags (analog off, shutter on) and not from the
            // device's 3.
            new SLSModel(dataService).IsShutterInActive = true;
            Assert.Equal(2, dataService.GetControlMode());

            // The power reaches the device asynchronously, so each check waits up to 5 s. 42.46 is
            // rounded to one decimal, 42.5; 250 is clamped to MaxPower and 0.01 to MinPower.
            model.Power = 42.46;
            Assert.True(SpinWait.SpinUntil(() => dataService.GetPowerIntensity() == 42.5, 5000));
            model.Power = 250;
            Assert.True(SpinWait.SpinUntil(() => dataService.GetPowerIntensity() == model.MaxPower, 5000));
            model.Power = 0.01;
            Assert.True(SpinWait.SpinUntil(() => dataService.GetPowerIntensity() == model.MinPower, 5000));
        }
    }
}
