namespace Thorlabs.Device.Plugin.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using CommonServiceLocator;
    using Prism.Events;
    using Prism.Mvvm;
    using Thorlabs.Device.Plugin.Common;
    using Thorlabs.Device.Plugin.Event;
    using Thorlabs.Device.Plugin.Localization;

    /// <summary>
    /// Software timed sequence of light and shutter steps.
    /// </summary>
    public class SLSSequence : BindableBase
    {
        #region private variable
        /// <summary>
        /// Event aggregator
        /// </summary>
        private static EventAggregator _eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();

        /// <summary>
        /// localization
        /// </summary>
        private static PluginLocalizationService _localizationService = PluginLocalizationService.GetInstance();

        /// <summary>
        /// the min duration
        /// </summary>
        public int NormalMinduration { get; set; } = 1;

        /// <summary>
        /// the abnormal min duration
        /// </summary>
        public int AbnormalMinduration { get; set; } = 5;
        #endregion

        /// <summary>
        /// reference to the data service
        /// </summary>
        private SLSDataService _dataService;

        /// <summary>
        /// max size of the sequence
        /// </summary>
        public const int MaxSize = 1024;

        /// <summary>
        /// The modelList
        /// </summary>
        private ObservableCollection<SeqItem> _items = new ObservableCollection<SeqItem>();

        /// <summary>
        /// Gets the sequence items
        /// </summary>
        public ObservableCollection<SeqItem> Items => _items;

        /// <summary>
        /// The selected item
        /// </summary>
        private SeqItem _selectedItem;

        /// <summary>
        /// sequence mode
        /// </summary>
        private ushort _seqMode;

        /// <summary>
        /// the cycle number
        /// </summary>
        private uint _cycleNumber;

        /// <summary>
        /// the running status 
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// the pause status
        /// </summary>
        private bool _isPause;

        /// <summary>
        /// the normal mode status
        /// </summary>
        private bool _isNormal;

        /// <summary>
        /// the count down cycle
        /// </summary>
        private uint _countDownCycle;

        /// <summary>
        /// this object is used to wait and pulse a thread.
        /// </summary>
        private object _lockObject = new object();

        /// <summary>
        /// this object is used to cancel a task.
        /// </summary>
        private CancellationTokenSource _tokenSource;

        /// <summary>
        /// this handle is using to pause a task.
        /// </summary>
        AutoResetEvent pauseEvent = new AutoResetEvent(false);
        #region public property

        /// <summary>
        /// Gets or sets the selected item
        /// </summary>
        public SeqItem SelectedItem
        {
            get { return _selectedItem; }
            set { this.SetProperty(ref _selectedItem, value, nameof(this.SelectedItem)); }
        }

        /// <summary>
        /// Gets or sets the sequence mode.
        /// </summary>
        public ushort SeqMode
        {
            get
            {
                return _seqMode;
            }
            set
            {
                // Dependent properties are raised even when the value is unchanged, so bindings
                // refresh on every assignment.
                if (_seqMode != value)
                {
                    SetProperty(ref _seqMode, value, nameof(SeqMode));
                }

                OnPropertyChanged(nameof(IsCycleMode));
                OnPropertyChanged(nameof(ShowNumUpDown));
            }
        }

        /// <summary>
        /// Gets a value indicating whether it is cycle mode.
        /// </summary>
        public bool IsCycleMode
        {
            get
            {
                return _seqMode == (ushort)Common.SeqMode.Cycle;
            }
        }

        /// <summary>
        /// Gets or sets the Cycle Number
        /// </summary>
        public uint CycleNumber
        {
            get
            {
                return _cycleNumber;
            }
            set
            {
                if (_cycleNumber != value)
                {
                    SetProperty(ref _cycleNumber, value, nameof(CycleNumber));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the sls is in running status. 
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                if (_isRunning != value)
                {
                    // Every button-enable and visibility property derived from IsRunning is raised
                    // here, because they have no setters of their own.
                    SetProperty(ref _isRunning, value, nameof(IsRunning));

                    OnPropertyChanged(nameof(ShowCount));

                    OnPropertyChanged(nameof(IsClearEnable));
                    OnPropertyChanged(nameof(IsLoadEnable));
                    OnPropertyChanged(nameof(IsAddEnable));
                    OnPropertyChanged(nameof(ShowNumUpDown));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the sls is in pause status.
        /// </summary>
        public bool IsPause
        {
            get
            {
                return _isPause;
            }
            set
            {
                SetProperty(ref _isPause, value, nameof(IsPause));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the sls is in normal mode status. 
        /// </summary>
        public bool IsNormal
        {
            get
            {
                return _isNormal;
            }
            set
            {
                SetProperty(ref _isNormal, value, nameof(IsNormal));
                OnPropertyChanged(nameof(IsLoadEnable));
            }
        }


        /// <summary>
        /// Gets a value indicating whether the load button is enable or disable.
        /// </summary>
        public bool IsLoadEnable
        {
            get
            {
                // Loading is allowed only when not running and when IsNormal is set.
                return !IsRunning && _isNormal;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the clear button is enable or disable.
        /// </summary>
        public bool IsClearEnable
        {
            get
            {
                return !IsRunning && (_items.Count > 0);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the add button is enable or disable.
        /// </summary>
        public bool IsAddEnable
        {
            get
            {
                return !IsRunning && (_items.Count < MaxSize);
            }
        }

        /// <summary>
        /// Gets or sets the countdown cycle.
        /// </summary>
        public uint CountDownCycle
        {
            get
            {
                return _countDownCycle;
            }

            set
            {
                SetProperty(ref _countDownCycle, value, nameof(this.CountDownCycle));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the countdown cycle textblock shows.
        /// </summary>
        public bool ShowCount
        {
            get
            {
                return IsCycleMode && IsRunning;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the cycle numbox shows.
        /// </summary>
        public bool ShowNumUpDown
        {
            get
            {
                // The cycle number box is hidden while a cycle run is counting down, when
                // ShowCount is true.
                return !ShowCount && IsCycleMode;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the sls in max sequence size mode.
        /// </summary>
        public bool IsNotMaxSteps
        {
            get
            {
                return Items.Count < SLSSequence.MaxSize;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the sls in min sequece size mode.
        /// </summary>
        public bool IsNotMinSteps
        {
            get
            {
                return Items.Count > 0;
            }
        }
        #endregion

        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="dataService">the data service</param>
        public SLSSequence(SLSDataService dataService)
        {
            _dataService = dataService;
            IsRunning = false;
        }

        /// <summary>
        /// Initialize the sequence panel
        /// </summary>
        public void Init()
        {
            // Fields are set directly here and change notifications are raised by hand, which
            // skips the setters' equality checks.
            _seqMode = (ushort)(Common.SeqMode.Single);
            _cycleNumber = 1;

            OnPropertyChanged(nameof(SeqMode));
            OnPropertyChanged(nameof(CycleNumber));
            OnPropertyChanged(nameof(IsCycleMode));

            this.Items.Clear();
        }

        /// <summary>
        /// Called by click the add button
        /// </summary>
        public void Add(bool light)
        {
            if (_items.Count >= MaxSize)
            {
                return; // should be disable
            }

            if (this.SelectedItem != null)
            {
                // Inserting after the selected item shifts every later item up by one, so their
                // Index values are rewritten before the insert. For example, with the selection at
                // position 2, the item at 3 becomes 4 and the new item takes 3.
                int index = this._items.IndexOf(this._selectedItem);
                for (int i = index + 1; i < _items.Count; ++i)
                {
                    _items[i].Index = (ushort)(i + 1);
                }
                SeqItem item = new SeqItem { Index = (ushort)(index + 1), Power = 50, Duration = 5 };
                item.ShutterItem = Shutter.Close;
                item.LightItem = light ? Light.On : Light.Off;
                _items.Insert(index + 1, item);
                this.SelectedItem = item;
            }
            else
            {
                // With no selection the new item is appended, and its Index equals the old Count,
                // keeping indices zero-based.
                ushort index = (ushort)_items.Count;
                SeqItem item = new SeqItem { Index = index, Power = 50, Duration = 5 };
                item.ShutterItem = Shutter.Close;
                item.LightItem = light ? Light.On : Light.Off;
                _items.Add(item);
                this.SelectedItem = item;
            }

            UpdateAddDeleteStatus();
            UpdateSequenceDurationScale();
        }

        /// <summary>
        /// Use by the LoadSequence.
        /// </summary>
        /// <param name="vol">The intentisty.</param>
        /// <param name="shutter">     shutter the status.</param>
        /// <param name="duration">    duration in millisecond.</param>
        public void Add(float vol, Shutter shutter, Light light, int duration)
        {
            if (_items.Count >= MaxSize)
            {
                return; // should be disable
            }

            // Items loaded this way are appended without touching the selection or button states.
            // UpdateLoadSequence sets the selection afterwards.
            ushort index = (ushort)_items.Count;
            SeqItem item = new SeqItem { Index = index, Power = vol, Duration = duration };
            item.LightItem = light;
            item.ShutterItem = shutter;
            _items.Add(item);
        }

        /// <summary>
        /// set the seletiem 
        /// </summary>
        public void UpdateLoadSequence()
        {
            SelectedItem = _items.LastOrDefault();
        }
        /// <summary>
        /// Removes the focused sequence items from the list
        /// </summary>
        public void Remove()
        {
            // If the list is empty, there is nothing to remove
            if (_items.Count == 0)
            {
                return;
            }

            // Remove any selection in the ListView
            SelectedItem = null;

            // Define a variable to track the selected item to be removed
            SeqItem toSelectAfterRemoval = null;

            if (_items.Any(i => i.IsFocused))
            {
                // Loop through all items
                foreach (var eachItem in _items.ToList())
                {
                    // Remove focused items
                    if (eachItem.IsFocused)
                    {
                        int removeIndex = _items.IndexOf(eachItem);

                        // Remove the current item
                        _items.Remove(eachItem);

                        // Set the item at the same index to be selected, or last
                        toSelectAfterRemoval = removeIndex < _items.Count ? _items[removeIndex] : _items.LastOrDefault();
                    }
                }

                // Update the index value of each item
                for (int index = 0; index < _items.Count; index++)
                {
                    // After removal, Index values are renumbered so they match positions again,
                    // starting at 0.
                    _items[index].Index = (ushort)index;
                }

                // If selected has been removed, replace it with anc item already in SeqItems
                if (SelectedItem == null && _items.Count > 0)
                {
                    SelectedItem = toSelectAfterRemoval;
                }
            }

            // Update enable/disable conditions for the UI buttons
            UpdateAddDeleteStatus();

            UpdateSequenceDurationScale();
        }

        /// <summary>
        /// Clean the sequence.
        /// </summary>
        public void Clean()
        {
            if (_items.Count > 0)
            {
                _items.Clear();
            }

            UpdateAddDeleteStatus();
        }

        /// <summary>
        /// The method used to demonsrate the sequence in a thread.
        /// </summary>
        /// <param name="_ct">The cancellationtoken object.</param>
        private void SequenceTask(CancellationToken _ct)
        {
            try
            {
                int cycleIndex = 0;
                this.CountDownCycle = this.CycleNumber;

                // The device's current intensity is read once here, so the first lamp-on step at
                // that same intensity sends nothing.
                double power = _dataService.GetPowerIntensity();

                while (cycleIndex < this.CycleNumber)
                {
                    if (_ct.IsCancellationRequested)
                    {
                        return;
                    }

                    if (this.SelectedItem != null)
                    {
                        this.SelectedItem.IsSelected = false;
                    }

                    foreach (SeqItem item in this.Items)
                    {
                        lock (_lockObject)
                        {
                            // Cancellation is checked again inside the lock, because Stop cancels
                            // the token while holding the same lock.
                            if (_ct.IsCancellationRequested)
                            {
                                return;
                            }

                            item.IsSelected = true;
                            this.SelectedItem = item;


                            if (item.LightItem == Light.On)
                            {
                                // The intensity is sent only for lamp-on steps and only when it
                                // differs from the last value sent or read, so repeated steps at
                                // the same power cause no device call.
                                if (item.Power != power)
                                {
                                    _dataService.SetPowerIntensity(item.Power);
                                    power = item.Power;
                                }
                            }

                            // Define the payload.
                            _eventAggregator.GetEvent<RunningSeqEvent>().Publish(new RunningSeqEventArgs(item.LightItem == Light.On, item.ShutterItem == Shutter.Open));

                            // this duration should never over biggest int, it will not happen for the user.
                            if (item.DurationMS < Int32.MaxValue)
                            {
                                // Waiting on the monitor rather than sleeping releases _lockObject
                                // for the step's duration, so Stop can take the lock, cancel and
                                // Pulse to end the wait early instead of letting the step run to
                                // its end.
                                Monitor.Wait(_lockObject, TimeSpan.FromMilliseconds(item.DurationMS));

                                // A pause is honoured only after the current step's wait has
                                // ended, so the step in progress keeps its full duration before
                                // the worker blocks on pauseEvent.
                                if (_isPause)
                                {
                                    pauseEvent.WaitOne();
                                }
                            }
                            else
                            {
                                // Monitor.Wait takes at most int.MaxValue milliseconds, so a
                                // longer step is waited in chunks of that size, with the remainder
                                // waited last. For example, int.MaxValue + 500 ms becomes one full
                                // chunk followed by a 500 ms wait.
                                double remainingDurationMS = item.DurationMS;

                                while (remainingDurationMS > int.MaxValue)
                                {
                                    if (_ct.IsCancellationRequested)
                                    {
                                        item.IsSelected = false;

                                        // This break leaves only the chunk loop, and the check
                                        // below then leaves the step loop.
                                        break;
                                    }

                                    Monitor.Wait(_lockObject, TimeSpan.FromMilliseconds(int.MaxValue));

                                    if (_isPause)
                                    {
                                        pauseEvent.WaitOne();
                                    }

                                    remainingDurationMS -= int.MaxValue;
                                }

                                if (_ct.IsCancellationRequested)
                                {
                                    item.IsSelected = false;

                                    break;
                                }

                                Monitor.Wait(_lockObject, TimeSpan.FromMilliseconds(remainingDurationMS));

                                if (_isPause)
                                {
                                    pauseEvent.WaitOne();
                                }
                            }

                            item.IsSelected = false;

                            // after sleep, then wake up.
                            Monitor.Pulse(_lockObject);
                        } 
                    } 

                    if (_ct.IsCancellationRequested)
                    {
                        break;
                    }

                    // check the sequence mode 
                    if (this.IsCycleMode == true)
                    {
                        // Only cycle mode advances the counter. In any other mode the loop repeats
                        // the whole list until the token is cancelled.
                        cycleIndex++;
                        this.CountDownCycle--;
                    }
                } 

                // out of the loop. set the running status as false.
                _dataService.SetSequenceStatus(Seq.stop);

                IsRunning = false;
                _eventAggregator.GetEvent<UpdateStatusEvent>().Publish(_localizationService.GetLocalizationString(PluginLocalizationKey.SequenceStopped));
            }
            catch (Exception ex)
            {
                // Any failure in the worker is rethrown as a plain Exception carrying only the
                // original message, so the original exception type and stack trace do not reach
                // the awaiting Start.
                throw new Exception("software sequence run failed : " + ex.Message);
            }
        }

        /// <summary>
        /// Start the demostration for the sequence.
        /// </summary>
        public async Task Start()
        {
            CancellationToken _ct;

            lock (_lockObject)
            {
                if (this.IsRunning == true || this.Items.Count == 0)
                {
                    return;
                }

                // DurationMS must be at least 1000 for every step, otherwise the run is refused
                // before any task is created.
                if (this.Items.Any(i => i.DurationMS < 1000))
                {
                    throw new Exception("Software Mode Run: the duration should be greater than 1s.");
                }

                this._tokenSource = new CancellationTokenSource();

                // The Pulse is made while the lock is held, so it wakes any thread already waiting
                // on _lockObject.
                Monitor.Pulse(_lockObject);
            }

            // Capture the current state of the cancellation token...
            _ct = _tokenSource.Token;

            Task t = new Task(() => this.SequenceTask(_ct));
            t.Start();
            IsRunning = true;
            await t;

            // When the task ends on its own, Stop tidies the selection and buttons. After a
            // cancel, Stop has already run.
            if(!_ct.IsCancellationRequested){
                this.Stop();
            }
            // The token source is disposed only after the task has finished, so the worker never
            // sees a disposed source.
            this._tokenSource.Dispose();
        }


        /// <summary>
        /// stop the sls
        /// </summary>
        public void Stop()
        {
            if (this.IsRunning == false)
            {
                return;
            }

            try
            {
                // Resuming first releases a worker blocked in pauseEvent.WaitOne, so that it can
                // observe the cancellation.
                this.Continue();
                lock (_lockObject)
                {
                    // Cancel and Pulse are issued under the lock so that the worker's Monitor.Wait
                    // returns at once and then sees the cancelled token.
                    this._tokenSource.Cancel();
                    IsRunning = false;
                    this.Reset();

                    Monitor.Pulse(_lockObject);
                }
            }
            catch
            {
                // operation has cancelled the object 
            }
        }


        /// <summary>
        /// sls pause the demostration.
        /// </summary>
        public void Pause()
        {
            if (this.IsRunning == false)
            {
                return;
            }

            try
            {
                // Reset comes first, so a signal left from an earlier Continue is cleared before
                // the worker can see IsPause and WaitOne; the WaitOne then blocks until Continue
                // calls Set.
                pauseEvent.Reset();
                IsPause = true;
            }
            catch 
            {
                // operation has cancelled the object 
            }
        }

        /// <summary>
        /// Continue to run the demostration. 
        /// </summary>
        public void Continue()
        {
            if (this.IsPause == false)
            {
                return;
            }

            this.IsPause = false;

            pauseEvent.Set();
        }

        /// <summary>
        /// Add sequence items to the SeqItems collection.
        /// </summary>
        /// <param name="list">Collection with sequence items to be added.</param>
        public void AddSequence(List<SeqItem> list)
        {
            // Replaces the whole list. The Index values and the selection are taken from the
            // supplied items as they are.
            Items.Clear();
            Items.AddRange(list);
        }

        /// <summary>
        /// Reset the sequence panel
        /// </summary>
        public void Reset()
        {

            if (this.SelectedItem != null)
            {
                this.SelectedItem.IsSelected = false;
            }

            UpdateAddDeleteStatus();
        }

        /// <summary>
        /// Updates the enable/disable conditions for the UI buttons
        /// </summary>
        public void UpdateAddDeleteStatus()
        {
            OnPropertyChanged(nameof(IsNotMaxSteps));
            OnPropertyChanged(nameof(IsNotMinSteps));
            OnPropertyChanged(nameof(IsClearEnable));
            OnPropertyChanged(nameof(IsAddEnable));
        }

        /// <summary>
        /// update the sequence time scale
        /// </summary>
        public void UpdateSequenceDurationScale()
        {
            if (Items.Count == 0)
            {
                return;
            }
            Light previousLight;

            // A lamp-off step that follows a lamp-on step, or that starts the list, gets the
            // larger minimum, and its Duration is raised to at least that value. Later consecutive
            // lamp-off steps keep the normal minimum. For example, On, Off, Off, On gives minimums
            // of 1, 5, 1 and 1 with the default values.
            if (Items[0].LightItem == Light.Off)
            {
                previousLight = Light.Off;
                Items[0].Minduration = AbnormalMinduration;
                if (Items[0].Duration < AbnormalMinduration)
                {
                    Items[0].Duration = AbnormalMinduration;
                }
            }
            else
            {
                previousLight = Light.On;
                Items[0].Minduration = NormalMinduration;
            }

            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].LightItem == Light.Off && previousLight == Light.On)
                {
                    Items[i].Minduration = AbnormalMinduration;
                    if (Items[i].Duration < AbnormalMinduration)
                    {
                        Items[i].Duration = AbnormalMinduration;
                    }

                    previousLight = Light.Off;
                }
                else
                {
                    if (Items[i].LightItem == Light.On)
                    {
                        previousLight = Light.On;
                    }

                    Items[i].Minduration = NormalMinduration;
                }
            }
        }
    }
}
