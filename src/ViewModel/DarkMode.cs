/*
 * View-model dark mode values: Normal is 0, On 1 and Off 2.
 */
namespace Thorlabs.Device.Plugin.ViewModel
{
  public  enum DarkMode
    {
        Normal=0,
        On,
        Off
    }
}
