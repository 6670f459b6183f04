/*
 * Maps action names from a host to SLSDataService calls. Numeric queries convert each result to
 * double, string queries return firmware or hardware version text, and numeric commands cast the
 * parameter to the enum or int that each setter takes. Unknown names do nothing and leave the
 * default result.
 */
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Common;
using Thorlabs.PluginInterfaces;
using System;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class SLSDeviceSDK : DeviceSDK
    {
        private SLSDataService dataService;
        public SLSDeviceSDK(SLSDataService _dataService)
        {
            dataService = _dataService;
        }

        /// <summary>
        /// The list is built by SLSDataService.GetActions from the SLSDataService type; the names
        /// handled below are matched as exact, case-sensitive strings.
        /// </summary>
        public override string GetActions()
        {
            return SLSDataService.GetActions(typeof(SLSDataService));
        }

        public override void InvokeQueryAction(string actionName, out double returnValue)
        {
            // Assigned before the try, so the out value is 0.0 when the name is unknown or when
            // any call or conversion throws; a failure and a real zero read the same.
            returnValue = 0.0;
            try
            {

                switch (actionName)
                {
                    case "GetPowerIntensity":
                        returnValue = Convert.ToDouble(dataService.GetPowerIntensity());
                        break;
                    case "GetLampTemperature":
                        returnValue = Convert.ToDouble(dataService.GetLampTemperature());
                        break;
                    case "GetLLGTemperature":
                        returnValue = Convert.ToDouble(dataService.GetLLGTemperature());
                        break;
                    case "GetLampStatus":
                        returnValue = Convert.ToDouble(dataService.GetLampStatus());
                        break;
                    case "GetShutterStatus":
                        returnValue = Convert.ToDouble(dataService.GetShutterStatus());
                        break;
                    case "GetControlMode":
                        returnValue = Convert.ToDouble(dataService.GetControlMode());
                        break;
                    case "GetErrorLEDStatus":
                        returnValue = Convert.ToDouble(dataService.GetErrorLEDStatus());
                        break;
                    case "GetSequenceStatus":
                        returnValue = Convert.ToDouble(dataService.GetSequenceStatus());
                        break;
                    case "GetErrorMessage":
                        returnValue = Convert.ToDouble(dataService.GetErrorMessage());
                        break;
                    case "GetWarningMessage":
                        returnValue = Convert.ToDouble(dataService.GetWarningMessage());
                        break;
                    case "GetDarkMode":
                        returnValue = Convert.ToDouble(dataService.GetDarkMode());
                        break;
                    case "GetDeviceState":
                        returnValue = Convert.ToDouble(dataService.GetDeviceState());
                        break;
                    case "GetOperationMode":
                        returnValue = Convert.ToDouble(dataService.GetOperationMode());
                        break;
                    case "GetWheelStatus":
                        returnValue = Convert.ToDouble(dataService.GetWheelStatus());
                        break;
                    default:
                        returnValue = 0.0;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike the numeric overload this has no try, so exceptions from the data service reach
        /// the caller; unknown names return an empty string.
        /// </summary>
        public override void InvokeQueryAction(string actionName, out string returnValue)
        {
            returnValue = "";
            switch (actionName)
            {
                case "GetFirmwareVersion":
                    returnValue = dataService.GetFirmwareVersion();
                    break;
                case "GetHardwareVersion":
                    returnValue = dataService.GetHardwareVersion();
                    break;
            }
        }

        /// <summary>
        /// Exceptions are swallowed and unknown names ignored, so the caller gets no sign that a
        /// command failed.
        /// </summary>
        public override void InvokeNonQueryAction(string actionName, double paramValue)
        {
            try
            {
                switch (actionName)
                {
                    case "SetPowerIntensity":
                        // Power is passed as the raw double, without truncation.
                        dataService.SetPowerIntensity(paramValue);
                        break;
                    case "SetLampStatus":
                        // The double is cast to int first, which truncates toward zero (1.9
                        // becomes 1), then to the enum; a cast to an enum does not check that the
                        // value is defined.
                        dataService.SetLampStatus((Light)(int)paramValue);
                        break;
                    case "SetShutterStatus":
                        dataService.SetShutterStatus((Shutter)(int)paramValue);
                        break;
                    case "SetControlMode":
                        // Control mode takes the truncated int itself, with no enum.
                        dataService.SetControlMode((int)paramValue);
                        break;
                    case "SetSequenceStatus":
                        dataService.SetSequenceStatus((Seq)(int)paramValue);
                        break;
                    case "SetDarkMode":
                        dataService.SetDarkMode((DarkControl)(int)paramValue);
                        break;
                    case "SetErrorLEDStatus":
                        dataService.SetErrorLEDStatus((Led)(int)paramValue);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        public override void InvokeNonQueryAction(string actionName, string strParams)
        {

        }
    }
}
