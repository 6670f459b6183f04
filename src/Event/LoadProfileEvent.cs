/*
 * Prism event with a string payload; RibbonContentEventHandler opens the profile load dialog
 * whenever it is published.
 */
using Prism.Events;


namespace Thorlabs.Device.Plugin.Event
{
    public class LoadProfileEvent : PubSubEvent<string>
    {
        public LoadProfileEvent()
        {

        }
    }
}
