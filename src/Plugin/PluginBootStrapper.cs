/*
 * Subclasses Prism's Unity bootstrapper without adding any setup of its own.
 */
using Unity;
using Prism.Unity;
using Telerik.Windows.Controls;

namespace Thorlabs.Device.Plugin.Plugin
{
    internal class PluginBootstrapper : UnityBootstrapper
    {
        public PluginBootstrapper()
        {
        }
    }
}
