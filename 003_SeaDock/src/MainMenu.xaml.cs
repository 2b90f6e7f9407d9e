/*
 * Serves as the dock's main menu panel. Button clicks become requests by assigning an operation
 * state to the shared IOConnections.dockController, or by sending it a raw command.
 * Operation-state changes come back through the event overload of UpdateButtons, which queues the
 * work on this control's dispatcher so the state overload can enable only the buttons valid for
 * the new state. The constructor ties the port selector to the shared dock port. Other items open
 * single-instance helper windows, folders and web pages. Exit closes the raw comms window if one
 * is open.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using SOLLATRA.Communication.Serial;
using SOLLATRA.SeaTag.SeaLib.AutoUpdate;
using SOLLATRA.SeaTag.SeaLib.Docks;
using SOLLATRA.SeaTag.SeaLib.Docks.UI;
using SeaDock.User_Interface.Widgets;
using SeaDock.User_Interface.Windows;
using SOLLATRA.SeaTag.SeaLib.Tags;

namespace SeaDock
{
    /// <summary>
    /// Interaction logic for MainMenu.xaml
    /// </summary>
    public partial class MainMenu : UserControl
    {
        /// <summary>
        /// Read once per process from the app settings. It is null if the key is missing, and it is
        /// handed unchanged to the auto-update check.
        /// </summary>
        private static readonly string updateUrl = ConfigurationManager.AppSettings["UpdateUrl"];
        public Port dserial;
        private ArgosLogLoader argosLoader;
        private About aboutWindow;

        /// <summary>
        /// Matches the state overload of UpdateButtons, so BeginInvoke can pass the new state as
        /// the delegate's only argument.
        /// </summary>
        private delegate void UpdateButtonsDel(DockControl.OperationState opState);
        private UpdateButtonsDel UpdateButtonsHandler;

        public MainMenu()
        {
            InitializeComponent();

            //Initialize any items that need it.
            UpdateButtonsHandler = UpdateButtons;

            //Create a link for the serial selector to the serial port.
            dserial = IOConnections.dockPort;
            // SetPort returns early once a port has been set, so the selector stays bound to this
            // dock port for the control's lifetime.
            DockPortConfig.SetPort(dserial);
        }

        public void Exit()
        {
            // rawDisplay is null when the raw window was never opened or has already closed.
            if(DockPortConfig.rawDisplay != null)
            {
                DockPortConfig.rawDisplay.Close();
            }
        }

        public void UpdateButtons(object sender, opStateChangedEventArgs e)
        {
            // BeginInvoke queues the update and returns at once, so every button change happens on
            // the control's dispatcher thread, whichever thread raised the event.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, UpdateButtonsHandler, e.newState);
        }

        /// <summary>
        /// Each state first sets a safe baseline, then enables what it allows. Idle does not call
        /// DisableActionButtons, so any button that its branch leaves alone keeps whatever state it
        /// already had.
        /// </summary>
        public void UpdateButtons(DockControl.OperationState opState)
        {
            switch (opState)
            {
                // With no dock connection, every action is off, including firmware upload.
                case DockControl.OperationState.Disconnected: UpdateFirmwareBtn.IsEnabled = false; DisableActionButtons(); break;
                case DockControl.OperationState.DetectTag:
                    DisableActionButtons();
                    UpdateFirmwareBtn.ToolTip = "A tag without firmware won't be detected but you can still upload firmware to it right now."; 
                    // Firmware upload stays available while detecting, because a tag with no
                    // firmware cannot be detected any other way.
                    UpdateFirmwareBtn.IsEnabled = true; 
                    break;
                case DockControl.OperationState.Sleep:
                    // A sleeping dock only offers waking, which requests tag detection.
                    DisableActionButtons(); WakeDockBtn.IsEnabled = true; 
                    break;
                case DockControl.OperationState.Idle:                    
                    UpdateFirmwareBtn.ToolTip = "Upgrade your tag's software.";
                    UpdateFirmwareBtn.IsEnabled = true;

                    // Full download is enabled only when the tag reports packets to fetch. With
                    // zero packets this button is left as it was, while partial download is still
                    // enabled.
                    if (IOConnections.dockController.tag.basicConfig.ExpectedPacketCount > 0)
                    {
                        DLLogsBtn.IsEnabled = true;
                    }

                    DLLogsPartialBtn.IsEnabled = true;
                    EraseLogsBtn.IsEnabled = true;
                    ReadSettingsBtn.IsEnabled = true;
                    SaveSettingsBtn.IsEnabled = true;

                    // Which test and report items are enabled depends on the tag model. The
                    // release test is run by Mod's doReleaseTestW, so it is offered for the models
                    // that connect as Mod or its GeoPSAT subclass; the sensor and calibration
                    // reports are plain dock commands that every connected model answers.
                    switch (IOConnections.dockController.tag._Model)
                    {
                        // GEO models get the sensor and calibration reports but not the release
                        // test.
                        case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.GEO:
                        case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.GEO_B:
                            SensorTestBtn.IsEnabled = true;
                            CalReportBtn.IsEnabled = true;
                            break;
                        case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.SMOD:
                        case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.SMOD_B:
                        case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.SMOD_C:
                        case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.MOD_PERC1:
                        case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.SGEO2:
                        case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.SGEO2B:
                            ReleaseTestBtn.IsEnabled = true;
                            SensorTestBtn.IsEnabled = true;
                            CalReportBtn.IsEnabled = true;
                            break;
                        default:
                            // Only the release test is turned off here. The sensor and calibration
                            // buttons keep their earlier state.
                            ReleaseTestBtn.IsEnabled = false;
                            break;
                    }
                    break;
                default: DisableActionButtons(); break;
            }
        }

        /// <summary>
        /// Used as the baseline for every non-Idle state.
        /// </summary>
        private void DisableActionButtons()
        {
            UpdateFirmwareBtn.IsEnabled = false;
            DLLogsBtn.IsEnabled = false;
            DLLogsPartialBtn.IsEnabled = false;
            EraseLogsBtn.IsEnabled = false;
            ReadSettingsBtn.IsEnabled = false;
            SaveSettingsBtn.IsEnabled = false;
            WakeDockBtn.IsEnabled = false;

            ReleaseTestBtn.IsEnabled = false;
            SensorTestBtn.IsEnabled = false;
            CalReportBtn.IsEnabled = false;
        }

        #region Button handlers
        private void UploadTagFirmware_Click(object sender, RoutedEventArgs e)
        {
            // The raw comms window is closed before the firmware upload state is requested.
            if (IOConnections.dockController.rawCommsDisplay != null)
                IOConnections.dockController.rawCommsDisplay.Close();

            IOConnections.dockController.opState = DockControl.OperationState.UploadTagFirmware;
        }

        public void Download_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the partial options makes the requested download a full one.
            IOConnections.dockController.tag._PartialDLOptions.Enabled = false;

            IOConnections.dockController.opState = DockControl.OperationState.Download;

            if (IOConnections.dockController.rawCommsDisplay != null)
                IOConnections.dockController.rawCommsDisplay.Close();
        }

        public void DownloadPartial_Click(object sender, RoutedEventArgs e)
        {
            IOConnections.dockController.tag._PartialDLOptions.Enabled = false;

            PartialDownloadDialog pdlg = new PartialDownloadDialog();
            pdlg.ShowDialog();
            // If the dialog is cancelled or its options are not enabled, no download starts and
            // the partial options stay disabled from the step above.
            if (pdlg.DialogResult == true && pdlg.options.Enabled == true)
            {
                IOConnections.dockController.tag._PartialDLOptions = pdlg.options;
                IOConnections.dockController.opState = DockControl.OperationState.Download;
            }
        }

        public void ReadSettings_Click(object sender, RoutedEventArgs e)
        {
            IOConnections.dockController.opState = DockControl.OperationState.ReadConfig;
        }

        public void WriteSettings_Click(object sender, RoutedEventArgs e)
        {
            // The write is requested only when checkConfig accepts the tag's current settings.
            // Otherwise nothing is sent.
            if (IOConnections.dockController.tag.checkConfig())
            {
                IOConnections.dockController.opState = DockControl.OperationState.WriteConfig;
            }
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            // Keeps a single About window. A new one is created only if none exists or the last
            // one is no longer visible.
            if (aboutWindow == null || !aboutWindow.IsVisible)
            {
                aboutWindow = new About();
                aboutWindow.Show();
            }
        }

        private void ZDockRadio_Click(object sender, RoutedEventArgs e)
	    {
            // These radio handlers only switch the dock type used by the controller. They change
            // no operation state.
            IOConnections.dockController.dockType = DockControl.DockTypes.ZDOCK;
	    }

	    private void SDockRadio_Click( object sender, RoutedEventArgs e )
	    {
            IOConnections.dockController.dockType = DockControl.DockTypes.SDOCK1;
	    }

        public void EraseLogsBtn_Click(object sender, RoutedEventArgs e)
        {
            // Erasing needs an explicit Yes. Any other answer leaves the state unchanged.
            if (System.Windows.MessageBox.Show("Are you sure you want to erase the logs from your tag?", "Confirm Erase", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                IOConnections.dockController.opState = DockControl.OperationState.Erase;
            }
        }

        private void UpdateDockFirmwareBtn_Click(object sender, RoutedEventArgs e)
        {
            //Flash the Dock
            IOConnections.dockController.opState = DockControl.OperationState.UploadDockFirmware;
        }

        private void WakeDockBtn_Click(object sender, RoutedEventArgs e)
        {
            // Waking is done by requesting tag detection.
            IOConnections.dockController.opState = DockControl.OperationState.DetectTag;
        }

        private void ReleaseTestBtn_Click(object sender, RoutedEventArgs e)
        {
            // Needs a Yes before the release test is requested, since the message says the tag
            // triggers its release after a delay.
            if (System.Windows.MessageBox.Show("Are you sure you want to trigger the release? This will trigger the release 10 minutes from now.", "Trigger Release", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                IOConnections.dockController.opState = DockControl.OperationState.ReleaseTest;
            }
        }
        public void LoadArgosLogMenu_Click(object sender, RoutedEventArgs e)
        {
            // Same single-instance rule as the About window.
            if (argosLoader == null || !argosLoader.IsVisible)
            {
                argosLoader = new ArgosLogLoader();
                argosLoader.Show();
            }
        }

        private void SensorTestBtn_Click(object sender, RoutedEventArgs e)
        {
            // The raw comms view is opened first so the report the dock sends back to this command
            // can be read there. The command is written directly, not through an operation state.
            DockPortConfig.ShowRaw_Click(this, new RoutedEventArgs());
            IOConnections.dockController.CmdOut("$B,0,SR\r\n");
        }

        private void CalReportBtn_Click(object sender, RoutedEventArgs e)
        {
            DockPortConfig.ShowRaw_Click(this, new RoutedEventArgs());
            IOConnections.dockController.CmdOut("$B,0,CR\r\n");
        }

        public void OpenConfigLogsMenu_Click(object sender, RoutedEventArgs e)
        {
            // The path is built from the running assembly's folder, so it follows wherever the
            // program is installed.
            string SearchPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Logs\\TagConfigs\\";
            System.Diagnostics.Process.Start("explorer.exe", SearchPath);
        }

        private void FAQ_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start hands the address to the shell, which opens it in the default browser.
            System.Diagnostics.Process.Start("http://203.0.113.10/FAQ/categories/SeaTag/");
        }

        private void Facebook_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.facebook.com/examplevendor");
        }

        private void SOLLATRAWebsite_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example");
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Both the app settings and the configured update URL are passed to the auto-update
            // check. The up-to-date message depends only on its boolean result.
            if (AutoUpdateDialog.ShowIfUpdateAvailable(SeaDock.Properties.Settings.Default, updateUrl))
            {
                System.Windows.Forms.MessageBox.Show("SeaDock is already up to date.");
            }
        }

        private void NoiseTestDockBtn_Click(object sender, RoutedEventArgs e)
        {
            // The noise test is started by a direct call on the controller, not by an operation
            // state.
            IOConnections.dockController.doNoiseTest();
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void OpenLogFolder_Click_1(object sender, RoutedEventArgs e)
        {
            // The shell opens the log folder in Explorer.
            System.Diagnostics.Process.Start(Log.DefaultLogFolder);
        }
        #endregion
    }
}
