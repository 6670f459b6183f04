// Stand-in for Telerik's WPF controls (Telerik.Windows.Controls), which no registry here serves:
// each type is the nearest WPF type with the members the plug-in and its views use.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
    }
}

namespace Telerik.Windows.Controls
{
    public class RadWindow : Window
    {
        public object Header
        {
            get { return Title; }
            set { Title = value?.ToString(); }
        }

        /// <summary>
        /// Shows the content with an OK button in a modal window.
        /// </summary>
        public static void Alert(DialogParameters parameters)
        {
            var ok = new Button { Content = parameters.OkButtonContent ?? "OK", IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right };
            var window = new RadWindow
            {
                Header = parameters.Header,
                Owner = parameters.Owner as Window,
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = new StackPanel { Margin = new Thickness(10), Children = { new ContentPresenter { Content = parameters.Content }, ok } }
            };
            ok.Click += (sender, e) => window.Close();
            window.ShowDialog();
        }
    }

    public class DialogParameters
    {
        public object Content { get; set; }
        public ContentControl Owner { get; set; }
        public object Header { get; set; }
        public object OkButtonContent { get; set; }
        public object CancelButtonContent { get; set; }
    }

    public class SelectionChangeEventArgs : EventArgs
    {
        public SelectionChangeEventArgs(IList addedItems)
        {
            AddedItems = addedItems;
        }

        public IList AddedItems { get; }
    }

    public class GridViewCellEditEndedEventArgs : EventArgs
    {
    }

    public class RadGridView : DataGrid
    {
        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Only added items are passed here; Telerik's arguments also carry the removed items.
            SelectionChanged?.Invoke(this, new SelectionChangeEventArgs(e.AddedItems));
        }

        /// <summary>
        /// CellEditEnded is raised once the edit has been committed.
        /// </summary>
        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            Dispatcher.BeginInvoke(new Action(() => CellEditEnded?.Invoke(this, new GridViewCellEditEndedEventArgs())));
        }

        public void ScrollIntoViewAsync(object item)
        {
            // Scrolls at once here, while Telerik's method does so asynchronously.
            ScrollIntoView(item);
        }

        /// <summary>
        /// Writes a header line when asked, then a line a row: each field in double quotes,
        /// separated by commas, a cell being the row's value of its column's bound member.
        /// </summary>
        public void Export(Stream stream, GridViewCsvExportOptions options)
        {
            var columns = Columns.OfType<GridViewDataColumn>().ToList();
            var writer = new StreamWriter(stream);
            if (options.ShowColumnHeaders)
            {
                writer.WriteLine(CsvLine(columns.Select(column => column.Header), options.Culture));
            }
            foreach (var item in ItemsSource ?? new object[0])
            {
                writer.WriteLine(CsvLine(columns.Select(column => column.GetCellValue(item)), options.Culture));
            }
            writer.Flush();
        }

        private static string CsvLine(IEnumerable fields, CultureInfo culture)
        {
            return string.Join(",", fields.Cast<object>().Select(field => "\"" + Convert.ToString(field, culture) + "\""));
        }
    }

    public class GridViewDataColumn : DataGridTextColumn
    {
        public string UniqueName { get; set; }

        public Binding DataMemberBinding
        {
            get { return Binding as Binding; }
            set { Binding = value; }
        }

        internal object GetCellValue(object item)
        {
            // Only a plain property name as path is read here, with no converter, where Telerik
            // evaluates the column's binding.
            return item?.GetType().GetProperty(DataMemberBinding.Path.Path)?.GetValue(item);
        }
    }

    public class GridViewCsvExportOptions
    {
        public bool ShowColumnHeaders { get; set; }
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
    }

    public class RadContextMenu : ContextMenu
    {
        public event EventHandler<RadRoutedEventArgs> Opening;

        protected override void OnOpened(RoutedEventArgs e)
        {
            // Raised after the menu has opened and with no way to cancel, whereas Telerik raises
            // Opening before it shows and lets a handler cancel it.
            Opening?.Invoke(this, new RadRoutedEventArgs());
            base.OnOpened(e);
        }

        /// <summary>
        /// The element of type T under the mouse in the element the menu was opened on.
        /// </summary>
        public T GetClickedElement<T>() where T : DependencyObject
        {
            // Hit-tests the mouse position at the time of the call, while Telerik returns the
            // element right-clicked to open the menu.
            var element = PlacementTarget?.InputHitTest(Mouse.GetPosition(PlacementTarget)) as DependencyObject;
            while (element != null && !(element is T))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            return element as T;
        }
    }

    public class RadMenuItem : MenuItem
    {
        public new event EventHandler<RadRoutedEventArgs> Click;

        protected override void OnClick()
        {
            base.OnClick();
            Click?.Invoke(this, new RadRoutedEventArgs());
        }
    }

    public class MaterialPalette
    {
        /// <summary>
        /// Every colour here starts as transparent black and every size as zero, unlike Telerik's
        /// palette, which holds the Material theme's values.
        /// </summary>
        public static MaterialPalette Palette { get; } = new MaterialPalette();

        public Color AccentNormalColor { get; set; }
        public Color AccentHoverColor { get; set; }
        public Color AccentPressedColor { get; set; }
        public Color DividerColor { get; set; }
        public Color DividerSolidColor { get; set; }
        public Color IconColor { get; set; }
        public Color MainColor { get; set; }
        public Color MarkerColor { get; set; }
        public Color ValidationColor { get; set; }
        public Color ComplementaryColor { get; set; }
        public Color AlternativeColor { get; set; }
        public Color MarkerInvertedColor { get; set; }
        public Color PrimaryColor { get; set; }
        public Color PrimaryNormalColor { get; set; }
        public Color PrimaryFocusColor { get; set; }
        public Color PrimaryHoverColor { get; set; }
        public Color PrimaryPressedColor { get; set; }
        public Color RippleColor { get; set; }
        public Color ReadOnlyBackgroundColor { get; set; }
        public Color ReadOnlyBorderColor { get; set; }
        public double PrimaryOpacity { get; set; }
        public double SecondaryOpacity { get; set; }
        public double DisabledOpacity { get; set; }
        public double DividerOpacity { get; set; }
        public double FontSizeS { get; set; }
        public double FontSize { get; set; }
        public double FontSizeL { get; set; }
        public FontFamily FontFamily { get; set; }
    }

    public static class MaterialResourceKey
    {
        public static ResourceKey MainBrush { get; } = new ComponentResourceKey(typeof(MaterialResourceKey), "MainBrush");
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewCell : DataGridCell
    {
        public GridViewDataColumn DataColumn => Column as GridViewDataColumn;

        public object Value => DataColumn?.GetCellValue(DataContext);
    }
}

namespace Telerik.Windows.Controls.Navigation
{
    public static class RadWindowInteropHelper
    {
        public static void SetShowInTaskbar(RadWindow window, bool showInTaskbar)
        {
            window.ShowInTaskbar = showInTaskbar;
        }
    }
}

namespace Telerik.Windows.Controls.RibbonView
{
    public enum ButtonSize
    {
        Small,
        Large
    }
}
