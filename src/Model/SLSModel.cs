/*
 * Keeps a bindable copy of a light source's state in step with the device through a data service.
 * The setters for power, lamp, shutter and the two input modes send commands to the device instead
 * of storing the value. The stored fields and their notifications change later, when UpdateStatus
 * parses the device's status reply and hands each field to a private Update method. Status text
 * and state changes go out over a static Prism event aggregator, and Init must run before
 * running-sequence events reach the model. While a sequence runs, the lamp and shutter setters
 * store their own value and polling leaves those two fields alone.
 */
using CommonServiceLocator;
using Unity;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Thorlabs.Device.Plugin.Common;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.ViewModel;

namespace Thorlabs.Device.Plugin.Model
{
    public class SLSModel : BindableBase
    {
        private PluginLocalizationService _localizationService = PluginLocalizationService.GetInstance();

        private SLSDataService _dataService;

        private bool _isAnalogInActive;
        private bool _isShutterInActive;
        /// <summary>
        /// Power requests are clamped to MinPower..MaxPower, 0.1 to 100 unless these are changed.
        /// </summary>
        private double _minPower = 0.1;
        private double _maxPower = 100;
        private double _power;
        private double _llgTemperature;
        private double _bulbTemperature;
        private bool _isLightOn;
        private bool _isShutterOn;
        private int _errFlag;
        private int _warningFlag;
        private DeviceState _currentDeviceState;
        /// <summary>
        /// Backing field of SequenceRunning; it is public, and the power setter and the status
        /// handlers read it directly.
        /// </summary>
        public bool _sequenceRunning;

        /// <summary>
        /// Resolved once, when the type is first used, so the service locator must be configured
        /// before any SLSModel is touched.
        /// </summary>
        private static EventAggregator _eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();


        public SLSModel(SLSDataService dataService)
        {
            _dataService = dataService;
        }

        public bool IsAnalogInActive
        {
            get
            {
                return _isAnalogInActive;
            }
            // Only sends a control mode to the device, with 1 for analog input plus 2 for shutter
            // input; analog on with shutter input active sends 3. The field changes only when
            // UpdateControlMode reads the status reply, which uses different codes for the same
            // modes.
            set
            {
                if (_isAnalogInActive != value)
                {
                    int control = 0;
                    if (value)
                    {
                        control += 1;
                    }
                    if (IsShutterInActive)
                    {
                        control += 2;
                    }
                    _dataService.SetControlMode(control);
                }
            }
        }

        public bool IsShutterInActive
        {
            get
            {
                return _isShutterInActive;
            }
            // Same request as IsAnalogInActive, with the shutter bit taken from value and the
            // analog bit from the current state; nothing is stored until the next poll.
            set
            {
                if (_isShutterInActive != value)
                {
                    int control = 0;
                    if (IsAnalogInActive)
                    {
                        control += 1;
                    }
                    if (value)
                    {
                        control += 2;
                    }
                    _dataService.SetControlMode(control);
                }
            }
        }

        public double MinPower
        {
            get
            {
                return _minPower;
            }
            set
            {
                SetProperty(ref _minPower, value);
            }
        }

        public double MaxPower
        {
            get
            {
                return _maxPower;
            }
            set
            {
                SetProperty(ref _maxPower, value);
            }
        }

        public double Power
        {
            get
            {
                return _power;
            }
            // The request is not stored; _power follows from the next status poll. The change test
            // uses the raw request: 150 is sent as MaxPower 100, and 0.04 rounds to 0 and is
            // raised to MinPower 0.1.
            set
            {
                if (_power != value)
                {
                    IsBusyIndicatorVisible = true;
                    value = Math.Round(value, 1);  // round to 0.1
                    value = value > MaxPower ? MaxPower : value;
                    value = value < MinPower ? MinPower : value;
                    if (!_sequenceRunning)
                    {
                        _eventAggregator.GetEvent<UpdateStatusEvent>().Publish(_localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.PowerAdjustingInfo));
                    }
                    // SetPowerIntensity runs on a thread-pool task, so the setter returns at once
                    // and IsBusyIndicatorVisible is changed from that task's thread.
                    Task.Factory.StartNew(() =>
                    {
                        _dataService.SetPowerIntensity(value);
                        // Clears the busy flag and status text after the send completes; the
                        // adjusting message is published above, before the send starts.
                        IsBusyIndicatorVisible = false;
                        _eventAggregator.GetEvent<UpdateStatusEvent>().Publish(string.Empty);
                    });
                }
            }
        }

        public double LLGTemperature
        {
            get
            {
                return _llgTemperature;
            }
            set
            {
                SetProperty(ref _llgTemperature, value);
            }
        }

        public double BulbTemperature
        {
            get
            {
                return _bulbTemperature;
            }
            set
            {
                SetProperty(ref _bulbTemperature, value);
            }
        }

