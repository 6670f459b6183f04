/*
 * Prism event with a string payload; RibbonContentEventHandler opens the profile save dialog
 * whenever it is published.
 */
using Prism.Events;


namespace Thorlabs.Device.Plugin.Event
{
    public class SaveProfileEvent : PubSubEvent<string>
    {
        public SaveProfileEvent()
        {

        }
    }
}
