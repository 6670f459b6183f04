/*
 * Prism event that carries a RunningSeqEventArgs: a pair of flags, one for light on and one for
 * shutter on, both filled in by its constructor.
 */
using Prism.Events;


namespace Thorlabs.Device.Plugin.Event
{
    public class RunningSeqEvent : PubSubEvent<RunningSeqEventArgs>
    {
        public RunningSeqEvent()
        {

        }
    }

    public class RunningSeqEventArgs
    {
        public bool IsLightOn { get; set; }
        public bool IsShutterOn { get; set; }

        public RunningSeqEventArgs(bool isLightOn, bool isShutterOn)
        {
            IsLightOn = isLightOn;
            IsShutterOn = isShutterOn;
        }
    }
}
