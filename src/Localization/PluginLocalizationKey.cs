namespace Thorlabs.Device.Plugin.Localization
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so inserting one shifts every
    /// later value. The four profile result keys are used by RibbonContentEventHandler.
    /// </summary>
    public enum PluginLocalizationKey
    {
        Save,
        Load,
        SaveProfileSucceeded,
        SaveProfileFailed,
        LoadProfileSucceeded,
        LoadProfileFailed,
        AbnormalDisconnectStr,
        DeviceStatusStr,
        StatusText1,
        Confirm,
        Info,
        OK,
        Cancel,
        Step,
        C_Voltage,
        Duration,
        Start,
        Continue,
        Pause,
        Stop,
        Infinite,
        Cycles,
        Cycle,
        ExportSuccessful,
        ImportSuccessful,
        LoadSuccessful,
        SaveSuccessful,
        SequenceIsRunning,
        SequencePaused,
        SequenceStopped,
        SequenceStoppedByHardware,
        ApplyToAll,
        Import,
        Export,
        ExportFailed,
        ImportFailed,
        ControlMode,
        CountdownCycle,
        Internal,
        External,
        OperationMode,
        OpenLoop,
        ClosedLoop,
        Power,
        PowerAdjustingInfo,
        PowerControl,  //Power Control
        LightControl,   //Light Control
        LightOn,        //Light:On
        LightOff,       //Light:Off
        EngineTemp,     //Engine.Temp. 
        Sequence,       //Sequence
        Intensity,      //intensity
        AddStep,
        DeleteStep,
        ClearSteps,
        Changed,        //changed
        LightChangedOn,
        LightChangedOff,
        ShutterChangedOn,
        ShutterChangedOff,
        LoopScaleErr,
        LoadFailed,     //Load Failed : Invalid file
        Alert,          //Device Alert
        NormalStr,      //normal
        Stablizing,     //Light Intensity is Stablizing
        Warning,        //warning

        //####error############
        LOverTemp,              // 1.LLE Over Temp. 2.Please Power Down 3.Check Ambient Temp.
        /// <summary>
        /// Each error key's comment lists three lines: the fault, the action to take, and what to
        /// check.
        /// </summary>
        LsensorError,           //1.LLE Sensor error 2.Please Power Down 3.Try Again
        LLGOverTemp,            //1.LLG Over Temp. 2.Please Power Down 3.Chech Ambient Temp.
        HomingFailure,          //1.Homing Failure 2.Position Power Down 3.Check Mechanical System
        LLGDisconnected,        //1.LLG Disconnected 2.Please Power Down 3.Try Again
        PDOverTemp,             //1.PDE Over Temp. 2.Please Position 3.Chech Ambient Temp.
        PDsensorError,          //1.PSE Sensor Error 2.Please Position 3.Try Again
        PDLifetime,             //1.PDE Lifetime Exceeded 2.Please Position 3.Try Again
        LOverCurrent,           //1.LLE Over Current 2.Please Position 3.Try Again

        //#############waning#########
        DriverDisabled,

        //#############Setting##############
        ListLightControl,//Light control
        CheckDevice,
        Settings,
        Options,
        /// <summary>
        /// Options keys for the dark mode, external ports and active state follow.
        /// </summary>
        SettingString,//Time,displays a self-checking LED or LCD display for about five seconds to ensure proper function.
        DarkNormal,
        DarkOn,
        DarkOff,
        AnalogIn,//Analog port
        ShutterIn,//Shutter port
        Inactive,//inactive
        Active,//opened

        /// <summary>
        /// Keys for the temperature, shutter and lamp labels.
        /// </summary>
        LLGTemperature,
        BulbTemperature,
        ShutterControl,//Shutter control
        Shutter,
        Open,
        Close,
        ExtPort, //External port
        PowerAdjust,//Power adjust
        Lamp
    }
}
