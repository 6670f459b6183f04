/*
 * Saves and loads a device profile as XML through file dialogs, in reply to SaveProfileEvent and
 * LoadProfileEvent, which each instance subscribes to when it is constructed. Each handler calls a
 * worker that returns 0 on success, 1 on failure and -1 when the dialog is cancelled. The handler
 * then reports success as a localized status through UpdateStatusEvent, failure as a message box
 * on the UI dispatcher, and cancellation as an empty status. The folder each dialog opens in comes
 * from the "currentDirectory" key of ThorlabsProduct.PersonalizationConfig, falling back to the
 * user's documents folder, and is updated only after a successful save or load.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Prism.Commands;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Plugin.ViewModel;
using CommonServiceLocator;
using Prism.Events;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Configuration;

#endregion using

namespace Thorlabs.Device.Plugin.EventHandler
{
    public class RibbonContentEventHandler
    {
        #region Local Variables

        /// <summary>
        /// Resolved once from the service locator when the type is first used and then shared by
        /// every instance, so the locator must already be set up before this class is touched.
        /// </summary>
        private static EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();

        private static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();

        #endregion Local Variables

        #region Constructor

        /// <summary>
        /// Each constructed instance adds its own pair of subscriptions. Subscribe without a thread
        /// option runs the handlers on whichever thread publishes the event.
        /// </summary>
        public RibbonContentEventHandler()
        {
            //Register Events Function
            eventAggregator.GetEvent<SaveProfileEvent>().Subscribe(OnSaveProfile);
            eventAggregator.GetEvent<LoadProfileEvent>().Subscribe(OnLoadProfile);
        }

        /// <summary>
        /// Builds the profile from the product name and the fixed parameter values 1 and 2, then
        /// maps the result of SaveProfile: 0 gives a success status, 1 gives a message box, and -1
        /// (cancel) gives an empty status.
        /// </summary>
        public void OnSaveProfile(string s)
        {
            DeviceProfileModel device_profile = new DeviceProfileModel()
            {
                ProductName = ThorlabsProduct.ProductName,
                Parameter1 = 1,
                Parameter2 = 2
            };

            int result = SaveProfile(device_profile);
            if (result == 0)
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish(localizationService.GetLocalizationString(PluginLocalizationKey.SaveProfileSucceeded));
            }
            else if (result == 1)
            {
                // The handler runs on the publisher's thread, so the message box is marshalled to
                // the UI dispatcher, and Invoke blocks until the box is closed.
                Application.Current.Dispatcher.Invoke(new Action(() => { MessageBox.Show(localizationService.GetLocalizationString(PluginLocalizationKey.SaveProfileFailed)); }));
            }
            else
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish("");
            }
        }

        private int SaveProfile(DeviceProfileModel profile)
        {
            string folder = this.GetCurrentDirectory();

            // Create an instance of the XmlSerializer specifying type and namespace.
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceProfileModel));

            // Save XML file
            SaveFileDialog sfd = new SaveFileDialog()
            {
                InitialDirectory = folder,
                Filter = "Xml files (*.xml)|*.xml;"
            };
            string filepath = string.Empty;

            // GetValueOrDefault turns a null dialog result into false, so it counts as a cancel
            // and returns -1 without touching any file.
            if (!sfd.ShowDialog().GetValueOrDefault())
                return -1;

            // Takes the folder part of the chosen path, so C:\Data\a.xml gives C:\Data. That
            // folder, not the file itself, is what gets checked for write rights.
            filepath = sfd.FileName.Substring(0, sfd.FileName.LastIndexOf('\\'));

            if (!HasWritePrivilege(filepath))
                return 1;

            // FileMode.Create truncates an existing file before serialization starts. Opening
            // is inside the try, so a read-only or locked file is reported as 1 too.
            try
            {
                using (FileStream fs = new FileStream(sfd.FileName, FileMode.Create))
                {
                    serializer.Serialize(fs, profile);
                }
            }
            catch (Exception)
            {
                return 1;

            }

            // The folder is remembered only after the file has been written, so a failed save
            // leaves the stored folder unchanged.
            folder = sfd.FileName.Substring(0, sfd.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(folder);

            return 0;
        }

        public void OnLoadProfile(string s)
        {
            //Invoke default load dialog
            DeviceProfileModel profile;

            int result = LoadProfile(out profile);
            if (result == 0)
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish(localizationService.GetLocalizationString(PluginLocalizationKey.LoadProfileSucceeded));
            }
            else if (result == 1)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { MessageBox.Show(localizationService.GetLocalizationString(PluginLocalizationKey.LoadProfileFailed)); }));
            }
            else
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish("");
            }
        }

        private int LoadProfile(out DeviceProfileModel profile)
        {
            string folder = this.GetCurrentDirectory();
            // Create an instance of the XmlSerializer specifying type and namespace.
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceProfileModel));
            OpenFileDialog ofd = new OpenFileDialog()
            {
                InitialDirectory = folder,
                Filter = "Xml files (*.xml)|*.xml;"
            };
            // Cancel returns -1 with a null profile before any file is opened.
            if (!ofd.ShowDialog().Value)
            {
                profile = null;
                return -1;
            }

            try
            {
                using (FileStream fs = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // DTDs are prohibited and no resolver is set, so a file with a DOCTYPE throws
                    // here and is reported as 1, as is a file that cannot be opened.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(fs, settings))
                    {
                        profile = (DeviceProfileModel)serializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception)
            {
                profile = null;
                return 1;
            }

            // As with saving, the folder is stored only after a successful read.
            folder = ofd.FileName.Substring(0, ofd.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(folder);

            return 0;
        }

        private string GetCurrentDirectory()
        {
            string directory;
            // A stored folder is used only while the current user still has write rights on it. A
            // missing key, a deleted folder or a denied folder falls back to the documents folder,
            // and this applies to the load dialog as well.
            if (ThorlabsProduct.PersonalizationConfig.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                string dirTemp = ThorlabsProduct.PersonalizationConfig.AppSettings.Settings["currentDirectory"].Value;
                directory = this.HasWritePrivilege(dirTemp) ? dirTemp : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            return directory;
        }

        /// <summary>
        /// Returns false for a null or missing folder. Otherwise true only if some ACL rule for the
        /// current user or one of its groups allows Write and none of them denies it; a single
        /// Deny wins.
        /// </summary>
        private bool HasWritePrivilege(string dirpath)
        {
            #region Privilege Check


            bool allow = false;
            bool deny = false;

            if (dirpath == null || !Directory.Exists(dirpath))
                return false;

            DirectoryInfo info = new DirectoryInfo(dirpath);

            //Getting Acess Rates
            DirectorySecurity access = info.GetAccessControl();

            if (access == null)
                return false;

            //Checking Rates
            var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            // Takes explicit and inherited rules as SIDs and keeps only those that name the user
            // or one of the user's groups and grant every Write bit. For example, a Modify rule
            // matches, while a rule granting only ReadAndExecute does not.
            var rules = access.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier)).Cast<FileSystemAccessRule>().Where(rule => (identity.User.Equals(rule.IdentityReference) || identity.Groups.Contains(rule.IdentityReference)) && (FileSystemRights.Write & rule.FileSystemRights) == FileSystemRights.Write);
            foreach (FileSystemAccessRule rule in rules)
            {
                switch (rule.AccessControlType)
                {
                    case AccessControlType.Allow:
                        allow = true;
                        break;
                    case AccessControlType.Deny:
                        deny = true;
                        break;
                    default:
                        break;
                }
            }

            // For example, one matching Allow from a group plus one matching Deny for the user
            // gives false.
            return allow && !deny;

            #endregion
        }

        public void SetCurrentDirectory(string currentDirectory)
        {
            Configuration config = ThorlabsProduct.PersonalizationConfig;
            // Updates the key if it is present and otherwise adds it, so the key never appears
            // twice.
            if (config.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                config.AppSettings.Settings["currentDirectory"].Value = currentDirectory;
            }
            else
            {
                config.AppSettings.Settings.Add("currentDirectory", currentDirectory);
            }
            try
            {
                // Only modified sections are written. Any save error is swallowed, which leaves
                // the change only in this Configuration object.
                config.Save(ConfigurationSaveMode.Modified);

            }
            catch (Exception)
            {

            }
        }
        #endregion Constructor
    }
}
