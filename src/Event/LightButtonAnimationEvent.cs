/*
 * Prism pub/sub event that delivers an int payload to its subscribers.
 */
using Prism.Events;

namespace Thorlabs.Device.Plugin.Event
{
    public class LightButtonAnimationEvent : PubSubEvent<int>
    {
        public LightButtonAnimationEvent()
        {

        }
    }
}
