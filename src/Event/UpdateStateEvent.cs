/*
 * Prism event that publishes a DeviceState value: Warning, Normal or Error.
 */
using Prism.Events;
using Thorlabs.Device.Plugin.ViewModel;

namespace Thorlabs.Device.Plugin.Event
{
    public class UpdateStateEvent : PubSubEvent<DeviceState>
    {
        public UpdateStateEvent()
        {
        }
    }
}
