namespace Thorlabs.Device.Plugin.Model
{
    using System.Runtime.InteropServices;


    /// <summary>
    /// This class wrap the DLL function to give the C# interface
    /// </summary>
    public class SLSCommandProvider
    {
        /// <summary>
        /// Interaction Dll name
        /// </summary>
        private const string LibraryPath = "SLS60xCommandLib_win32.dll";



        /// <summary>
        /// List.
        /// </summary>
        /// <param name="b">the output data.</param>
        /// <param name="bufferSize">the data limited.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "List", CallingConvention = CallingConvention.Cdecl)]
        public static extern int List(byte[] b, int bufferSize);

        /// <summary>
        /// Open the sls interface.
        /// </summary>
        /// <param name="serialNo">The serial number: ie: "91999999".</param>
        /// <param name="nBaud">the baud collection.</param>
        /// <param name="timeout">timeout of the interface.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "Open", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Open(string serialNo, int nBaud, int timeout);

        /// <summary>
        /// Close the sls interface.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "Close", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Close(int hdl);
        /// <summary>
        /// Get the port handle. 
        /// </summary>
        /// <param name="serialNo">The serial number: ie: "91999999".</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetHandle", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetHandle(string serialNo);

        /// <summary>
        /// Set light power intensity of sls.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="intensity">Specifies the power intensity[%].</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "SetPowerIntensity", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetPowerIntensity(int hdl, double intensity);
       

        /// <summary>
        /// Change operation mode.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="mode">operation mode.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "SetOperationMode", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetOperationMode(int hdl, int mode);

        /// <summary>
        /// Shutoff lamp.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="status">Specifies "On" or "Off" [ON=1,OFF=0].</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "SetLampStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetLampStatus(int hdl, int status);

        /// <summary>
        /// Shutoff shutter.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="status">Specifies "Open" or "Close" [Open=1,Close=0].</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "SetShutterStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetShutterStatus(int hdl, int status);

        /// <summary>
        /// Set Control mode of sls.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="mode">Specifies "Remote" or "Local" control mode [Local=1,Remote=0].</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "SetControlMode", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetControlMode(int hdl, int mode);

        /// <summary>
        /// Set light filtering of sls.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="mode">Specifies "Darkmode is on" or "Darkmode is off"[On=1,Off=0].</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "SetDarkMode", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetDarkMode(int hdl, int mode);

        /// <summary>
        /// Set error LED.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="status">Specifies "LED On" or "LED Off" status[On=1,Off=0].</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "SetErrorLEDStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetErrorLEDStatus(int hdl, int status);

        /// <summary>
        /// Start sequence running.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="status">Specifies the sls "Start" or "Stop" to run [Start=1,Stop=0].</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "SetSequenceStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetSequenceStatus(int hdl, int status);

        /// <summary>
        /// Get the device id.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="id">the device id.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetId", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetId(int hdl, byte[] id);

        /// <summary>
        /// Get serial number.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="sn">serial number.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetSerialNumber", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetSerialNumber(int hdl, byte[] sn);

        /// <summary>
        /// Get Status.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="status">The sls status.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetStatus(int hdl, byte[] status);

        /// <summary>
        /// Get device state.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="status">the sls state.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetDeviceState", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDeviceState(int hdl, ref int status);

        /// <summary>
        /// Get the powerintensity.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="intensity">Specifies the power intensity [%].</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetPowerIntensity", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetPowerIntensity(int hdl, ref double intensity);

        /// <summary>
        /// Gets the operation mode.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="mode">operation mode.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetOperationMode", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetOperationMode(int hdl, ref int mode);
        /// <summary>
        /// Gets the lamp temperature.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="temp">the lamp temperature.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetLampTemperature", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLampTemperature(int hdl, ref double temp);

        /// <summary>
        /// Get the LLG temperature.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="temp">the LLG temperature.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetLLGTemperature", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLLGTemperature(int hdl, ref double temp);

        /// <summary>
        /// Get lamp status.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="status">lamp status.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetLampStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLampStatus(int hdl, ref int status);

        /// <summary>
        /// Get the shutter status.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="status">the shutter status.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetShutterStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetShutterStatus(int hdl, ref int status);

        /// <summary>
        /// Gets the control mode.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="mode">control mode.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetControlMode", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetControlMode(int hdl, ref int mode);

        /// <summary>
        /// Gets the dark mode.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="mode">specifies darkmode [On=1,Off=0].</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetDarkMode", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDarkMode(int hdl, ref int mode);

        /// <summary>
        /// Gets the error LED status.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="status">Specifies LED [On=1,Off=0].</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetErrorLEDStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetErrorLEDStatus(int hdl, ref int status);

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="state">Specifies error number.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetErrorMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetErrorMessage(int hdl, ref int state);

        /// <summary>
        /// Gets the waring message.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="state">Specifies warning number.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetWarningMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetWarningMessage(int hdl, ref int state);

        /// <summary>
        /// Gets the sequence status.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="status">Specifies the sequence status [Start=1,Stop=0].</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetSequenceStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetSequenceStatus(int hdl, ref int status);

        /// <summary>
        /// Gets the wheel status.
        /// </summary>
        /// <param name="hdl">handle of the sls.</param>
        /// <param name="status">wheel status.</param>
        /// <returns>-1: error, 0: success.</returns>
        [DllImport(LibraryPath, EntryPoint = "GetWheelStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetWheelStatus(int hdl, ref int status);
    }
}