        public bool IsLightOn
        {
            get
            {
                return _isLightOn;
            }
            // A change always sends the lamp command, but the value is stored here only during a
            // sequence, because UpdateLightState ignores the device then; otherwise the next poll
            // stores it.
            set
            {
                if (_isLightOn != value)
                {
                    Light light = value ? Light.On : Light.Off;
                    _dataService.SetLampStatus(light);
                    if (SequenceRunning)
                    {
                        SetProperty(ref _isLightOn, value);
                    }
                }
            }
        }

        public bool IsShutterOn
        {
            get
            {
                return _isShutterOn;
            }
            // Same split as IsLightOn: the command is always sent, and the value is stored here
            // only during a sequence and otherwise by UpdateShutterState.
            set
            {
                if (_isShutterOn != value)
                {
                    Shutter shutter = value ? Shutter.Open : Shutter.Close;
                    _dataService.SetShutterStatus(shutter);
                    if (SequenceRunning)
                    {
                        SetProperty(ref _isShutterOn, value);
                    }
                }
            }
        }

        public int ErrFlag
        {
            get
            {
                return _errFlag;
            }
            set
            {
                if (_errFlag != value)
                {
                    SetProperty(ref _errFlag, value);
                }
            }
        }

        public int WarningFlag
        {
            get
            {
                return _warningFlag;
            }
            set
            {
                if (_warningFlag != value)
                {
                    SetProperty(ref _warningFlag, value);
                }
            }
        }

        public DeviceState CurrentDeviceState
        {
            get
            {
                return _currentDeviceState;
            }
            // Raises no notification; UpdateErr publishes an UpdateStateEvent instead.
            set
            {
                _currentDeviceState = value;
            }
        }

        public bool SequenceRunning
        {
            get
            {
                return _sequenceRunning;
            }

            set
            {
                if (_sequenceRunning != value)
                {
                    SetProperty(ref _sequenceRunning, value);
                }
            }
        }

        /// <summary>
        /// While true, UpdateSequenceStatus does not report a device-side sequence stop.
        /// </summary>
        public bool IsSequenceSwitching { get; set; }

        bool isBusyIndicatorVisible;
        public bool IsBusyIndicatorVisible
        {
            get { return isBusyIndicatorVisible; }
            set { SetProperty(ref isBusyIndicatorVisible, value); }
        }

        public void Init()
        {
            _eventAggregator.GetEvent<RunningSeqEvent>().Subscribe(OnRunningSeqEventExecute);
        }

        /// <summary>
        /// Goes through the public setters, so each differing value sends a command, shutter before
        /// lamp.
        /// </summary>
        private void OnRunningSeqEventExecute(RunningSeqEventArgs e)
        {
            IsShutterOn = e.IsShutterOn;
            IsLightOn = e.IsLightOn;
        }

        /// <summary>
        /// An error overrides a warning: warn 3 with err 0 gives Warning, warn 3 with err 1 gives
        /// Error, and both 0 give Normal. One UpdateStateEvent is published if either flag or the
        /// state changed, so a new warning code under an unchanged state still publishes.
        /// </summary>
        private void UpdateErr(int warnFlag, int errFlag)
        {
            DeviceState state = DeviceState.Normal;
            bool isUpdate = false;
            if (warnFlag > 0)
            {
                state = DeviceState.Warning;
            }
            if (warnFlag != WarningFlag)
            {
                WarningFlag = warnFlag;
                isUpdate = true;
            }
            if (errFlag > 0)
            {
                state = DeviceState.Error;
            }
            if (errFlag != ErrFlag)
            {
                ErrFlag = errFlag;
                isUpdate = true;
            }
            if (state != CurrentDeviceState)
            {
                CurrentDeviceState = state;
                isUpdate = true;
            }
            if (isUpdate)
            {
                _eventAggregator.GetEvent<UpdateStateEvent>().Publish(CurrentDeviceState);
            }
        }

