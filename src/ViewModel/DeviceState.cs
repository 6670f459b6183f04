/*
 * Device state values starting at 1, carried by UpdateStateEvent.
 */
namespace Thorlabs.Device.Plugin.ViewModel
{
  public  enum DeviceState
    {
        Warning =1,
        Normal,
        Error
    }
}
