/*
 * Checks sequence editing, duration minimums, running and stopping, and CSV import on SLSSequence
 * and SeqItem. A sequence holds SeqItem steps whose Index is renumbered after every insert or
 * removal. UpdateSequenceDurationScale derives each step's minimum duration from the step before
 * it. Start returns a task that runs the steps on the shared device and publishes a
 * RunningSeqEvent for each step. Stop ends that task early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Prism.Events;
using Thorlabs.Device.Plugin.Common;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Plugin.Model;
using Xunit;

namespace Thorlabs.Device.Plugin.Tests
{
    /// <summary>
    /// Jobs 6, 7 and 8: edit, run, and import a sequence.
    /// </summary>
    [Collection("Plugin")]
    public class SequenceTests
    {
        private readonly SLSDataService dataService;

        public SequenceTests(PluginFixture fixture)
        {
            dataService = fixture.DataService;
        }

        [Fact]
        public void AddingAfterTheSelectedStepAndRemovingTheFocusedStepsRenumber()
        {
            var sequence = new SLSSequence(dataService);
            // Add(true) adds a lamp-on step and Add(false) a lamp-off step. A new step goes after
            // the selected step and becomes the selected one.
            sequence.Add(true);
            sequence.Add(true);
            sequence.Add(true);
            var second = sequence.Items[1];

            sequence.SelectedItem = sequence.Items[0];
            sequence.Add(true);

            Assert.Same(sequence.Items[1], sequence.SelectedItem);
            Assert.Same(second, sequence.Items[2]);
            Assert.Equal(new[] { 0, 1, 2, 3 }, sequence.Items.Select(i => (int)i.Index));

            sequence.Items[0].IsFocused = true;
            sequence.Items[2].IsFocused = true;
            // Every focused step is removed, and the remaining steps are numbered again from 0.
            sequence.Remove();

            Assert.Equal(2, sequence.Items.Count);
            Assert.DoesNotContain(second, sequence.Items);
            Assert.Equal(new[] { 0, 1 }, sequence.Items.Select(i => (int)i.Index));

            sequence.Add(false);
            // With no selection, Add appends at the end.
            sequence.SelectedItem = null;
            sequence.Add(false);
            Assert.Equal(2, sequence.Items.Count(i => i.LightItem == Light.Off));
        }

        [Fact]
        public void ALampOffStepAfterALampOnStepGetsTheLongerMinimum()
        {
            var sequence = new SLSSequence(dataService);
            sequence.Add(50, Shutter.Open, Light.On, 1);
            sequence.Add(50, Shutter.Open, Light.Off, 2);
            sequence.Add(50, Shutter.Open, Light.Off, 2);

            sequence.UpdateSequenceDurationScale();

            // A lamp-off step right after a lamp-on step gets a minimum of 5, and its duration of
            // 2 is raised to 5. An off step after an off step keeps a minimum of 1 and its
            // duration of 2.
            Assert.Equal(new[] { 1, 5, 1 }, sequence.Items.Select(i => i.Minduration));
            Assert.Equal(new[] { 1, 5, 2 }, sequence.Items.Select(i => i.Duration));
        }

        [Fact]
        public async Task ACycleRunSetsEachLampOnStepsPowerAndCountsDown()
        {
            var steps = new List<string>();
            var sequence = new SLSSequence(dataService) { SeqMode = (ushort)SeqMode.Cycle, CycleNumber = 2 };
            sequence.Add(30, Shutter.Open, Light.On, 1);
            sequence.Add(40, Shutter.Close, Light.On, 1);
            // Only steps seen while the run is in progress are recorded, so events raised by other
            // tests' sequences are not counted.
            ServiceLocator.Current.GetInstance<EventAggregator>().GetEvent<RunningSeqEvent>().Subscribe(e =>
            {
                if (sequence.IsRunning)
                {
                    steps.Add($"{e.IsLightOn} {e.IsShutterOn} {dataService.GetPowerIntensity()} {sequence.CountDownCycle}");
                }
            });
            dataService.SetSequenceStatus(Seq.running);

            await sequence.Start();

            // Each lamp-on step sets its own power on the device before its event, 30 then 40. The
            // cycle counter reads 2 through the first pass and 1 through the second, then ends at
            // 0.
            Assert.Equal(new[] { "True True 30 2", "True False 40 2", "True True 30 1", "True False 40 1" }, steps);
            Assert.Equal(0u, sequence.CountDownCycle);
            Assert.False(sequence.IsRunning);
            Assert.Equal((int)Seq.stop, dataService.GetSequenceStatus());
        }

        [Fact]
        public async Task StopEndsARepeatingRunOfAStepLongerThanAnIntOfMilliseconds()
        {
            var sequence = new SLSSequence(dataService);
            sequence.Init();
            // 3,000,000 s is 3,000,000,000 ms, more than int.MaxValue (2,147,483,647). The run
            // therefore cannot finish on its own within the test, and only Stop can end it.
            sequence.Add(50, Shutter.Open, Light.On, 3000000);
            Assert.True(sequence.Items[0].DurationMS > int.MaxValue);

            var run = sequence.Start();
            Assert.True(sequence.IsRunning);
            await Task.Delay(200);
            sequence.Stop();

            // WhenAny returns the run task only if it completes before the 5 s delay does.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(5000)));
            Assert.False(sequence.IsRunning);
        }

        [Fact]
        public async Task StartRefusesAStepUnderOneSecond()
        {
            var sequence = new SLSSequence(dataService);
            // Adding straight to Items skips the minimum-duration logic, so Start sees a step with
            // a minimum of 0. It is expected to throw before the sequence is marked running.
            sequence.Items.Add(new SeqItem { Minduration = 0, LightItem = Light.On });

            await Assert.ThrowsAsync<Exception>(() => sequence.Start());
            Assert.False(sequence.IsRunning);
        }

        [Fact]
        public void ACsvLineReadsBackAsAStepAndABadOneIsQuoted()
        {
            // The fields are index, power, lamp, shutter and duration, and a trailing carriage
            // return is accepted.
            var item = SeqItem.FromCsv("3,42.5,On,Open,7\r");

            Assert.Equal(3, item.Index);
            Assert.Equal(42.5f, item.Power);
            Assert.Equal(Light.On, item.LightItem);
            Assert.Equal(Shutter.Open, item.ShutterItem);
            Assert.Equal(7, item.Duration);
            // An unknown lamp value makes the whole line fail, and the message is that line in
            // single quotes.
            Assert.Equal("'1,50,Dim,Open,5'", Assert.Throws<Exception>(() => SeqItem.FromCsv("1,50,Dim,Open,5")).Message);
        }
    }
}