        /// <summary>
        /// The status reply codes analog input as 2 and shutter input as 8, so 10 means both; any
        /// other value keeps both fields. Fields are written directly because the setters would
        /// send a command back, and each changed flag raises its notification and a localized
        /// changed message.
        /// </summary>
        private void UpdateControlMode(int control)
        {
            var analogIn = _isAnalogInActive;
            var shutterIn = _isShutterInActive;
            switch (control)
            {
                case 0:
                    _isAnalogInActive = false;
                    _isShutterInActive = false;
                    break;
                case 2:
                    _isAnalogInActive = true;
                    _isShutterInActive = false;
                    break;
                case 8:
                    _isAnalogInActive = false;
                    _isShutterInActive = true;
                    break;
                case 10:
                    _isAnalogInActive = true;
                    _isShutterInActive = true;
                    break;
                default:
                    break;
            }
            if (analogIn != _isAnalogInActive)
            {
                OnPropertyChanged("IsAnalogInActive");
                _eventAggregator.GetEvent<UpdateStatusEvent>().Publish(_localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.AnalogIn)
                    + _localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.Changed));
            }
            if (shutterIn != _isShutterInActive)
            {
                OnPropertyChanged("IsShutterInActive");
                _eventAggregator.GetEvent<UpdateStatusEvent>().Publish(_localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.ShutterIn)
                    + _localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.Changed));
            }
        }

        /// <summary>
        /// Skipped while a sequence runs, since seq is the caller's SequenceRunning. 0 means off
        /// and 1 on; other codes keep the state. A change updates the field, notifies and publishes
        /// an on or off status message.
        /// </summary>
        private void UpdateLightState(int light, bool seq)
        {
            if (seq)
            {
                return;
            }
            var lightOn = _isLightOn;
            switch (light)
            {
                case 0:
                    lightOn = false;
                    break;
                case 1:
                    lightOn = true;
                    break;
            }
            if (lightOn != _isLightOn)
            {
                _isLightOn = lightOn;
                OnPropertyChanged("IsLightOn");
                if (!_sequenceRunning && _isLightOn)
                {
                    _eventAggregator.GetEvent<UpdateStatusEvent>().Publish(_localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.LightChangedOn));
                }
                else if (!_sequenceRunning && !_isLightOn)
                {
                    _eventAggregator.GetEvent<UpdateStatusEvent>().Publish(_localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.LightChangedOff));
                }
            }
        }

        /// <summary>
        /// Mirrors UpdateLightState for the shutter: ignored during a sequence, 0 closed, 1 open,
        /// other codes keep the state.
        /// </summary>
        private void UpdateShutterState(int shutter, bool seq)
        {
            if (seq)
            {
                return;
            }
            var shutterOn = _isShutterOn;
            switch (shutter)
            {
                case 0:
                    shutterOn = false;
                    break;
                case 1:
                    shutterOn = true;
                    break;
            }
            if (shutterOn != _isShutterOn)
            {
                _isShutterOn = shutterOn;
                OnPropertyChanged("IsShutterOn");
                if (!_sequenceRunning && _isShutterOn)
                {
                    _eventAggregator.GetEvent<UpdateStatusEvent>().Publish(_localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.ShutterChangedOn));
                }
                else if (!_sequenceRunning && !_isShutterOn)
                {
                    _eventAggregator.GetEvent<UpdateStatusEvent>().Publish(_localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.ShutterChangedOff));
                }
            }
        }

        /// <summary>
        /// Differences of 0.01 or less are ignored, so 25.004 against a stored 25.0 raises nothing.
        /// </summary>
        private void UpdateTemperature(double bulbTemp, double llgTemp)
        {
            if (Math.Abs(_bulbTemperature - bulbTemp) > 0.01)
            {
                _bulbTemperature = bulbTemp;
                OnPropertyChanged("BulbTemperature");
            }
            if (Math.Abs(_llgTemperature - llgTemp) > 0.01)
            {
                _llgTemperature = llgTemp;
                OnPropertyChanged("LLGTemperature");
            }
        }

        /// <summary>
        /// Written directly because the Power setter would send the value back to the device;
        /// changes of 0.0001 or less are ignored.
        /// </summary>
        private void UpdatePowerIntensity(double p)
        {
            if (Math.Abs(_power - p) > 0.0001)
            {
                _power = p;
                OnPropertyChanged("Power");
            }
        }

        /// <summary>
        /// Returns 1 only when the device reports no sequence (0) while the model believes one runs
        /// and no switch is under way. A running sequence (1) the model doesn't know of gets a stop
        /// sent. All else returns 0.
        /// </summary>
        private int UpdateSequenceStatus(int s)
        {
            int rs = 0;
            if (!IsSequenceSwitching && s == 0 && SequenceRunning)
            {
                rs = 1;
            }
            else if (s == 1 && !SequenceRunning)
            {
                _dataService.SetSequenceStatus(Seq.stop);
            }
            return rs;
        }

        /// <summary>
        /// Reads space-separated fields by position: 0 lamp, 1 control mode, 3 shutter, 4 sequence,
        /// 5 warning, 6 error, 7 power, 8 bulb and 9 LLG temperature. Fewer than ten fields or a
        /// non-numeric field throws out of this method, and the steps after the failing parse don't
        /// run.
        /// </summary>
        public int UpdateStatus()
        {
            string statusMessage = _dataService.GetStatus();
            var statusArray = statusMessage.Split(' ');
            UpdateErr(int.Parse(statusArray[5]), int.Parse(statusArray[6]));
            UpdateControlMode(int.Parse(statusArray[1]));
            UpdateLightState(int.Parse(statusArray[0]), SequenceRunning);
            UpdateShutterState(int.Parse(statusArray[3]), SequenceRunning);
            UpdateTemperature(double.Parse(statusArray[8], CultureInfo.InvariantCulture), double.Parse(statusArray[9], CultureInfo.InvariantCulture));
            // Field 7 is in tenths, so 553 becomes 55.3.
            UpdatePowerIntensity(double.Parse(statusArray[7]) / 10);
            return UpdateSequenceStatus(int.Parse(statusArray[4]));
        }
    }
}
