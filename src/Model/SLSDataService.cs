/*
 * Drives an SLS device through the native SLSCommandProvider, on top of the DataService base class
 * that holds the handle, the serial number and the queue thread. Opening closes any previous
 * device, opens a new handle and starts the queue thread; TryOpenDevice also reads the ID reply to
 * get the hardware and firmware version strings. Closing stops the thread, releases the handle and
 * clears those values. Every device call is passed to the base Invoke as a lambda over the current
 * handle: getters throw when the result is nonzero, while setters ignore it. GetActions lists the
 * methods marked ExportActionAttribute as JSON, including their parameter ranges and enum values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Thorlabs.Device.Shared.DeviceDataService;
using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Plugin.Common;
using Thorlabs.Device.Plugin;
using Newtonsoft.Json;
using System.Reflection;

namespace Thorlabs.Device.Plugin.Model
{
    public class SLSDataService : DataService
    {
        /// <summary>
        /// These are the result codes of this class only. Provider calls are treated as succeeding
        /// when they return 0, which differs from SUCCESS.
        /// </summary>
        public const int ERROR = -1;

        public const int SUCCESS = 1;

        /// <summary>
        /// Filled from the ID reply in TryOpenDevice and cleared by a close that does not throw;
        /// OpenDevice does not set them.
        /// </summary>
        private string _hardwareVersion;

        private string _firmwareVersion;

        /// <summary>
        /// Size of the ID and status reply buffers; only the first 255 bytes are decoded.
        /// </summary>
        private const int MAX_BUFFER = 256;

        /// <summary>
        /// Get Device FirmwareVersion.
        /// </summary>
        /// <returns>string.</returns>
        public string GetFirmwareVersion()
        {
            return _firmwareVersion;
        }


        /// <summary>
        /// Get Device HardwareVersion.
        /// </summary>
        /// <returns>string.</returns>
        public string GetHardwareVersion()
        {
            return _hardwareVersion;
        }

        public SLSDataService() : base()
        {
        }

        /// <summary>
        /// Any open device is closed first so its handle is not overwritten. Opens at 115200 baud
        /// with timeout 10. Any exception, including a malformed ID reply, gives ERROR with the
        /// device closed again and SerialNO cleared.
        /// </summary>
        public override int TryOpenDevice(string serialNo)
        {
            try
            {
                TryCloseDevice();
                this.deviceHandle = SLSCommandProvider.Open(serialNo, 115200, 10);
                if (deviceHandle >= 0)
                {
                    //Start Thread
                    base.StartQueueThread();
                    // The serial is set and the queue thread is already started before GetId sends
                    // its request through Invoke.
                    this.SerialNO = serialNo;
                    string[] ids = GetId().Split(new char[] { '\r' });
                    // The versions are the tokens at index 3 and 5 of the first CR-separated line,
                    // split on single spaces, so repeated spaces shift these positions.
                    _hardwareVersion = ids[0].Split(new char[] { ' ' })[3];
                    _firmwareVersion = ids[0].Split(new char[] { ' ' })[5];
                    return SUCCESS;
                }
                else
                {
                    this.SerialNO = "";
                    return ERROR;
                }
            }
            catch (Exception ex)
            {
                Shared.Helper.LogHelper.Error(ex.Message);
                TryCloseDevice();
                this.SerialNO = "";
                return ERROR;
            }
        }

        /// <summary>
        /// Replaces the handle only; the queue thread, SerialNO and any previously open handle are
        /// left as they are.
        /// </summary>
        public void UpdateHandle(int hdl)
        {
            this.deviceHandle = hdl;
        }

        private string GetId()
        {
            // The provider fills this fixed buffer. Decoding stops one byte short of its end and
            // trims NUL and CR from both ends, so the bytes "AB\r" followed by zeros give "AB".
            byte[] id = new byte[MAX_BUFFER];
            if (0 != this.Invoke(() => SLSCommandProvider.GetId(deviceHandle, id)))
            {
                throw new Exception("Get Id Failed");
            }
            return Encoding.UTF8.GetString(id, 0, MAX_BUFFER - 1).Trim('\0', '\r');
        }

        /// <summary>
        /// When not connected this does nothing and returns SUCCESS. The versions and serial are
        /// cleared only after a close that does not throw; a close that throws gives ERROR.
        /// </summary>
        public override int TryCloseDevice()
        {
            if (this.IsConnected)
            {
                try
                {
                    this.StopQueueThread();

                    int ret = SLSCommandProvider.Close(this.deviceHandle);
                    this.deviceHandle = -1;
                    this.SerialNO = string.Empty;
                    _firmwareVersion = string.Empty;
                    _hardwareVersion = string.Empty;
                    // Returns the provider's own Close code, which is not mapped to SUCCESS or
                    // ERROR.
                    return ret;
                }
                catch (Exception ex)
                {
                    Shared.Helper.LogHelper.Error(ex.Message);
                    return ERROR;
                }
            }
            return SUCCESS;
        }


        /// <summary>
        /// Search all online devices.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public override int TryListDevice(ref string result)
        {
            // Allows up to 10240 bytes of listing text. The result is assigned only when the count
            // is positive, taken from the whole buffer, and the count is returned unchanged.
            int maxRet = 1024 * 10;
            byte[] buffer = new byte[maxRet];
            int count = SLSCommandProvider.List(buffer, maxRet);
            if (count > 0)
            {
                result = Encoding.GetEncoding("UTF-8").GetString(buffer, 0, maxRet);
            }
            return count;
        }

        /// <summary>
        /// Like TryOpenDevice, but with a caller-chosen baud rate and timeout (default 3) and no ID
        /// read. Exceptions here are neither logged nor followed by a close.
        /// </summary>
        public int OpenDevice(string serialNo, int baudRate = 115200, int timeout = 3)
        {
            try
            {
                TryCloseDevice();
                this.deviceHandle = SLSCommandProvider.Open(serialNo, baudRate, timeout);
                if (deviceHandle >= 0)
                {
                    this.SerialNO = serialNo;
                    //Start Thread
                    base.StartQueueThread();
                    return SUCCESS;
                }
                else
                {
                    this.SerialNO = "";
                    return ERROR;
                }
            }
            catch (Exception)
            {
                this.SerialNO = "";
                return ERROR;
            }
        }

        /// <summary>
        /// The Parameter Name, Min and Max here are only metadata read by GetActions. The setter
        /// sends the value without checking it or the provider's result.
        /// </summary>
        [ExportActionAttribute]
        public void SetPowerIntensity([Parameter(Name = "PowerIntensity", Min = 0.1, Max = 100, Unit = "")] double intensity)
        {
            this.Invoke(() => SLSCommandProvider.SetPowerIntensity(deviceHandle, intensity));
        }

        [ExportActionAttribute]
        public void SetLampStatus([Parameter(Name = "Status", Min = 0, Max = 1, Unit = "")] Light status)
        {
            // Enum members are sent as their numbers, so Light.On goes out as 1, and likewise
            // Shutter.Open and the other enum setters.
            this.Invoke(() => SLSCommandProvider.SetLampStatus(deviceHandle, (int)status));
        }

        [ExportActionAttribute]
        public void SetShutterStatus([Parameter(Name = "Status", Min = 0, Max = 1, Unit = "")] Shutter status)
        {
            this.Invoke(() => SLSCommandProvider.SetShutterStatus(deviceHandle, (int)status));
        }

        [ExportActionAttribute]
        public void SetControlMode([Parameter(Name = "Mode", Min = 0, Max = 3, Unit = "")] int mode)
        {
            this.Invoke(() => SLSCommandProvider.SetControlMode(deviceHandle, mode));
        }

        [ExportActionAttribute]
        public void SetDarkMode([Parameter(Name = "Mode", Min = 0, Max = 1, Unit = "")] DarkControl mode)
        {
            this.Invoke(() => SLSCommandProvider.SetDarkMode(deviceHandle, (int)mode));
        }

        [ExportActionAttribute]
        public void SetErrorLEDStatus([Parameter(Name = "Status", Min = 0, Max = 1, Unit = "")] Led status)
        {
            this.Invoke(() => SLSCommandProvider.SetErrorLEDStatus(deviceHandle, (int)status));
        }

        [ExportActionAttribute]
        public void SetSequenceStatus([Parameter(Name = "Status", Min = 0, Max = 1, Unit = "")] Seq status)
        {
            this.Invoke(() => SLSCommandProvider.SetSequenceStatus(deviceHandle, (int)status));
        }

        public byte[] GetSerialNumber()
        {
            // Returns the 4 provider bytes raw, without decoding them.
            byte[] sn = new byte[4];
            if (0 != this.Invoke(() => SLSCommandProvider.GetSerialNumber(deviceHandle, sn)))
            {
                throw new Exception("Get SerialNumber Failed");
            }
            return sn;
        }

        public string GetStatus()
        {
            byte[] sb = new byte[MAX_BUFFER];
            // Decoded the same way as the ID reply in GetId.
            if (0 != this.Invoke(() => SLSCommandProvider.GetStatus(deviceHandle, sb)))
            {
                throw new Exception("Get Status Failed");
            }
            return Encoding.UTF8.GetString(sb, 0, MAX_BUFFER - 1).Trim('\0', '\r');
        }

        [ExportActionAttribute]
        public int GetDeviceState()
        {
            // Each getter starts from a default, lets the provider write the value by ref, and
            // throws when Invoke returns nonzero, so a failed call never hands the default back.
            int stu = 0;
            if (0 != this.Invoke(() => SLSCommandProvider.GetDeviceState(deviceHandle, ref stu)))
            {
                throw new Exception("Get DeviceState Failed");
            }
            return stu;
        }

        [ExportActionAttribute]
        public double GetPowerIntensity()
        {
            double intensity = 0;
            if (0 != this.Invoke(() => SLSCommandProvider.GetPowerIntensity(deviceHandle, ref intensity)))
            {
                throw new Exception("Get PowerIntensity Failed");
            }
            return intensity;
        }

        [ExportActionAttribute]
        public int GetOperationMode()
        {
            int mode = 0;
            if (0 != this.Invoke(() => SLSCommandProvider.GetOperationMode(deviceHandle, ref mode)))
            {
                throw new Exception("Get OperationMode Failed");
            }
            return mode;
        }

        [ExportActionAttribute(Unit = "℃")]
        public double GetLampTemperature()
        {
            double tempetature = 0;
            if (0 != this.Invoke(() => SLSCommandProvider.GetLampTemperature(deviceHandle, ref tempetature)))
            {
                throw new Exception("Get LampTemperature Failed");
            }
            return tempetature;
        }

        [ExportActionAttribute(Unit = "℃")]
        public double GetLLGTemperature()
        {
            double tempetature = 0;
            if (0 != this.Invoke(() => SLSCommandProvider.GetLLGTemperature(deviceHandle, ref tempetature)))
            {
                throw new Exception("Get LLGTemperature Failed");
            }
            return tempetature;
        }

        [ExportActionAttribute]
        public int GetLampStatus()
        {
            int lampStatus = 0;
            if (0 != this.Invoke(() => SLSCommandProvider.GetLampStatus(deviceHandle, ref lampStatus)))
            {
                throw new Exception("Get LampStatus Failed");
            }
            return lampStatus;
        }

        [ExportActionAttribute]
        public int GetShutterStatus()
        {
            int shutterStatus = 0;
            if (0 != this.Invoke(() => SLSCommandProvider.GetShutterStatus(deviceHandle, ref shutterStatus)))
            {
                throw new Exception("Get ShutterStatus Failed");
            }
            return shutterStatus;
        }

        [ExportActionAttribute]
        public int GetControlMode()
        {
            int mode = 0;
            if (0 != this.Invoke(() => SLSCommandProvider.GetControlMode(deviceHandle, ref mode)))
            {
                throw new Exception("Get ControlMode Failed");
            }
            return mode;
        }

        [ExportActionAttribute]
        public int GetDarkMode()
        {
            int mode = 0;
            if (0 != this.Invoke(() => SLSCommandProvider.GetDarkMode(deviceHandle, ref mode)))
            {
                throw new Exception("Get DarkMode Failed");
            }
            return mode;
        }

        [ExportActionAttribute]
        public int GetErrorLEDStatus()
        {
            int status = 0;
            if (0 != this.Invoke(() => SLSCommandProvider.GetErrorLEDStatus(deviceHandle, ref status)))
            {
                throw new Exception("Get ErrorLEDStatus Failed");
            }
            return status;
        }

        [ExportActionAttribute]
        public int GetSequenceStatus()
        {
            int status = 0;
            if (0 != this.Invoke(() => SLSCommandProvider.GetSequenceStatus(deviceHandle, ref status)))
            {
                throw new Exception("Get SequenceStatus Failed");
            }
            return status;
        }

        [ExportActionAttribute]
        public int GetWheelStatus()
        {
            // Starts at 1 rather than at 0 as the other getters do.
            int status = 1;
            if (0 != this.Invoke(() => SLSCommandProvider.GetWheelStatus(deviceHandle, ref status)))
            {
                throw new Exception("Get WheelStatus Failed");
            }
            return status;
        }

        [ExportActionAttribute]
        public int GetErrorMessage()
        {
            int state = 0;
            if (0 != this.Invoke(() => SLSCommandProvider.GetErrorMessage(deviceHandle, ref state)))
            {
                throw new Exception("Get ErrorMessage Failed");
            }
            return state;
        }

        [ExportActionAttribute]
        public int GetWarningMessage()
        {
            int state = 0;
            if (0 != this.Invoke(() => SLSCommandProvider.GetWarningMessage(deviceHandle, ref state)))
            {
                throw new Exception("Get WarningMessage Failed");
            }
            return state;
        }

        /// <summary>
        /// Builds one DeviceAction for every public method of t that carries ExportActionAttribute,
        /// with its name, return type, unit and parameters, and returns the list as indented JSON.
        /// </summary>
        public static string GetActions(Type t)
        {
            var actions = new List<DeviceAction>();
            // GetMethods includes inherited public methods, so exported methods of a base type are
            // listed too.
            foreach (var m in t.GetMethods())
            {
                var att = Attribute.GetCustomAttribute(m, typeof(ExportActionAttribute)) as ExportActionAttribute;
                if (att != null)
                {
                    var action = new DeviceAction { Name = m.Name };
                    action.ReturnType = ConvertToBaseType(m.ReturnType);
                    action.Unit = att.Unit;
                    action.Parameters = new List<ActionParameter>();
                    foreach (var p in m.GetParameters())
                    {
                        var att2 = Attribute.GetCustomAttribute(p, typeof(ParameterAttribute)) as ParameterAttribute;
                        var cp = new ActionParameter();
                        // An empty attribute name falls back to the C# parameter name.
                        if (string.IsNullOrEmpty(att2.Name)) { cp.Name = p.Name; }
                        else { cp.Name = att2.Name; }
                        cp.Max = att2.Max;
                        cp.Min = att2.Min;
                        cp.Unit = att2.Unit;
                        cp.ParamType = ConvertToBaseType(p.ParameterType);
                        if (cp.ParamType == BaseType.Enum)
                        {
                            var valueKind = Enum.GetNames(p.ParameterType);
                            for (int i = 0; i < valueKind.Length; i++)
                            {
                                // Adds name and number pairs joined by commas, so Light gives
                                // "Off,0,On,1".
                                cp.EnumDefinition += string.Format("{0},{1}", valueKind[i], Convert.ToInt32(Enum.Parse(p.ParameterType, valueKind[i])));
                                if (i != valueKind.Length - 1) cp.EnumDefinition += ",";
                            }
                        }
                        action.Parameters.Add(cp);
                    }
                    actions.Add(action);
                }
            }
            return JsonConvert.SerializeObject(actions, Formatting.Indented);
        }

        /// <summary>
        /// Maps return and parameter types to BaseType. Any type other than void, int, double,
        /// string or an enum, such as byte[] or bool, also becomes Void.
        /// </summary>
        private static BaseType ConvertToBaseType(Type t)
        {
            if (t == typeof(void)) return BaseType.Void;
            else if (t == typeof(int)) return BaseType.Int;
            else if (t == typeof(double)) return BaseType.Double;
            else if (t == typeof(string)) return BaseType.String;
            else if (t.IsEnum) return BaseType.Enum;
            return BaseType.Void;
        }
    }
}
