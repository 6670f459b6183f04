/*
 * Main device screen view model: it builds the device model and the sequence from the shared data
 * service, registers both in the Unity container, and exposes commands that edit, start, pause,
 * continue and stop the sequence. Device state arrives through UpdateStateEvent and is turned into
 * a localized message and the ShowNormal/ShowWarning/ShowError flags, and status text arrives
 * through UpdateStatusEvent. Connect opens the device, initializes the model and the sequence, and
 * starts a one-second polling loop that stops a running sequence when UpdateStatus reports 1 and
 * starts a reconnect when polling throws. Disconnect, a lost connection and a failed reconnect all
 * end in CloseDevice, which removes the handlers and closes the device.
 */
#region USING
using CommonServiceLocator;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Timers;
using Telerik.Windows.Controls;
using Thorlabs.Device.Plugin.Common;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Shared.Helper;
using Thorlabs.Device.Shared.PoolingService;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using Thorlabs.Device.Shared.Common;
using System.Windows.Automation.Peers;
using Thorlabs.Device.Shared.Service;
using DelegateCommand = Prism.Commands.DelegateCommand;

#endregion

namespace Thorlabs.Device.Plugin.ViewModel
{
    /// <summary>
    /// MainContentViewModel
    /// </summary>
    public class MainContentViewModel : BindableBase
    {
        #region Private field declaration
        private SLSDataService _dataService;
        private PollingService _pollingService;
        private static PluginLocalizationService _localizationService = PluginLocalizationService.GetInstance();
        /// <summary>
        /// Static initializers run once per type, so the service locator must already be configured
        /// before the first instance is created, and all instances share these two services.
        /// </summary>
        private static EventAggregator _eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();
        /// <summary>
        /// Controller instance of Device Plugin
        /// </summary>
        private SLSDevicePluginController _controller;
        /// <summary>
        /// Indicate whether to disconnect instrument
        /// </summary>
        private bool _isDisconnect = false;
        /// <summary>
        /// Unique serial number for each device.
        /// </summary>
        private string _serialNumber;
        private SLSModel _slsDevice;
        private SLSSequence _slsSequence;
        /// <summary>
        /// Limits the error alert to one per run of consecutive Error states; Normal and Warning
        /// set it back to 0.
        /// </summary>
        private int count;
        #endregion

        /// <summary>
        /// The same instance is registered in the Unity container by the constructor, so anything
        /// resolving SLSModel from it gets this object.
        /// </summary>
        public SLSModel SLSDevice
        {
            get
            {
                return _slsDevice;
            }
        }
        public SLSSequence SLSSequence
        {
            get
            {
                return _slsSequence;
            }
        }

        private DeviceState _errMode;
        /// <summary>
        /// Private, so the setter raises notifications only for the three derived Show* flags, and
        /// only when the state actually changes.
        /// </summary>
        private DeviceState ErrMode
        {
            get { return _errMode; }
            set { if (_errMode != value)
                {
                    _errMode = value;
                    OnPropertyChanged("ShowNormal");
                    OnPropertyChanged("ShowWarning");
                    OnPropertyChanged("ShowError");
                } }
        }
        public bool ShowNormal
        {
            get { return ErrMode == DeviceState.Normal; }
        }
        public bool ShowWarning
        {
            get { return ErrMode == DeviceState.Warning; }
        }
        public bool ShowError
        {
            get { return ErrMode == DeviceState.Error; }
        }
       
        public PluginLocalizationKey _errStr;
        public PluginLocalizationKey ErrStr
        {
            get { return _errStr; }
            set { if (_errStr != value)
                {
                   // SetProperty also compares before it raises the ErrStr change notification, so
                   // the outer check only skips that call.
                   SetProperty<PluginLocalizationKey>(ref _errStr, value);
                } }
        }


