/*
 * View model for the device's dark-mode option: it reads the mode from the device once on
 * construction and writes every change back. One DarkMode value stands for two device settings,
 * the dark control and the error LED status, and GetDarkMode and SetDarkMode translate between
 * them.
 */
using Thorlabs.Device.Plugin.Common;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Shared.Service;
using CommonServiceLocator;
using Prism.Events;
using Thorlabs.Device.Plugin.Event;
using Telerik.Windows.Controls;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public class ModeOptionViewModel :BindableBase
    {

        private SLSDataService _dataService;

        public ModeOptionViewModel()
        {
            _dataService = ServiceLocator.Current.GetInstance<SLSDataService>();
            GetDarkMode();
        }
        /// <summary>
        /// GetDarkMode sets this field directly, so reading the device state does not write it
        /// back.
        /// </summary>
        private DarkMode dark;

        public DarkMode Dark
        {
            get { return dark; }
            // The device is written before the change notification is raised.
            set { if (dark != value)
                {
                    dark = value;
                    SetDarkMode(value);
                    OnPropertyChanged(() => Dark);
                } }
        }
        /// <summary>
        /// Dark control disabled gives Normal. Enabled with LED enabled gives On, enabled with LED
        /// disabled gives Off. Any other value leaves the field at its default.
        /// </summary>
        private void GetDarkMode()
        {
            var darkControl = _dataService.GetDarkMode();
            if (darkControl == (int)DarkControl.disable) {
                dark = DarkMode.Normal;
                return;
            }
            if (darkControl == (int)DarkControl.enable)
            {
                var ledStatus = _dataService.GetErrorLEDStatus();
                if (ledStatus == (int)Led.enable)
                {
                    dark = DarkMode.On; return;
                }
                if (ledStatus == (int)Led.disable)
                {
                    dark = DarkMode.Off; return;
                }
            }
        }
        /// <summary>
        /// For On and Off the LED status is written before dark control is enabled, while Normal
        /// only disables dark control and leaves the LED setting as it is.
        /// </summary>
        private void SetDarkMode(DarkMode v)
        {
            switch (v)
            {
                case DarkMode.Normal:
                    _dataService.SetDarkMode(DarkControl.disable);
                    break;
                case DarkMode.On:
                    _dataService.SetErrorLEDStatus(Led.enable);
                    _dataService.SetDarkMode(DarkControl.enable);
                    break;
                case DarkMode.Off:
                    _dataService.SetErrorLEDStatus(Led.disable);
                    _dataService.SetDarkMode(DarkControl.enable);
                    break;
                default:
                    break;
            }
        }
            
    }
}
