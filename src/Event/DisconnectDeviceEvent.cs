/*
 * Prism pub/sub event with a string payload and an empty constructor.
 */
#region using

using Prism.Events;

#endregion


namespace Thorlabs.Device.Plugin.Event
{
    public class DisconnectDeviceEvent : PubSubEvent<string>
    {
        public DisconnectDeviceEvent()
        {

        }
    }
}