        /// <summary>
        /// Model and sequence must exist before the final UpdateErrStr call, which writes
        /// _slsSequence.IsNormal.
        /// </summary>
        public MainContentViewModel()
        {
            //Get Service
            _dataService = ServiceLocator.Current.GetInstance<SLSDataService>();
            _slsDevice = new SLSModel(_dataService);
            _slsSequence = new SLSSequence(_dataService);
          
            _eventAggregator.GetEvent<UpdateStatusEvent>().Subscribe(OnStatusChange);
            _eventAggregator.GetEvent<UpdateStateEvent>().Subscribe(UpdateErrStr);

            //commands
            this.AddItemCommand = new DelegateCommand(AddItemCommandExcute);
            this.RemoveItemCommand = new DelegateCommand(RemoveItemCommandExcute);
            this.ClearItemCommand = new DelegateCommand(ClearItemCommandExcute);
            this.StartSeqCommand = new DelegateCommand(StartSeqCommandExcute);
            this.PauseSeqCommand = new DelegateCommand(PauseSeqCommandExcute);
            this.ContinueSeqCommand = new DelegateCommand(ContinueSeqCommandExcute);
            this.StopSeqCommand = new DelegateCommand(StopSeqCommandExcute);
            IUnityContainer unityContainer = ServiceLocator.Current.GetInstance<IUnityContainer>();
            unityContainer.RegisterInstance(_slsDevice);
            unityContainer.RegisterInstance(_slsSequence);
            // Sets the starting message to NormalStr, marks the sequence as normal and resets
            // count.
            UpdateErrStr(DeviceState.Normal);
        }

