/*
 * Lists attached devices and creates plugin instances that share the entry's one SLSDataService. A
 * plugin's constructor registers that service in the Unity container before it builds the UI,
 * because the UI's ribbon view model resolves SLSDataService from the service locator while it is
 * being created. The controller forwards connect, disconnect and status calls to the main view's
 * view model, while the SDK and the device listing use the data service directly.
 */
using Thorlabs.Device.Shared.Localization;
using Thorlabs.Device.Shared.Interfaces;
using Thorlabs.PluginInterfaces;
using System.Linq;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Plugin.Model;
using System;
using System.Collections.Generic;
using Unity;
using CommonServiceLocator;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class SLSDevicePlugin : DevicePlugin
    {
        /// <summary>
        /// Shared by every instance; each plugin constructor overwrites it, so the most recently
        /// created plugin decides its value.
        /// </summary>
        public static bool IsStandAlone=true;
        #region Constructor
        private SLSDevicePluginController controller;
        private SLSDevicePluginUI ui;
        private SLSDeviceSDK sdk;

        public SLSDevicePlugin(bool isStandAlone, SLSDataService dataService)
        {
            IsStandAlone = isStandAlone;
            PluginExtension.SetWorkDirectory(isStandAlone);
            PluginExtension.Init(isStandAlone);
            var container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            container.RegisterInstance(dataService);

            ui = new SLSDevicePluginUI();
            controller = new SLSDevicePluginController(ui);
            sdk = new SLSDeviceSDK(dataService);
        }

        #endregion

        public override void Dispose()
        {
            PluginExtension.Dispose();
        }

        public override PluginControler GetControler()
        {
            return controller;
        }

        public override DeviceSDK GetDeviceSDK()
        {
            return sdk;
        }

        public override IPluginUI GetPluginUI()
        {
            return ui;
        }
    }

    public class SLSDevicePluginController : PluginControler
    {
        private Device.Plugin.ViewModel.MainContentViewModel mainViewModel;
        private LocalizationManager localizationManager;

        public SLSDevicePluginController(SLSDevicePluginUI ui)
        {
            localizationManager = LocalizationManager.GetInstance();
            // If the DataContext is not a MainContentViewModel the cast gives null and the next
            // call throws.
            mainViewModel = ui.GetMainView().DataContext as ViewModel.MainContentViewModel;
            mainViewModel.SetController(this);
        }

        public override void Connect(string id)
        {
            // Any negative result from the view model becomes an exception; zero and positive
            // results count as a successful connect.
            if (mainViewModel.Connect(id) < 0)
            {
                throw new Exception("connect failed");
            }
        }

        public override void Disconnect()
        {
            mainViewModel.Disconnect(false);
        }

        public override bool IsConnected()
        {
            return mainViewModel.IsConnected();
        }


        public override void SetLocalization(string lanId)
        {
            // The language is set only when it differs from the current one, so repeated calls
            // with the same id do nothing.
            if (localizationManager.CurrentLanguage != lanId)
            {
                localizationManager.SetLanguage(lanId);
            }
        }
    }

    public class SLSDevicePluginEntry : PluginEntry, IPluginEntry
    {
        private SLSDataService dataService;
        public SLSDevicePluginEntry()
        {
            if (dataService == null)
            {
                dataService = new SLSDataService();
            }
        }
        #region PluginEntry Members

        public override DevicePlugin CreatePlugin()
        {
            return new SLSDevicePlugin(false, dataService);
        }
        #endregion

        /// <summary>
        /// Used as the CreatePlugin delegate of each listed DeviceInfo, so plugins made from a
        /// listing run as standalone.
        /// </summary>
        public DevicePlugin CreatePluginStandlone()
        {
            return new SLSDevicePlugin(true, dataService);
        }

        public override int GetAvailableDevices(out string devices)
        {
            var devs = GetAvailableDevices();
            devices = string.Join(";", devs.Select(d => d.SerialNumber));
            // For example, serials "A1" and "B2" give "A1;B2" and 2.
            return devs.Length;

        }

        /// <summary>
        /// TryListDevice fills a comma-separated text; a result above zero means there is something
        /// to parse, and any other result gives an empty array.
        /// </summary>
        public Shared.Common.DeviceInfo[] GetAvailableDevices()
        {
            List<Shared.Common.DeviceInfo> devs = new List<Shared.Common.DeviceInfo>();
            if (dataService == null)
            {
                dataService = new SLSDataService();
            }
            string deviceInfos = "";
            var result = dataService.TryListDevice(ref deviceInfos);
            
            if (result > 0)
            {
                // Trailing NULs are trimmed and entries starting with a NUL are dropped; the rest
                // alternate serial number, then descriptor.
                var deviceInfoLists = deviceInfos.TrimEnd('\0').Split(',').Where(info => !info.StartsWith("\0", StringComparison.Ordinal)).ToList();
                if (deviceInfoLists.Count > 1)
                {

                    // Steps over pairs; with an odd count the last unpaired entry is ignored, and
                    // a single entry yields nothing.
                    for (var i = 0; i < deviceInfoLists.Count - 1; i += 2)
                    {
                        string devinfo = deviceInfoLists[i + 1];
                        if (devinfo.ToUpper().Contains(Shared.ThorlabsProduct.HardwareFilterName))
                        {
                            // The descriptor needs at least five '&'-separated fields: for the
                            // pair "SN1" and "a&b&P&M&COM3", if the descriptor passes the filter,
                            // serial SN1 gets product P, manufacturer M and port COM3; fewer
                            // fields make the indexing throw.
                            var deviceInfo = devinfo.Split('&');
                            devs.Add(new Shared.Common.DeviceInfo() { SerialNumber = deviceInfoLists[i], Product = deviceInfo[2], Manufactory = deviceInfo[3], Port = deviceInfo[4], CreatePlugin = CreatePluginStandlone });
                        }
                    }
                }
            }
            return devs.ToArray();
        }
    }
}
