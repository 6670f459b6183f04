/*
 * Ribbon view bound to the given TopWindowViewModel. When the plugin is not running stand-alone,
 * the view takes the host's main brush as its background and reveals the option button, which
 * opens the mode options in a modal window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Plugin.ViewModel;

namespace Thorlabs.Device.Plugin.View
{
    /// <summary>
    ///     RibbonContent.xaml 的交互逻辑
    /// </summary>
    public partial class RibbonContent : UserControl
    {
        private static readonly PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();
        public RibbonContent(TopWindowViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            // In stand-alone mode the default background stays, and the option button keeps the
            // visibility set in markup.
            if (!SLSDevicePlugin.IsStandAlone)
            {
                Background = (SolidColorBrush) FindResource(
                                 MaterialResourceKey.MainBrush);
                OptionButton.Visibility = Visibility.Visible;
            }
        }

        private void OptionButton_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a fresh ModeOption, and with it a fresh view model, inside a grid
            // with a 10-unit margin. It is shown in a fixed-size window, 800 by 450, centred on
            // the screen.
            var style = (Style)Application.Current.FindResource("RadWindowStyle");
            var option = new Thorlabs.Device.Plugin.View.ModeOption();
            var grid = new Grid(){ Margin = new Thickness(10) };
            grid.Children.Add(option);
            var dialog = new RadWindow()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Header = localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.Settings),
                Height = 450,
                Width = 800,
                ResizeMode = ResizeMode.NoResize,
                Style = style,
                Content = grid
            };
            // The window is kept out of the taskbar, and ShowDialog blocks until it closes.
            RadWindowInteropHelper.SetShowInTaskbar(dialog, false);
            dialog.ShowDialog();
        }
    }
}
