/*
 * Prism event carrying status text; RibbonContentEventHandler publishes profile save and load
 * results on it.
 */
using Prism.Events;

namespace Thorlabs.Device.Plugin.Event
{
    public class UpdateStatusEvent : PubSubEvent<string>
    {
        public UpdateStatusEvent()
        {

        }
    }
}
