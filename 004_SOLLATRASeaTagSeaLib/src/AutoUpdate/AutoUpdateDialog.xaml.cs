/*
 * Checks the running program's version against a release description fetched as XML, and lets the
 * user go to a download. UpdateVersionInfo reads the version, file creation date and product name
 * of the running assembly. It then calls DownloadLatestVersionInfo, which loads the
 * Product/Release node from UpdateUrl and fills in the latest version, release date, reasons and
 * download link. The Loaded handler runs that check once unless it already ran, then writes the
 * captions and a message chosen by comparing the two versions. The static Show and
 * ShowIfUpdateAvailable helpers copy the CheckForProgramUpdates flag from an
 * ApplicationSettingsBase into the dialog, and copy it back after the dialog closes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml;
using System.Diagnostics;
using System.Configuration;

namespace SOLLATRA.SeaTag.SeaLib.AutoUpdate
{
    public partial class AutoUpdateDialog
    {
        /// <summary>
        /// Registered under the name CheckForProgramUpdates with a default of true; the static
        /// helpers overwrite it from the settings key of the same name before showing the dialog.
        /// </summary>
        public static readonly DependencyProperty CheckForUpdatesProperty = DependencyProperty.Register("CheckForProgramUpdates",
                                                                                                        typeof (bool),
                                                                                                        typeof (AutoUpdateDialog),
                                                                                                        new UIPropertyMetadata(true));

        /// <summary>
        /// Set in UpdateVersionInfo's finally block, so a check made before showing, as in
        /// ShowIfUpdateAvailable, is not repeated by the Loaded handler, even when that check
        /// failed.
        /// </summary>
        private bool _hasCheckedVersion = false;

        public bool CheckForProgramUpdates
        {
            get { return (bool)GetValue(CheckForUpdatesProperty); }
            set { SetValue(CheckForUpdatesProperty, value); }
        }


        /// <summary>
        /// Only DownloadLatestVersionInfo sets this, to whether the running version is lower than
        /// the downloaded one; it stays false when nothing could be read.
        /// </summary>
        public bool IsUpdateAvailable { get; private set; }

        /// <summary>
        /// Becomes true only in Update_Click, just before the window closes and the application is
        /// asked to shut down.
        /// </summary>
        public bool IsUpdating { get; private set; }

        public string UpdateUrl { get; set; }
        public string ProductName { get; set; }
        public string DownloadUrl { get; set; }

        /// <summary>
        /// When left null, UpdateVersionInfo falls back to the entry assembly, whose file also
        /// supplies the product name and release date.
        /// </summary>
        public Assembly CurrentAssembly { get; set; }

        public Version YourVersion { get; set; }
        public string YourVersionString { get; set; }
        public string YourReleaseDate { get; set; }

        public Version LatestVersion { get; set; }
        public string LatestVersionString { get; set; }
        public string LatestReleaseDate { get; set; }

        public string ReasonsToUpdate { get; set; }
        
        
        public AutoUpdateDialog()
        {
            InitializeComponent();
            IsUpdating = false;
            IsUpdateAvailable = false;
            Loaded += StatusListDialogLoaded;
        }

        private void StatusListDialogLoaded(object sender, RoutedEventArgs e)
        {
            if (!_hasCheckedVersion)
                UpdateVersionInfo();

            Title = ProductName;
            YourReleaseCaption.Text = "Your version:";
            LatestReleaseCaption.Text = "Latest version:";
            ReasonsCaption.Text = "Reasons for update:";

            YourVersionField.Text = YourVersion.ToString();
            YourReleaseField.Text = YourReleaseDate;
            LatestVersionField.Text = LatestVersion != null ? LatestVersion.ToString() : "n/a";
            LatestReleaseField.Text = LatestReleaseDate ?? "n/a";
            
            string updateQuestion = "";
            if(LatestVersion == null)
            {
                updateQuestion = "Could not download information about the latest version.";
            }

            if (LatestVersion != null && YourVersion < LatestVersion)
                updateQuestion = "A new release of {0} is available. Do you want to update?";
            if (LatestVersion != null && YourVersion == LatestVersion)
                updateQuestion = "You are using the latest official version.";
            if (LatestVersion != null && YourVersion > LatestVersion)
            {
                updateQuestion = "You have a new unofficial version.";
                // A running version newer than the published one keeps the button but relabels it,
                // since it then leads back to the published release.
                UpdateButton.Content = "Download official";
            }
            UpdateQuestion.Text = string.Format(updateQuestion, ProductName);

            // The button works only when the release description supplied a Download attribute
            // that passed the http or https check.
            UpdateButton.IsEnabled = (DownloadUrl != null);
            if (DownloadUrl != null)
            {
                UpdateButton.ToolTip = string.Format("Download a new version from {0}", DownloadUrl);
            }

            ReasonsField.Text = ReasonsToUpdate;
            // Caption and text for the reasons are shown only when an update is available;
            // otherwise both are collapsed.
            ReasonsField.Visibility = ReasonsCaption.Visibility = (IsUpdateAvailable) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Any exception on the way is only written to the trace, and the values set before it stay
        /// in place. This includes exceptions from the download that DownloadLatestVersionInfo does
        /// not catch itself.
        /// </summary>
        public void UpdateVersionInfo()
        {
            try
            {
                if (CurrentAssembly == null)
                    CurrentAssembly = Assembly.GetEntryAssembly();
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(CurrentAssembly.Location);

                if (ProductName == null)
                    ProductName = myFileVersionInfo.ProductName;

                var currentFileInfo = new FileInfo(CurrentAssembly.Location);
                YourVersion = CurrentAssembly.GetName().Version;
                YourVersionString = CurrentAssembly.GetName().Version.ToString();
                // The release date is the file's creation time on this machine, as a short date in
                // the current culture.
                YourReleaseDate = currentFileInfo.CreationTime.ToShortDateString();
                DownloadLatestVersionInfo();
            } catch(Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                _hasCheckedVersion = true;
            }
        }

        /// <summary>
        /// Does nothing without UpdateUrl. The XML is read from that address with DTDs ignored.
        /// Every value comes from the first Product/Release node: the Version, ReleaseDate and
        /// Download attributes and a ReasonsToUpdate child element. Only network errors are caught
        /// here; a malformed document or version string propagates to UpdateVersionInfo.
        /// </summary>
        private void DownloadLatestVersionInfo()
        {
            if (UpdateUrl == null) 
                return;

            var textReader = new XmlTextReader(UpdateUrl);
            textReader.DtdProcessing = DtdProcessing.Ignore;
            var xmlDocument = new XmlDocument();
            try
            {
                xmlDocument.Load(textReader);
                XmlNode n = xmlDocument.SelectSingleNode("Product/Release");
                var latestVersionAttribute = GetNodeText(n, "@Version");
                LatestReleaseDate = GetNodeText(n, "@ReleaseDate");
                if (latestVersionAttribute != null)
                    LatestVersion = new Version(latestVersionAttribute);
                DateTime latestReleaseDateValue;
                // A release date that parses is reformatted as a short date in the current
                // culture; one that doesn't parse is shown as written.
                if (LatestReleaseDate != null && DateTime.TryParse(LatestReleaseDate, out latestReleaseDateValue))
                    LatestReleaseDate = latestReleaseDateValue.ToShortDateString();
                
                var ReasonsToUpdateText = GetNodeText(n, "ReasonsToUpdate");
                if (ReasonsToUpdateText != null)
                    ReasonsToUpdate = ReasonsToUpdateText;

                var latestDownloadLinkAttribute = GetNodeText(n, "@Download");
                // A link that is not an absolute http or https address is ignored, leaving
                // DownloadUrl as it was.
                if (latestDownloadLinkAttribute != null && IsWebUrl(latestDownloadLinkAttribute))
                    DownloadUrl = latestDownloadLinkAttribute;

                IsUpdateAvailable = (YourVersion < LatestVersion);
            }
            catch (System.Net.WebException ex)
            {
                TraceException(ex);
            }
            finally
            {
                // The reader is closed whether or not loading succeeded.
                textReader.Close();
            }
        }

        /// <summary>
        /// Writes the message of the exception and then of each inner exception in turn, outermost
        /// first.
        /// </summary>
        private static void TraceException(Exception e)
        {
            for (Exception ex = e; ex != null; ex = ex.InnerException)
                Trace.WriteLine(ex.Message);
        }

        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Returns null when the XPath selects nothing, so callers can tell a missing attribute or
        /// element from an empty one.
        /// </summary>
        private static string GetNodeText(XmlNode x, string xpath)
        {
            XmlNode n = x.SelectSingleNode(xpath);
            if (n == null)
                return null;
            return n.InnerText;
        }

        /// <summary>
        /// Opens the download address with the system's default handler, then closes the dialog and
        /// shuts the whole application down.
        /// </summary>
        private void Update_Click(object sender, RoutedEventArgs e)
        {
            if (DownloadUrl != null && IsWebUrl(DownloadUrl))
            {
                System.Diagnostics.Process.Start(DownloadUrl);
                IsUpdating = true;
                Close();
                Application.Current.Shutdown();
            }
        }

        private void DontUpdate_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Always shows the dialog. Reading the settings key assumes it exists and holds a bool.
        /// The possibly changed flag is written back after the dialog closes; this method does not
        /// call Save on the settings.
        /// </summary>
        public static void Show(ApplicationSettingsBase settings, string url)
        {
            var f = new AutoUpdateDialog();
            if (settings != null)
                f.CheckForProgramUpdates = (bool) settings["CheckForProgramUpdates"];
            
            f.UpdateUrl = url;
            f.ShowDialog();

            if (settings != null)
                settings["CheckForProgramUpdates"] = f.CheckForProgramUpdates;
        }

        /// <summary>
        /// Runs the version check before any window is shown and displays the dialog only when a
        /// newer version exists. Returns true when no update is available, including when the check
        /// failed. Returns false when one is available, whatever the user then chose.
        /// </summary>
        public static bool ShowIfUpdateAvailable(ApplicationSettingsBase settings, string updateUrl)
        {
            bool retValue = true;
            var f = new AutoUpdateDialog();
            if (settings != null)
                f.CheckForProgramUpdates = (bool)settings["CheckForProgramUpdates"];

            f.UpdateUrl = updateUrl;
            f.UpdateVersionInfo();
            retValue = !f.IsUpdateAvailable;
            if (f.IsUpdateAvailable)
            {
                f.ShowDialog();
            }

            if (settings != null)
                settings["CheckForProgramUpdates"] = f.CheckForProgramUpdates;
            f.Close();
            return retValue;
        }
    }
}
