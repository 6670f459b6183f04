/*
 * Static start-up and shut-down helpers that prepare the host application for the plugin's WPF
 * views. When isStandAlone is false, GetUnityContainer and Init each run a PluginBootstrapper
 * first, and Init then loads the Material theme and palette. When it is true, they rely on a
 * service locator and theme the application has already set up. Both register the plugin's
 * localization service with LocalizationManager, and Init ends by recording the working and
 * install directories. Dispose clears every merged dictionary and reapplies default font metadata.
 */
using CommonServiceLocator;
using Unity;
using Prism;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Shared.Localization;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class PluginExtension
    {
        /// <summary>
        /// Holds the container from the most recent GetUnityContainer call.
        /// </summary>
        static IUnityContainer unityContainer;

        /// <summary>
        /// Order matters: with isStandAlone false the bootstrapper runs before the locator is asked
        /// for the container; with true, the caller must already have configured the locator.
        /// </summary>
        public static IUnityContainer GetUnityContainer(bool isStandAlone)
        {
            if (isStandAlone)
            {
                unityContainer = ServiceLocator.Current.GetInstance<IUnityContainer>();
            }
            else
            {
                new PluginBootstrapper().Run();
                unityContainer = ServiceLocator.Current.GetInstance<IUnityContainer>();
                AppearanceConfiguration.SetRibbonAppearance(true);
                AppearanceConfiguration.SetShowHideMenu(false);
            }
            // Runs on every call, in both modes.
            LocalizationManager.GetInstance().AddListener(PluginLocalizationService.GetInstance());
            return unityContainer;
        }

        public static void Dispose()
        {
            // Removes every merged dictionary of the application, including any that
            // LoadTelerikResourceForPluginUI did not add.
            Application.Current.Resources.MergedDictionaries.Clear();
            // Puts each font property's default metadata back in place of the Segoe UI override
            // from SetPalette.
            TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement), TextElement.FontFamilyProperty.DefaultMetadata);
            TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), TextBlock.FontFamilyProperty.DefaultMetadata);
        } 

        public static void Init(bool isStandAlone)
        {
            // Standalone uses the theme named by AppearanceConfiguration and leaves the palette
            // alone; otherwise the theme is fixed to Material and the palette set to match.
            if (isStandAlone)
            {
                LoadTelerikResourceForPluginUI(AppearanceConfiguration.ThemeName);
            }
            else
            {
                new PluginBootstrapper().Run();
                LoadTelerikResourceForPluginUI("Material");
                SetPalette("Material");
                AppearanceConfiguration.SetRibbonAppearance(true);
            }
            LocalizationManager.GetInstance().AddListener(PluginLocalizationService.GetInstance());
            SetWorkDirectory(isStandAlone);
        }

        public static void SetWorkDirectory(bool isStandAlone)
        {
            // Taken from the process's current directory at call time, in both modes.
            ThorlabsProduct.WorkDirectory = Environment.CurrentDirectory;
            if (isStandAlone)
            {
                // Standalone: the folder of the running executable.
                string path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                ThorlabsProduct.InstallDirectory = path;
            }
            else
            {
                // Reads the AppPath value under the product's key in the 32-bit view of the local
                // machine Software hive. It is used only if that directory exists, so a missing
                // key, a missing value or a stale path leaves InstallDirectory unchanged.
                Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
                var clientKey = hklm.OpenSubKey(@"Software\Thorlabs\" + ThorlabsProduct.ProductName);
                if (clientKey != null)
                {
                    string path = Convert.ToString(clientKey.GetValue("AppPath"));
                    if (Directory.Exists(path))
                    {
                        ThorlabsProduct.InstallDirectory = path;
                    }
                }
                // clientKey is null when the key is absent, hence the null-conditional dispose.
                clientKey?.Dispose();
                hklm.Dispose();

            }
        }

        public static void LoadTelerikResourceForPluginUI(string themeName)
        {
            List<string> resourcePathList = new List<string> {
            "System.Windows.xaml",
            "Telerik.Windows.Controls.xaml",
            "Telerik.Windows.Controls.Navigation.xaml",
            "Telerik.Windows.Controls.Input.xaml",
            "Telerik.Windows.Controls.RibbonView.xaml",
            "Telerik.Windows.Controls.GridView.xaml", };

            ResourceDictionary dictionary;
            string uri;
            foreach (string path in resourcePathList)
            {
                // With Material this gives
                // /Telerik.Windows.Themes.Material;component/Themes/System.Windows.xaml.
                uri = $"/Telerik.Windows.Themes.{themeName};component/Themes/" + path;

                // Assigning Source loads the XAML at once, so a missing theme assembly fails
                // inside this loop.
                dictionary = new ResourceDictionary() { Source = new Uri(uri, UriKind.RelativeOrAbsolute) };
                if (!System.Windows.Application.Current.Resources.MergedDictionaries.Contains(dictionary))
                {
                    System.Windows.Application.Current.Resources.MergedDictionaries.Add(dictionary);
                }
            }

            // Added after the theme files, and later merged dictionaries win lookups, so the
            // plugin's styles for the theme override the base theme.
            uri = $"/Thorlabs.Device.Plugin;component/Styles/Thorlabs{themeName}Styles.xaml";
            dictionary = new ResourceDictionary() { Source = new Uri(uri, UriKind.RelativeOrAbsolute) };
            Application.Current.Resources.MergedDictionaries.Add(dictionary);

            // Taken from the controls assembly rather than a theme assembly, so it is the same for
            // every theme.
            uri = "/Telerik.Windows.Controls;component/Themes/FontResources.xaml";
            dictionary = new ResourceDictionary() { Source = new Uri(uri, UriKind.RelativeOrAbsolute) };
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
        }

        public static void SetPalette(string themeName)
        {
            // Changes process-wide defaults: TextElement and TextBlock get Segoe UI, each only
            // when its default metadata does not already hold it.
            var fontFamily = new System.Windows.Media.FontFamily("Segoe UI");
            if (!TextElement.FontFamilyProperty.DefaultMetadata.DefaultValue.Equals(fontFamily))
            {
                TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement), new FrameworkPropertyMetadata(fontFamily));
            }
            if (!TextBlock.FontFamilyProperty.DefaultMetadata.DefaultValue.Equals(fontFamily))
            {
                TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(fontFamily));
            }

            // From here the static Material palette is set, which every Material-themed Telerik
            // control in the process reads. The colours are #AARRGGBB strings converted through
            // ColorConverter.
            Telerik.Windows.Controls.MaterialPalette.Palette.AccentNormalColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF92D050");
            Telerik.Windows.Controls.MaterialPalette.Palette.AccentHoverColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFE4F577");
            Telerik.Windows.Controls.MaterialPalette.Palette.AccentPressedColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF8CBD18");
            Telerik.Windows.Controls.MaterialPalette.Palette.DividerColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#40FFFFFF");
            Telerik.Windows.Controls.MaterialPalette.Palette.DividerSolidColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#40FFFFFF");
            Telerik.Windows.Controls.MaterialPalette.Palette.IconColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF2F2F2");
            Telerik.Windows.Controls.MaterialPalette.Palette.MainColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF252525");
            Telerik.Windows.Controls.MaterialPalette.Palette.MarkerColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFFF");
            Telerik.Windows.Controls.MaterialPalette.Palette.ValidationColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFD50000");
            Telerik.Windows.Controls.MaterialPalette.Palette.ComplementaryColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF5F5F5F");
            Telerik.Windows.Controls.MaterialPalette.Palette.AlternativeColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF3F3F3F");
            Telerik.Windows.Controls.MaterialPalette.Palette.MarkerInvertedColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFFF");
            Telerik.Windows.Controls.MaterialPalette.Palette.PrimaryColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF0D0D0D");
            Telerik.Windows.Controls.MaterialPalette.Palette.PrimaryNormalColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF0086AF");
            Telerik.Windows.Controls.MaterialPalette.Palette.PrimaryFocusColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF009fc4");
            Telerik.Windows.Controls.MaterialPalette.Palette.PrimaryHoverColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF006F94");
            Telerik.Windows.Controls.MaterialPalette.Palette.PrimaryPressedColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF005B70");
            Telerik.Windows.Controls.MaterialPalette.Palette.RippleColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF000000");
            Telerik.Windows.Controls.MaterialPalette.Palette.ReadOnlyBackgroundColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF404040");
            Telerik.Windows.Controls.MaterialPalette.Palette.ReadOnlyBorderColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF7F7F7F");
            // Opacities are fractions between 0 and 1.
            Telerik.Windows.Controls.MaterialPalette.Palette.PrimaryOpacity = 0.87;
            Telerik.Windows.Controls.MaterialPalette.Palette.SecondaryOpacity = 0.54;
            Telerik.Windows.Controls.MaterialPalette.Palette.DisabledOpacity = 0.26;
            Telerik.Windows.Controls.MaterialPalette.Palette.DividerOpacity = 0.38;
            Telerik.Windows.Controls.MaterialPalette.Palette.FontSizeS = 10.0;
            Telerik.Windows.Controls.MaterialPalette.Palette.FontSize = 12.0;
            Telerik.Windows.Controls.MaterialPalette.Palette.FontSizeL = 14.0;
            Telerik.Windows.Controls.MaterialPalette.Palette.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
        }
    }
}
