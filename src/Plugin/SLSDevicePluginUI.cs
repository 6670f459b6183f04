/*
 * Holds the plugin's main and ribbon views with their view models. The view models are made once
 * in the constructor, and each view is built on its first request and then reused, so every caller
 * gets the same instance.
 */
using Thorlabs.Device.Plugin.View;
using Thorlabs.PluginInterfaces;
using System.Windows;
using Thorlabs.Device.Plugin.ViewModel;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class SLSDevicePluginUI : IPluginUI
    {
        private RibbonContent topViewContent;
        private MainContent mainContent;
        private MainContentViewModel _mainViewModel;
        private TopWindowViewModel _topWindowViewModel;
        private ModeOption modeOptionContent;
        private ModeOptionViewModel _modeOptionViewModel;

        /// <summary>
        /// Building TopWindowViewModel resolves services from the locator, so SLSDataService must
        /// already be registered when this runs.
        /// </summary>
        public SLSDevicePluginUI()
        {
            _mainViewModel = new MainContentViewModel();
            _topWindowViewModel = new TopWindowViewModel();
        }

        public FrameworkElement GetMainView()
        {
            if (this.mainContent == null)
            {
                this.mainContent = new MainContent(_mainViewModel);
            }

            return this.mainContent;
        }

        public FrameworkElement GetTopView()
        {
            if (this.topViewContent == null)
            {
                this.topViewContent = new RibbonContent(_topWindowViewModel);
            }

            return this.topViewContent;
        }



    }
}