        /// <summary>
        /// Maps a reported device state to the message, the Show* flags and the sequence's IsNormal
        /// flag. Only the first Error after a Normal or Warning shows an alert: for Error, Error,
        /// Warning, Error the alert appears on the first and the fourth report.
        /// </summary>
        private void UpdateErrStr(DeviceState obj)
        {
            ErrMode = obj;
            switch (obj)
            {
                case DeviceState.Normal:
                      ErrStr = PluginLocalizationKey.NormalStr;
                    _slsSequence.IsNormal = true;
                    count = 0;
                    break;
                case DeviceState.Warning:
                    UpdateWarning();
                    _slsSequence.IsNormal = true;
                    count = 0;
                    break;
                case DeviceState.Error:
                    UpdateError();
                    _slsSequence.IsNormal = false;
                    if (count == 0)
                    {
                        count = 1;
                    // The dialog is queued on the UI thread, and its text is built when the lambda
                    // runs, so it uses ErrStr as it is at that moment followed by the CheckDevice
                    // text.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            DialogParameters dialogParameters = new DialogParameters()
                            {
                                Content = new TextBlock { FontSize=14,Text = _localizationService.GetLocalizationString(ErrStr)+_localizationService.GetLocalizationString(PluginLocalizationKey.CheckDevice), TextWrapping = TextWrapping.Wrap, Width = 250, VerticalAlignment = VerticalAlignment.Center },
                                Owner = Application.Current.MainWindow as ContentControl,
                                Header = _localizationService.GetLocalizationString(PluginLocalizationKey.Alert),
                                OkButtonContent = _localizationService.GetLocalizationString(PluginLocalizationKey.OK),
                            };
                            RadWindow.Alert(dialogParameters);
                        });
                    }
                    break;
                default:
                    break;
            }
            
        }

        /// <summary>
        /// Tests ErrFlag from bit 0 upwards and the lowest set bit wins; shift binds tighter than
        /// &amp;, so each test is (err &gt;&gt; n) &amp; 1. For 0x06 (bits 1 and 2) the message is
        /// LsensorError. With none of the four bits set, ErrStr keeps its previous value.
        /// </summary>
        private void UpdateError()
        {
            var err = _slsDevice.ErrFlag;
            if((err & 0x01) == 0x01)
            {
                ErrStr = PluginLocalizationKey.LOverTemp;
                return;
            }
            if ((err >> 1 &0x01) == 0x01)
            {
                ErrStr = PluginLocalizationKey.LsensorError;
                return;
            }
            if ((err >> 2 & 0x01) == 0x01)
            {
                ErrStr = PluginLocalizationKey.LLGOverTemp;
                return;
            }
            if ((err >> 3 & 0x01) == 0x01)
            {
                ErrStr = PluginLocalizationKey.HomingFailure;
                return;
            }
        }
        /// <summary>
        /// Same scheme for WarningFlag: bit 0 takes priority over bit 1, so 0x03 gives
        /// LLGDisconnected. Other bits leave ErrStr unchanged.
        /// </summary>
        private void UpdateWarning()
        {
            var err = _slsDevice.WarningFlag;
            if ((err & 0x01) == 0x01)
            {
                ErrStr = PluginLocalizationKey.LLGDisconnected;
                return;
            }
            if ((err >> 1 & 0x01) == 0x01)
            {
                ErrStr = PluginLocalizationKey.PDLifetime;
                return;
            }
        }

        #region Stop Sequence Command
        /// <summary>
        /// IsSequenceSwitching is held true while the device is told to stop, the status text is
        /// changed and the sequence is stopped, and only then is SequenceRunning cleared.
        /// </summary>
        private void StopSeqCommandExcute()
        {
            _slsDevice.IsSequenceSwitching = true;
            _dataService.SetSequenceStatus(Seq.stop);
            StatusBar = _localizationService.GetLocalizationString(PluginLocalizationKey.SequenceStopped);
            _slsSequence.Stop();
            _slsDevice.SequenceRunning = false;
            _slsDevice.IsSequenceSwitching = false;
        }
        #endregion

        #region Start Sequence Command
        /// <summary>
        /// Being async void, its exceptions cannot reach the caller, so they are caught and logged
        /// here. The device is set to running and control mode 0 before the sequence starts, and
        /// IsSequenceSwitching is cleared before the await. SequenceRunning returns to false when
        /// the run completes, when AStartSeq refuses, or on an exception.
        /// </summary>
        private async void StartSeqCommandExcute()
        {
            try
            {
                _slsDevice.IsSequenceSwitching = true;
                _slsDevice.SequenceRunning = true;
                StatusBar = _localizationService.GetLocalizationString(PluginLocalizationKey.SequenceIsRunning);
                _dataService.SetSequenceStatus(Seq.running);
                _dataService.SetControlMode(0);
                _slsDevice.IsSequenceSwitching = false;
                // When AStartSeq refuses, StopSeqCommand has already run and cleared
                // SequenceRunning.
                await AStartSeq();
                _slsDevice.SequenceRunning = false;
            }
            catch (Exception ex)
            {
                _slsDevice.SequenceRunning = false;
                _slsDevice.IsSequenceSwitching = false;
                 LogHelper.Error(ex.Message);
            }
        }
        #endregion

        #region Pause Sequence Command
        /// <summary>
        /// Changes only the status text and the sequence; no sequence status is sent to the device
        /// here, unlike Start and Stop.
        /// </summary>
        private void PauseSeqCommandExcute()
        {
            StatusBar = _localizationService.GetLocalizationString(PluginLocalizationKey.SequencePaused);
            _slsSequence.Pause();
            
        }
        #endregion
        #region Continue Sequence Command
        private void ContinueSeqCommandExcute()
        {
            StatusBar = _localizationService.GetLocalizationString(PluginLocalizationKey.SequenceIsRunning);
            _slsSequence.Continue();         
        }
        #endregion

        

        /// <summary>
        /// Queues an information dialog with the LoopScaleErr text on the UI thread, used when a
        /// sequence item is below the minimum power.
        /// </summary>
        private void raiseAlert()
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                DialogParameters dialogParameters = new DialogParameters()
                {
                    Content = new TextBlock { FontSize = 14, Text = _localizationService.GetLocalizationString(PluginLocalizationKey.LoopScaleErr), TextWrapping = TextWrapping.Wrap, Width = 250, VerticalAlignment = VerticalAlignment.Center },
                    Owner = Application.Current.MainWindow as ContentControl,
                    Header = _localizationService.GetLocalizationString(PluginLocalizationKey.Info),
                    OkButtonContent = _localizationService.GetLocalizationString(PluginLocalizationKey.OK),
                    CancelButtonContent = _localizationService.GetLocalizationString(PluginLocalizationKey.Cancel),
                };
                RadWindow.Alert(dialogParameters);
            });
        }

        /// <summary>
        /// Refuses to start if any item's power is below the device minimum; the check covers all
        /// items before any of them runs, and a refusal stops the device's sequence and the status
        /// again. With no items, Start is called directly.
        /// </summary>
        private async Task AStartSeq() {
            // Example: with MinPower 10 and item powers 20 and 5, the second item triggers the
            // alert and the stop before anything has started.
            foreach (var item in _slsSequence.Items) {
                if (item.Power < _slsDevice.MinPower) {
                    raiseAlert();
                    StopSeqCommand.Execute();
                    return;
                }
            }
             await _slsSequence.Start();
        }

        #region Clear All Command

        private void ClearItemCommandExcute()
        {
            _slsSequence.Clean();
        }
        #endregion
        #region Remove Command

        private void RemoveItemCommandExcute()
        {
            _slsSequence.Remove();
        }
        #endregion

        #region Add Command

        public DelegateCommand AddItemCommand { get; private set; }
        private void AddItemCommandExcute()
        {
            // The new item is created from the device's current IsLightOn value.
            _slsSequence.Add(_slsDevice.IsLightOn);
        }

        public DelegateCommand RemoveItemCommand { get; private set; }

        public DelegateCommand ClearItemCommand { get; private set; }

        public DelegateCommand StartSeqCommand { get; private set; }

        public DelegateCommand PauseSeqCommand { get; private set; }

        public DelegateCommand ContinueSeqCommand { get; private set; }

        public DelegateCommand StopSeqCommand { get; private set; }
        #endregion

        #region StatusBar
        private string _statusBar;

        public string StatusBar
        {
            get { return _statusBar; }
            set
            {
                if (_statusBar != value)
                {
                    // SetProperty raises the StatusBar change notification that the view binds to.
                    SetProperty(ref _statusBar, value);
                }
            }
        }

        /// <summary>
        /// Update the statue bar
        /// </summary>
        /// <param name="status">new status</param>
        private void OnStatusChange(string status)
        {
            StatusBar = status;
        }
        #endregion
        /// <summary>
        /// Raised by the polling service once per second after Connect. UpdateStatus returning 1
        /// stops the sequence and queues an information dialog. Any exception is logged and the
        /// handler then blocks on the reconnect attempt until it finishes.
        /// </summary>
        private void PollingExecuteEvent(object sender, PollingExecuteEventArgs e)
        {
            if (_isDisconnect)
            {
                return;
            }
            try
            {
                // _isDisconnecting suppresses the stop and the dialog while Disconnect is tearing
                // the device down.
                if(_slsDevice.UpdateStatus()==1 && !_isDisconnecting)
                {
                    StopSeqCommand.Execute();                    
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        DialogParameters dialogParameters = new DialogParameters()
                        {
                            Content = new TextBlock { FontSize = 14, Text = _localizationService.GetLocalizationString(PluginLocalizationKey.SequenceStoppedByHardware), TextWrapping = TextWrapping.Wrap, Width = 250, VerticalAlignment = VerticalAlignment.Center },
                            Owner = Application.Current.MainWindow as ContentControl,
                            Header = _localizationService.GetLocalizationString(PluginLocalizationKey.Info),
                            OkButtonContent = _localizationService.GetLocalizationString(PluginLocalizationKey.OK),
                            CancelButtonContent = _localizationService.GetLocalizationString(PluginLocalizationKey.Cancel),
                        };
                        RadWindow.Alert(dialogParameters);
                    });
                }
            }
            catch (Exception ex)
            {
               LogHelper.Error(ex.Message);

                // The second argument is passed as null; success or failure is then reported
                // through the PreviewReconnect and Reconnected handlers attached in Connect.
                DeviceReconnectService.Reconnect(
                       () =>
                       {
                           // Reopens by serial number at 115200 baud; a handle of 0 or more counts
                           // as success and replaces the stored one.
                           var handle = SLSCommandProvider.Open(_dataService.SerialNO, 115200, 10);
                           if (handle >= 0)
                           {
                               _dataService.UpdateHandle(handle);
                               return true;
                           }
                           return false;
                       },
                       null
                       ).Wait();
            }
        }



        #region Define Method
        /// <summary>
        /// Opens the device with the given serial number and starts polling it.
        /// </summary>
        /// <param name="id"></param>
        public int Connect(string id)
        {
            // A negative handle is returned unchanged and nothing else is set up.
            var handle = _dataService.TryOpenDevice(id);
            if (handle >= 0)
            {
                try
                {
                    // These handlers are attached before Init, so a failure later on is still
                    // cleaned up by CloseDevice, which removes them.
                    DeviceReconnectService.PreviewReconnect += DeviceReconnectService_PreviewReconnection;
                    DeviceReconnectService.Reconnected += DeviceReconnectService_Reconnectioned;

                    _slsDevice.Init();
                    _slsSequence.Init();
                    // A TimeSpan of 0 h, 0 min, 1 s, so the device status is polled every second.
                    _pollingService = new PollingService(new TimeSpan(0, 0, 1));
                    _pollingService.PollingExecuteEvent += PollingExecuteEvent;
                    _pollingService.Start();
                    _serialNumber = id;
                    // Empties any items left from an earlier connection and resets the running
                    // flag.
                    ClearItemCommand.Execute();
                    _slsDevice.SequenceRunning = false;
                }
                catch(Exception ex)
                {
                     LogHelper.Error(ex.Message);
                    // A failure after a successful open reports -1 and closes the device without
                    // the disconnect broadcast.
                    handle = -1;
                    Disconnect(false);
                }
            }
            
            return handle;

        }


        /// <summary>
        /// Runs before a reconnect attempt: closes the old handle looked up by serial number and
        /// stops a running sequence.
        /// </summary>
        private void DeviceReconnectService_PreviewReconnection(PreviewReconnectionEventParam eventParam)
        {
            LogHelper.Error(_dataService.SerialNO + "  connect lost! Try to reconnect......");
            SLSCommandProvider.Close(SLSCommandProvider.GetHandle(_dataService.SerialNO));
             if(_slsDevice.SequenceRunning)
            {
                StopSeqCommand.Execute();
            }
        }

        /// <summary>
        /// Success is only logged. On failure a stand-alone plug-in publishes DisconnectDeviceEvent
        /// with the serial number, while a hosted one disconnects and tells the controller the
        /// device dropped.
        /// </summary>
        private void DeviceReconnectService_Reconnectioned(ReconnectionedEventParam eventParam)
        {
            if (eventParam.IsSuccessful)
            {
                LogHelper.Info(_dataService.SerialNO + "  reconnect successfully!");
            }
            else
            {
                if (SLSDevicePlugin.IsStandAlone)
                {
                    _eventAggregator.GetEvent<DisconnectDeviceEvent>().Publish(_dataService.SerialNO);
                }
                else
                {
                    Disconnect(false);
                    _controller?.DeviceDropped(_serialNumber);
                }
            }
        }

        /// <summary>
        /// _isDisconnecting blocks nested calls, for example through the stop command, and also
        /// hides the hardware-stop dialog in the polling handler. isDispose decides whether the
        /// disconnect is broadcast.
        /// </summary>
        public void Disconnect(bool isDispose)
        {
            if (_isDisconnecting)
                return;
            _isDisconnecting = true;
            // Checks the sequence's own IsRunning rather than the model's SequenceRunning flag.
            if (_slsSequence.IsRunning)
            {
                StopSeqCommand.Execute();
            }
            CloseDevice();
            if (isDispose)
            {
                BroadcastDeviceDisconnectedMessage();
            }
            _isDisconnecting = false;
        }
        private bool _isDisconnecting = false;

        /// <summary>
        /// Handlers are removed before the polling service is stopped and disposed; the reconnect
        /// handlers also when Connect failed before polling was created. Calling this twice only
        /// repeats the removal and TryCloseDevice, since the polling service is null by then.
        /// </summary>
        private void CloseDevice()
        {
            DeviceReconnectService.PreviewReconnect -= DeviceReconnectService_PreviewReconnection;
            DeviceReconnectService.Reconnected -= DeviceReconnectService_Reconnectioned;
            if (_pollingService != null)
            {
                _pollingService.PollingExecuteEvent -= PollingExecuteEvent;
                _pollingService.Stop();
                _pollingService.Dispose();
                _pollingService = null;
            }
            _dataService.TryCloseDevice();
            // The status text is replaced by a single space, not left empty.
            StatusBar = " ";
        }

        /// <summary>
        /// Only a hosted plug-in reacts: it shows a message box and then notifies the controller; a
        /// stand-alone plug-in does nothing here.
        /// </summary>
        private void BroadcastDeviceDisconnectedMessage()
        {
            if (!SLSDevicePlugin.IsStandAlone)
            {
                MessageBox.Show("Device Disconnected");
                _controller?.DeviceDropped(_serialNumber);
            }
        }

        /// <summary>
        /// Reports false when no data service was resolved, otherwise the service's own connection
        /// state.
        /// </summary>
        public bool IsConnected()
        {
            return (_dataService != null && _dataService.IsConnected);
        }

        /// <summary>
        /// The hosted plug-in's controller, told when the device drops.
        /// </summary>
        public void SetController(SLSDevicePluginController controller)
        {
            _controller = controller;
        }
        #endregion

    }
}
