using System;
using System.Windows;
using System.Windows.Controls;
using Thorlabs.Device.Plugin.Plugin;

namespace Host
{
    /// <summary>
    /// The host's part: list the light sources, create the plug-in, show its views, connect to
    /// the first device listed, and disconnect and dispose on closing.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var application = new Application();
            var entry = new SLSDevicePluginEntry();
            var devices = entry.GetAvailableDevices();
            var plugin = entry.CreatePlugin();

            var views = new DockPanel();
            var topView = plugin.GetPluginUI().GetTopView();
            DockPanel.SetDock(topView, Dock.Top);
            views.Children.Add(topView);
            views.Children.Add(plugin.GetPluginUI().GetMainView());
            var window = new Window { Title = "Light source", Width = 1100, Height = 700, Content = views };

            if (devices.Length > 0)
            {
                plugin.GetControler().Connect(devices[0].SerialNumber);
            }
            window.Closing += (sender, e) =>
            {
                plugin.GetControler().Disconnect();
                plugin.Dispose();
            };
            application.Run(window);
        }
    }
}
