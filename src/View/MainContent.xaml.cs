/*
 * Code-behind for the sequence editing view. It drives a button animation from an aggregated
 * event, keeps item focus flags in step with the sequence grid's selection, and exports or imports
 * the sequence as CSV through file dialogs. Import hands the parsed items to the view model's
 * sequence and then refreshes its duration scale, add/delete status and load state. Export
 * reshapes the grid's own CSV output. The storyboard and the event subscription are set up only
 * once the control has loaded, so animation requests that arrive earlier are not handled.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CommonServiceLocator;
using Microsoft.Win32;
using Prism.Events;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.ViewModel;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Shared.Helper;

namespace Thorlabs.Device.Plugin.View
{
    /// <summary>
    ///     MainContent.xaml 的交互逻辑
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Both services are resolved when the control is constructed, so the service locator must
        /// already be configured by then.
        /// </summary>
        private readonly PluginLocalizationService _localizationService = PluginLocalizationService.GetInstance();
        private readonly IEventAggregator _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

        /// <summary>
        /// Same instance as the DataContext; the handlers read and update the sequence and the
        /// status bar through it.
        /// </summary>
        private MainContentViewModel _vm;
        /// <summary>
        /// Storyboard found in the Loaded handler and aimed at LightButton; it is null until then.
        /// </summary>
        private Storyboard sb;


        private ushort _brightness;

        public MainContent(MainContentViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            _vm = vm;
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            sb = FindResource("PlayAnimation") as Storyboard;
            Storyboard.SetTarget(sb, LightButton);

            // Handlers run on the UI thread, so the storyboard is started and stopped on that
            // thread.
            _eventAggregator.GetEvent<LightButtonAnimationEvent>().Subscribe(UpdateAnimation, ThreadOption.UIThread);
        }

        private void UpdateAnimation(int obj)
        {
            // A value of 0 starts the animation and 1 stops it; any other value is ignored.
            switch (obj)
            {
                case 0:
                    sb.Begin();
                    break;
                case 1:
                    sb.Stop();
                    break;
            }
        }

        private void SequenceGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // Focus flags are first reset on every item and then set on each selected row, so only
            // the selected items stay marked; nothing changes while the view model has no selected
            // item.
            if (_vm.SLSSequence.SelectedItem != null)
            {
                foreach (var item in _vm.SLSSequence.Items) item.IsFocused = false;
                foreach (var item in sequenceGrid.SelectedItems) ((SeqItem)item).IsFocused = true;
            }

            // A pure deselection adds nothing, so there is no row to scroll to; otherwise the
            // first newly selected item is brought into view.
            if (e.AddedItems.Count == 0) return;
            var scrollToItem = e.AddedItems[0];

            sequenceGrid.ScrollIntoViewAsync(scrollToItem);
        }


        public ushort Brightness
        {
            get => _brightness;
            set
            {
                if (_brightness != value) _brightness = value;
            }
        }


        private void OnSaveSequence(object sender, RoutedEventArgs e)
        {
            var saveFileDlg = new SaveFileDialog();
            saveFileDlg.Filter = "CSV (Comma delimited)|*.csv";
            saveFileDlg.InitialDirectory = RepositoryManager.GetCurrentDirectory();

            // Built up front but shown only when the export fails, with its content replaced by
            // the failure message.
            var parameters = new DialogParameters
            {
                Content = new TextBlock
                {
                    FontSize = 14,
                    Text = _localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.ExportSuccessful),
                    TextWrapping = TextWrapping.Wrap,
                    Width = 250,
                    VerticalAlignment = VerticalAlignment.Center
                },
                Owner = Application.Current.MainWindow,
                Header = _localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.Export),
                OkButtonContent = _localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.OK)
            };

            try
            {
                // Cancelling the dialog writes nothing and leaves the remembered directory
                // unchanged.
                if (saveFileDlg.ShowDialog().Value)
                {
                    using (var _out = saveFileDlg.OpenFile())
                    {
                        var stream = new MemoryStream();
                        // The en-US culture keeps number formatting independent of the user's
                        // regional settings.
                        sequenceGrid.Export(stream,
                            new GridViewCsvExportOptions
                            {
                                ShowColumnHeaders = true,
                                Culture = new System.Globalization.CultureInfo("en-US"),
                            });
                        stream.Seek(0, SeekOrigin.Begin);
                        var strRst = new StreamReader(stream).ReadToEnd();

                        var sb = new StringBuilder("");
                        var firstLine = "\"Step\",\"Power\",\"Light On\",\"Shutter Open\",\"Duration (s)\"";
                        // Blank lines are dropped, and the exported header row is replaced by
                        // fixed column titles.
                        var lines = strRst.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                        lines[0] = firstLine;
                        // Each line arrives with every field quoted. Stripping the outer quotes
                        // and turning each "," into a comma unquotes it, so
                        // "1","50","True","False","2" becomes 1,50,True,False,2, and the header
                        // becomes Step,Power,Light On,Shutter Open,Duration (s).
                        foreach (var line in lines)
                        {
                            var str = line.Substring(1, line.Length - 2);
                            str = str.Replace("\",\"", ",");
                            sb.AppendLine(str);
                        }

                        var writer = new StreamWriter(_out);
                        writer.Write(sb);
                        writer.Flush();
                        writer.Close();
                        _vm.StatusBar = _localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.ExportSuccessful);
                    }

                    // Remembers the folder of the saved file for the next dialog, taking
                    // everything before the last backslash.
                    RepositoryManager.SetCurrentDirectory(saveFileDlg.FileName.Substring(0, saveFileDlg.FileName.LastIndexOf('\\')));
                }
            }
            catch (Exception ex)
            {
                // Any failure from the dialog, the export or the write is logged and reported in
                // an alert.
                LogHelper.Error(ex.Message);
                parameters.Content = _localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.ExportFailed);
                RadWindow.Alert(parameters);
            }
        }

        private void OnLoadSequence(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "CSV (Comma delimited)|*.csv";
            dlg.InitialDirectory = RepositoryManager.GetCurrentDirectory();
            if (dlg.ShowDialog() == true)
                try
                {
                    using (FileStream stream = File.Open(dlg.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // Splits the file on line feeds, skips the first (header) row and parses
                        // each remaining line with SeqItem.FromCsv.
                        var items = new StreamReader(stream).ReadToEnd().Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(v => SeqItem.FromCsv(v)).ToList();
                        // Indices are renumbered from 0 in file order, overriding whatever the
                        // parsed items held; rows beyond SLSSequence.MaxSize are then cut from the
                        // end.
                        for (int i = 0; i < items.Count; i++) items[i].Index = (ushort)i;
                        if (items.Count > SLSSequence.MaxSize)
                            items.RemoveRange(SLSSequence.MaxSize, items.Count - SLSSequence.MaxSize);

                        // After the items are handed over, the sequence's duration scale,
                        // add/delete state and load state are refreshed in that order.
                        _vm.SLSSequence.AddSequence(items);
                        _vm.SLSSequence.UpdateSequenceDurationScale();
                        _vm.SLSSequence.UpdateAddDeleteStatus();
                        _vm.SLSSequence.UpdateLoadSequence();
                    }

                    _vm.StatusBar = _localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.ImportSuccessful);
                    RepositoryManager.SetCurrentDirectory(dlg.FileName.Substring(0, dlg.FileName.LastIndexOf("\\")));
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex.Message);
                    // The alert names the file that could not be imported.
                    var parameters = new DialogParameters()
                    {
                        Content = new TextBlock { FontSize = 14, Text = _localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.Import) + " ' "
                            + dlg.FileName + " ' "
                            + _localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.ImportFailed) + "!", TextWrapping = TextWrapping.Wrap,Width = 250,VerticalAlignment = VerticalAlignment.Center },
                        Owner = Application.Current.MainWindow,
                        Header = _localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.Import),
                        OkButtonContent = _localizationService.GetLocalizationString<PluginLocalizationKey>(PluginLocalizationKey.OK)
                    };
                    RadWindow.Alert(parameters);
                }
        }

        /// <summary>
        /// Duration cell under the context menu when it opened; null for a click in any other
        /// column.
        /// </summary>
        Telerik.Windows.Controls.GridView.GridViewCell contenxtOpeningCell = null;
        private void OnApplyToAll(object sender, RadRoutedEventArgs e)
        {
            if (contenxtOpeningCell != null)
            {
                // The remembered cell's value is converted to an integer and written as the
                // Duration of every step.
                var time = Convert.ToInt32(contenxtOpeningCell.Value);
                foreach (var item in _vm.SLSSequence.Items)
                    item.Duration = time;
            }
        }
        private void RadContextMenu_Opening(object sender, RadRoutedEventArgs e)
        {
            var menu = sender as RadContextMenu;
            if (menu != null)
            {
                var element = menu.GetClickedElement<GridViewCell>();
                // The first menu item is shown only for cells in the Duration column, and that
                // cell is kept for OnApplyToAll; elsewhere the item is hidden and the kept cell is
                // cleared.
                if (element != null && element.DataColumn.UniqueName == "Duration")
                {
                    contenxtOpeningCell = element;
                    var item = menu.Items[0] as RadMenuItem;
                    if (item != null) item.Visibility = Visibility.Visible;
                }
                else
                {
                    contenxtOpeningCell = null;
                    var item = menu.Items[0] as RadMenuItem;
                    if (item != null) item.Visibility = Visibility.Collapsed;
                }
            }
        }


        private void WindowsizeChanged_Event(object sender, SizeChangedEventArgs e)
        {
            // The slider grows one-for-one with window width above 800 from a base of 220, with a
            // floor of 150. A window 1000 wide gives 420; one 700 wide gives 120, which is raised
            // to 150. An unset (NaN) window width falls back to the work-area width.
            var width = !double.IsNaN(Application.Current.MainWindow.Width) ? Application.Current.MainWindow.Width : SystemParameters.WorkArea.Width;
            var sliderWidth = 220 + width - 800;
            
            InnerSlider.Width = sliderWidth > 150 ? sliderWidth : 150;
        }

        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            sequenceGrid.CurrentColumn = null;
        }

        private void sequenceGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            // The duration scale is recomputed after every committed cell edit, whatever column
            // was edited.
            _vm.SLSSequence.UpdateSequenceDurationScale();
        }
    }
}
