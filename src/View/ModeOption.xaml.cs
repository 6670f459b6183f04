/*
 * Hosts the mode option view; each instance creates its own ModeOptionViewModel and binds it as
 * the data context.
 */
using System.Windows.Controls;
using Thorlabs.Device.Plugin.ViewModel;

namespace Thorlabs.Device.Plugin.View
{
    /// <summary>
    ///     ModeOption.xaml 的交互逻辑
    /// </summary>
    public partial class ModeOption : UserControl
    {
        private ModeOptionViewModel _vm;

        public ModeOption()
        {
            InitializeComponent();
            _vm = new ModeOptionViewModel();
            DataContext = _vm;
        }

    }
}
