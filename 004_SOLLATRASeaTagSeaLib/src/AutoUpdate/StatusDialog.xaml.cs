/*
 * Shows the items of an RSS feed as a status list and marks those published after the user last
 * read it. UpdateStatusList sets the title from the product name and calls BindStatusList.
 * BindStatusList loads the feed from StatusListUrl, tags each dated item as new or old against
 * LastReadDate, and binds the items newest first. The Loaded handler runs that load once if it
 * hasn't already run, then moves LastReadDate to the current time, so items count as read once the
 * window has been shown. The static helpers take LastStatusCheck and CheckStatusList from an
 * ApplicationSettingsBase and write them back after the dialog.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;

namespace SOLLATRA.SeaTag.SeaLib.AutoUpdate
{
    public partial class StatusDialog
    {
        /// <summary>
        /// Defaults to true; the static helpers read it from, and write it back to, the
        /// CheckStatusList setting.
        /// </summary>
        public static readonly DependencyProperty CheckStatusListProperty = DependencyProperty.Register("CheckStatusList",
                                                                                                        typeof(bool),
                                                                                                        typeof(AutoUpdateDialog),
                                                                                                        new UIPropertyMetadata(true));

        /// <summary>
        /// Set in UpdateStatusList's finally block, so a load made by ShowIfUpdated before showing
        /// is not repeated when the window loads.
        /// </summary>
        private bool _hasCheckedStatusList = false;
        /// <summary>
        /// True when at least one item with a pubDate is later than LastReadDate; reset to false at
        /// the start of each load that has a URL.
        /// </summary>
        public bool IsNewStatusItemAvailable { get; set; }

        public string StatusListUrl { get; set; }
        public string ProductName { get; set; }
        public Assembly CurrentAssembly { get; set; }

        public bool CheckStatusList
        {
            get { return (bool)GetValue(CheckStatusListProperty); }
            set { SetValue(CheckStatusListProperty, value); }
        }
        /// <summary>
        /// Feed items dated after this count as new. Only the Loaded handler replaces it, so a
        /// dialog that is never shown keeps the value it was given.
        /// </summary>
        public DateTime LastReadDate { get; set; }

        public StatusDialog()
        {
            InitializeComponent();
            IsNewStatusItemAvailable = false;
            Loaded += StatusListDialogLoaded;
        }

        /// <summary>
        /// Moving LastReadDate after the load keeps the highlighting for this showing, while making
        /// the next check treat these items as old.
        /// </summary>
        private void StatusListDialogLoaded(object sender, RoutedEventArgs e)
        {
            if(!_hasCheckedStatusList)
                UpdateStatusList();
            LastReadDate = DateTime.Now;
        }

        public void UpdateStatusList()
        {
            try
            {
                if (CurrentAssembly == null)
                    CurrentAssembly = Assembly.GetEntryAssembly();
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(CurrentAssembly.Location);

                if (ProductName == null)
                    ProductName = myFileVersionInfo.ProductName;
                Title = string.Format("{0} status list", ProductName);
                BindStatusList();
                // Runs before Loaded moves LastReadDate, so the tooltip gives the previous read
                // time.
                StatusListGroup.ToolTip = String.Format("Last read {0}", LastReadDate.ToString());
            }
            catch (Exception ex)
            {
                // A FormatException from an unreadable pubDate in BindStatusList also lands here,
                // leaving the list unbound and the tooltip unset.
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                _hasCheckedStatusList = true;
            }
        }

        /// <summary>
        /// Keeps only items that have a pubDate, parsed in the current culture. Each kept item gets
        /// two attributes added to its own XML node. isNew is Visible for a new item and Collapsed
        /// for an old one; textColor is empty for a new item and Gray for an old one.
        /// </summary>
        private void BindStatusList()
        {
            if (StatusListUrl == null) 
                return;

            IsNewStatusItemAvailable = false;
            try
            {
                var textReader = new XmlTextReader(StatusListUrl);
                textReader.DtdProcessing = DtdProcessing.Ignore;
                var xmlDocument = new XmlDocument();
                xmlDocument.Load(textReader);
                XmlNodeList itemnodes = xmlDocument.SelectNodes("/rss/channel/item");
                if (itemnodes == null)
                    return;
            	List<XmlNode> itemListNodes = new List<XmlNode>();
                foreach (XmlNode node in itemnodes)
                {
                    var timestampNode = node.SelectSingleNode("pubDate");
                    if (timestampNode != null)
                    {
                        DateTime timestamp = DateTime.Parse(timestampNode.InnerText);
                        XmlAttribute isNewAttribute = xmlDocument.CreateAttribute("isNew");
                        XmlAttribute textColorAttribute = xmlDocument.CreateAttribute("textColor");
                        if(timestamp > LastReadDate)
                        {
                            isNewAttribute.Value = "Visible";
                            textColorAttribute.Value = "";
                            IsNewStatusItemAvailable = true;
                        }
                        else
                        {
                            isNewAttribute.Value = "Collapsed";
                            textColorAttribute.Value = "Gray";
                        }
                        node.Attributes.Append(isNewAttribute);
                        node.Attributes.Append(textColorAttribute);
                        itemListNodes.Add(node);
                    }
                }
                // Sorting parses each pubDate again; every node kept here has one, so the lookup
                // can't return null.
                List<XmlNode> sortedModified = itemListNodes.OrderByDescending(node => DateTime.Parse(node.SelectSingleNode("pubDate").InnerText)).ToList();
                // The bound items are the XmlElement nodes themselves, which the double-click
                // handler relies on when it casts the selection.
                StatusList.ItemsSource = sortedModified;
            }
            catch (System.Net.WebException ex)
            {
                // Only network errors are caught here; other exceptions go up to UpdateStatusList.
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Opens the selected item's link child with the system's default handler when it is an
        /// absolute http or https address. A selection that is not an element, or has no link, does
        /// nothing.
        /// </summary>
        private void Items_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var lBox = (System.Windows.Controls.ListBox)sender;
            var xmlNode = lBox.SelectedItem as XmlElement;
            if (xmlNode == null)
                return;
            string link = xmlNode["link"] != null ? xmlNode["link"].InnerText : null;
            if (link != null && IsWebUrl(link))
                System.Diagnostics.Process.Start(link);
        }

        /// <summary>
        /// Trims the text first, so an address surrounded by whitespace in the feed still parses.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Always shows the dialog; the settings must hold a bool CheckStatusList and a DateTime
        /// LastStatusCheck. Because Loaded resets LastReadDate, the time stored afterwards is when
        /// the dialog was shown.
        /// </summary>
        public static void Show(ApplicationSettingsBase settings, string url)
        {
            var f = new StatusDialog();
            if (settings != null)
            {
                f.CheckStatusList = (bool)settings["CheckStatusList"];
                f.LastReadDate = (DateTime)settings["LastStatusCheck"];
            }
            
            f.StatusListUrl = url;
            f.ShowDialog();

            if (settings != null)
            {
                settings["LastStatusCheck"] = f.LastReadDate;
                settings["CheckStatusList"] = f.CheckStatusList;
            }
        }
        /// <summary>
        /// Loads the feed without showing anything and shows the dialog only when a new item
        /// exists. When no dialog is shown, Loaded never runs, so LastStatusCheck is written back
        /// unchanged.
        /// </summary>
        public static void ShowIfUpdated(ApplicationSettingsBase settings, string url)
        {
            var f = new StatusDialog();
            if (settings != null)
            {
                f.LastReadDate = (DateTime)settings["LastStatusCheck"];
                f.CheckStatusList = (bool)settings["CheckStatusList"];
            }

            f.StatusListUrl = url;
            f.UpdateStatusList();
            if (f.IsNewStatusItemAvailable)
            {
                f.ShowDialog();
            }

            if (settings != null)
            {
                settings["LastStatusCheck"] = f.LastReadDate;
                settings["CheckStatusList"] = f.CheckStatusList;
            }
            f.Close();
        }
    }
}
