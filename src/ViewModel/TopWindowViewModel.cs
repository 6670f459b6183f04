/*
 * Backs the ribbon: it exposes appearance settings read from AppearanceConfiguration and two
 * commands that save and load the device's normal settings and its sequence as XML. Save reads
 * SLSModel and SLSSequence into an sls root with a Normal element and a Sequence element holding
 * one Step per item, writes the file and publishes a status message. Load stops a running
 * sequence, then on a worker task parses the file, sends the normal settings to SLSDataService,
 * rebuilds the sequence and publishes status, showing an alert on the UI thread if anything fails.
 * The attribute names and text formats on both sides must match.
 */
using Microsoft.Win32;
using CommonServiceLocator;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using Thorlabs.Device.Plugin.Common;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.Model;
using Telerik.Windows.Controls;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Shared.Helper;

using System.Windows.Controls;
using Telerik.Windows.Controls.RibbonView;
using Thorlabs.Device.Plugin.Event;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public class TopWindowViewModel : BindableBase
    {
        /// <summary>
        /// Static, so all instances share one localization service for status and alert texts.
        /// </summary>
        private static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();

        private SLSSequence _slsSequence;
        private SLSModel _slsDevice;

        public SLSModel SLSDevice { get { return _slsDevice; } }

        public SLSSequence SLSSequence { get { return _slsSequence; } }

        /// <summary>
        /// Field initializers run before the constructor body, so the event aggregator and
        /// SLSDataService must be registered in the container before this view model is created.
        /// </summary>
        IEventAggregator _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
        SLSDataService _dataService = ServiceLocator.Current.GetInstance<SLSDataService>();

        public TopWindowViewModel()
        {
            // Save reads these two objects and load writes into them.
            _slsDevice = ServiceLocator.Current.GetInstance<SLSModel>();
            _slsSequence = ServiceLocator.Current.GetInstance<SLSSequence>();
            this.SaveConfigCommand = new DelegateCommand(this.SaveConfigCommandExecute);
            this.LoadConfigCommand = new DelegateCommand(this.LoadConfigCommandExecute);
        }

        /// <summary>
        /// Large buttons when text labels are shown, Small otherwise; re-read from
        /// AppearanceConfiguration on every get.
        /// </summary>
        public ButtonSize RibbonButtonSize
        {
            get
            {
                if (AppearanceConfiguration.IsButtonTextDisplay)
                {
                    return Telerik.Windows.Controls.RibbonView.ButtonSize.Large;
                }
                else
                    return Telerik.Windows.Controls.RibbonView.ButtonSize.Small;
            }
        }

        public bool IsButtonTextDisplay
        {
            get
            {
                return AppearanceConfiguration.IsButtonTextDisplay;
            }
        }

        public int ButtonSize
        {
            get { return AppearanceConfiguration.RibbonButtonSize; }
        }

        public int IconSize
        {
            get { return AppearanceConfiguration.RibbonIconSize; }
        }

        public ICommand SaveConfigCommand { get; set; }

        public ICommand LoadConfigCommand { get; set; }

        public void saveConfigCommandExecute()
        {

        }

        public void SaveConfigCommandExecute()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Xml files (*.xml)|*.xml;",
            };
            // Starts in the folder remembered from the last save or load.
            saveFileDialog.InitialDirectory = RepositoryManager.GetCurrentDirectory();
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // Load finds its data through the paths sls/Normal and sls/Sequence, so these
                    // element names must stay in step with it.
                    XmlElement xmlRoot = xmlDocument.CreateElement("sls");
                    xmlDocument.AppendChild(xmlRoot);

                    XmlElement xEleNormal = xmlDocument.CreateElement("Normal");

                    // Booleans are written with bool.ToString, giving True or False; load
                    // lowercases them because XmlConvert.ToBoolean accepts only true, false, 1 and
                    // 0.
                    XmlAttribute xEleNormalAttribute = xmlDocument.CreateAttribute("IsAnalogInActive");
                    xEleNormalAttribute.Value = _slsDevice.IsAnalogInActive.ToString();
                    xEleNormal.Attributes.Append(xEleNormalAttribute);

                    xEleNormalAttribute = xmlDocument.CreateAttribute("IsShutterInActive");
                    xEleNormalAttribute.Value = _slsDevice.IsShutterInActive.ToString();
                    xEleNormal.Attributes.Append(xEleNormalAttribute);

                    xEleNormalAttribute = xmlDocument.CreateAttribute("IsLightOn");
                    xEleNormalAttribute.Value = _slsDevice.IsLightOn.ToString();
                    xEleNormal.Attributes.Append(xEleNormalAttribute);

                    xEleNormalAttribute = xmlDocument.CreateAttribute("IsShutterOn");
                    xEleNormalAttribute.Value = _slsDevice.IsShutterOn.ToString();
                    xEleNormal.Attributes.Append(xEleNormalAttribute);

                    xEleNormalAttribute = xmlDocument.CreateAttribute("Power");
                    // Power is written with a trailing "%", for example "50%". Load trims '%'
                    // before parsing, so the two sides must change together. XmlConvert writes
                    // the invariant form that load's XmlConvert reads, whatever the culture.
                    xEleNormalAttribute.Value = XmlConvert.ToString(_slsDevice.Power)+"%";
                    xEleNormal.Attributes.Append(xEleNormalAttribute);

                    xmlRoot.AppendChild(xEleNormal);

                    XmlElement xEleMulti = xmlDocument.CreateElement("Sequence");

                    XmlAttribute xEleMultiAttribute = xmlDocument.CreateAttribute("SeqMode");
                    // Load parses this with XmlConvert.ToUInt16, so the text must be a plain
                    // unsigned number of at most 65535.
                    xEleMultiAttribute.Value = _slsSequence.SeqMode.ToString();
                    xEleMulti.Attributes.Append(xEleMultiAttribute);

                    xEleMultiAttribute = xmlDocument.CreateAttribute("CycleNumber");
                    // Read back with XmlConvert.ToUInt32.
                    xEleMultiAttribute.Value = _slsSequence.CycleNumber.ToString();
                    xEleMulti.Attributes.Append(xEleMultiAttribute);

                    // One Step per item in list order; Index is written, but load ignores it and
                    // rebuilds the steps in document order.
                    foreach (var seqItem in _slsSequence.Items)
                    {
                        XmlElement xEleItem = xmlDocument.CreateElement("Step");

                        XmlAttribute xEleItemAttribute = xmlDocument.CreateAttribute("Index");
                        xEleItemAttribute.Value = seqItem.Index.ToString();
                        xEleItem.Attributes.Append(xEleItemAttribute);

                        xEleItemAttribute = xmlDocument.CreateAttribute("Power");
                        xEleItemAttribute.Value = XmlConvert.ToString(seqItem.Power) + "%";
                        xEleItem.Attributes.Append(xEleItemAttribute);

                        xEleItemAttribute = xmlDocument.CreateAttribute("IsShutterOpen");
                        // Load parses these with case-sensitive Enum.Parse on Shutter and Light,
                        // so the text must be a name of those enums or a number.
                        xEleItemAttribute.Value = seqItem.ShutterItem.ToString();
                        xEleItem.Attributes.Append(xEleItemAttribute);

                        xEleItemAttribute = xmlDocument.CreateAttribute("IsLightOn");
                        xEleItemAttribute.Value = seqItem.LightItem.ToString();
                        xEleItem.Attributes.Append(xEleItemAttribute);

                        xEleItemAttribute = xmlDocument.CreateAttribute("Duration");
                        // Load reads Duration with XmlConvert.ToInt32, so it must be a whole
                        // number.
                        xEleItemAttribute.Value = seqItem.Duration.ToString();
                        xEleItem.Attributes.Append(xEleItemAttribute);

                        xEleMulti.AppendChild(xEleItem);
                    }

                    xmlRoot.AppendChild(xEleMulti);
                    // XmlDocument.Save replaces any existing file at that path.
                    xmlDocument.Save(saveFileDialog.FileName);

                    // The status text is the Save string, the path between ' marks, then the
                    // success string.
                    string message = localizationService.GetLocalizationString(PluginLocalizationKey.Save) + " ' " + saveFileDialog.FileName + " ' " + localizationService.GetLocalizationString(PluginLocalizationKey.SaveSuccessful);
                    _eventAggregator.GetEvent<UpdateStatusEvent>().Publish(message);

                    // Keeps the text before the last backslash, so C:\cfg\a.xml gives C:\cfg; this
                    // runs only after a successful save.
                    RepositoryManager.SetCurrentDirectory(saveFileDialog.FileName.Substring(0, saveFileDialog.FileName.LastIndexOf('\\')));
                }
                catch (Exception except)
                {
                    // Any failure in building or writing the file is only logged; unlike load, no
                    // alert is shown.
                    LogHelper.Error(except.Message);
                }
            }
        }

        private void LoadConfigCommandExecute()
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "Xml files (*.xml)|*.xml;"
            };
            dialog.InitialDirectory = RepositoryManager.GetCurrentDirectory();
            if (dialog.ShowDialog() == true)
            {
                // A running sequence is stopped before the file's settings and steps replace the
                // current ones.
                if (_slsSequence.IsRunning)
                {
                    _slsSequence.Stop();
                }

                XmlDocument xmlDoc = new XmlDocument();

                // The parsing and device calls run on a worker task; this method does not wait for
                // it, so the folder is remembered below even when the load later fails.
                Task.Run(() =>
                {
                    try
                    {
                        // Set on the worker thread; the finally block clears it on every path.
                        _slsDevice.IsBusyIndicatorVisible = true;
                        // The parse runs inside the try, so a file that is not well-formed XML
                        // goes to the log and the alert.
                        xmlDoc.Load(dialog.FileName);

                        // This is null when the file has no sls/Normal element. Reading its
                        // attributes below then throws, and the error goes to the log and the
                        // alert.
                        var normal = xmlDoc.SelectSingleNode("sls/Normal");
                        // Control mode 0 is set before power, shutter and lamp are written, and
                        // the mode from the file is set only after them.
                        _dataService.SetControlMode(0);

                        // Trim removes '%' at either end, so "50%" becomes 50; XmlConvert reads
                        // the invariant number form that save wrote.
                        double power = XmlConvert.ToDouble(normal.Attributes["Power"].Value.Trim('%'));
                        _dataService.SetPowerIntensity(power);

                        // Without ToLower, the True that save writes would make
                        // XmlConvert.ToBoolean throw.
                        bool isShutterOn = XmlConvert.ToBoolean(normal.Attributes["IsShutterOn"].Value.ToLower());
                        _dataService.SetShutterStatus(isShutterOn ? Shutter.Open : Shutter.Close);

                        bool isLightOn = XmlConvert.ToBoolean(normal.Attributes["IsLightOn"].Value.ToLower());
                        _dataService.SetLampStatus(isLightOn ? Light.On : Light.Off);

                        bool isAnalogInActive = XmlConvert.ToBoolean(normal.Attributes["IsAnalogInActive"].Value.ToLower());
                        bool isShutterInActive = XmlConvert.ToBoolean(normal.Attributes["IsShutterInActive"].Value.ToLower());
                        // Analog input adds 1 and shutter input adds 2: analog only gives 1,
                        // shutter only 2, both 3, neither 0.
                        int runModeId = (isAnalogInActive ? 1 : 0) + (isShutterInActive ? 2 : 0);
                        _dataService.SetControlMode(runModeId);

                        // Null when the file has no sls/Sequence element; reading its attributes
                        // then throws into the catch, after the normal settings have already been
                        // sent.
                        var seq = xmlDoc.SelectSingleNode("sls/Sequence");

                        _slsSequence.SeqMode = XmlConvert.ToUInt16(seq.Attributes["SeqMode"].Value);

                        _slsSequence.CycleNumber = XmlConvert.ToUInt32(seq.Attributes["CycleNumber"].Value);

                        // Clean runs after the mode and cycle count are set and before the file's
                        // steps are added.
                        _slsSequence.Clean();

                        // Every child node of Sequence is read as a step in document order; a
                        // child lacking any of these attributes throws partway, leaving in place
                        // the steps added so far.
                        foreach (XmlNode item in seq.ChildNodes)
                        {
                            // Power is parsed as a float after trimming '%', Shutter and Light by
                            // enum name, and Duration as an int.
                            _slsSequence.Add(
                            XmlConvert.ToSingle(item.Attributes["Power"].Value.Trim('%')),
                            (Shutter)Enum.Parse(typeof(Shutter), item.Attributes["IsShutterOpen"].Value),
                            (Light)Enum.Parse(typeof(Light), item.Attributes["IsLightOn"].Value),
                            XmlConvert.ToInt32(item.Attributes["Duration"].Value));
                        }
                        // These three refreshes run once, after all steps are added.
                        _slsSequence.UpdateLoadSequence();
                        _slsSequence.UpdateSequenceDurationScale();
                        _slsSequence.UpdateAddDeleteStatus();
                        string  message = localizationService.GetLocalizationString(PluginLocalizationKey.Load) + " ' " + dialog.FileName + " ' " + localizationService.GetLocalizationString(PluginLocalizationKey.LoadSuccessful);
                        _eventAggregator.GetEvent<UpdateStatusEvent>().Publish(message);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex.Message);
                        // The alert is a WPF window, so it is queued on the application's
                        // dispatcher instead of being built on this worker thread; InvokeAsync
                        // does not wait for it.
                        System.Windows.Threading.Dispatcher dispatcherObject = System.Windows.Application.Current.Dispatcher;
                        Action showAlert = delegate () {
                            RadWindow.Alert(new DialogParameters
                            {
                                Content = new TextBlock
                                {
                                    FontSize = 14,
                                    Text = localizationService.GetLocalizationString(PluginLocalizationKey.Load) + " ' " + dialog.FileName + " ' " + localizationService.GetLocalizationString(PluginLocalizationKey.LoadFailed),
                                    TextWrapping = TextWrapping.Wrap,
                                    Width = 250,
                                    VerticalAlignment = VerticalAlignment.Center
                                },
                                Owner = System.Windows.Application.Current.MainWindow,
                                Header = localizationService.GetLocalizationString(PluginLocalizationKey.Alert),
                                OkButtonContent = localizationService.GetLocalizationString(PluginLocalizationKey.OK)
                            });
                        };
                        dispatcherObject.InvokeAsync(showAlert);

                    }
                    finally
                    {

                        _slsDevice.IsBusyIndicatorVisible = false;
                    }
                });
                // Runs right after the task starts, on the calling thread, using the same
                // before-the-last-backslash rule as save.
                RepositoryManager.SetCurrentDirectory(dialog.FileName.Substring(0, dialog.FileName.LastIndexOf('\\')));
            }
        }
    }
}
