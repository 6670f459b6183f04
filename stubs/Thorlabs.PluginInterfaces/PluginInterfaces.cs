// Stand-in for the host's plug-in interfaces (Thorlabs.PluginInterfaces), which no registry
// serves: what the host and a device plug-in agree on, with only the members the plug-in calls.
using System;
using System.Windows;

namespace Thorlabs.PluginInterfaces
{
    public abstract class PluginEntry
    {
        public abstract DevicePlugin CreatePlugin();

        /// <summary>
        /// Returns the number of devices found; devices lists their serial numbers.
        /// </summary>
        public abstract int GetAvailableDevices(out string devices);
    }

    public abstract class DevicePlugin
    {
        public abstract void Dispose();

        public abstract PluginControler GetControler();

        public abstract DeviceSDK GetDeviceSDK();

        public abstract IPluginUI GetPluginUI();
    }

    public abstract class PluginControler
    {
        /// <summary>
        /// Raised with the serial number of a device that dropped; the host handles it.
        /// </summary>
        public event Action<string> Dropped;

        public abstract void Connect(string id);

        public abstract void Disconnect();

        public abstract bool IsConnected();

        public abstract void SetLocalization(string lanId);

        public void DeviceDropped(string serial)
        {
            Dropped?.Invoke(serial);
        }
    }

    public abstract class DeviceSDK
    {
        public abstract string GetActions();

        public abstract void InvokeQueryAction(string actionName, out double returnValue);

        public abstract void InvokeQueryAction(string actionName, out string returnValue);

        public abstract void InvokeNonQueryAction(string actionName, double paramValue);

        public abstract void InvokeNonQueryAction(string actionName, string strParams);
    }

    public interface IPluginUI
    {
        FrameworkElement GetMainView();

        FrameworkElement GetTopView();
    }
}
