/*
 * Main window of the SeaDock program, which joins one dock controller and the tag it reports to
 * the window's views and turns the user's actions into calls on that controller. The controller in
 * IOConnections.dockController raises events from its own threads, so the handlers joined here
 * either marshal onto the UI thread or hand off to a view's own UpdateSafe or UpdateStatusSafe
 * method. When the dock changes, the old controller's handlers are removed, a new controller is
 * built, and the same handlers are added again. In the same way, each new tag has the previous
 * tag's handlers removed before its own are added. Closing the window stops the controller and
 * saves the configuration.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using SOLLATRA.SeaTag.SeaLib.Tags;
using SOLLATRA.SeaTag.SeaLib.Tags.UI;
using SOLLATRA.SeaTag.SeaLib.Docks;
using System.Timers;
using SOLLATRA.SeaTag.SeaLib;
using SOLLATRA.SeaTag.SeaLib.AutoUpdate;

namespace SeaDock
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Window
    {
        /// <summary>
        /// Read once, when the class is first used, from the application's appSettings; it is null
        /// if the UpdateUrl key is absent.
        /// </summary>
        private static readonly string updateUrl = ConfigurationManager.AppSettings["UpdateUrl"];
        
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so its handler can touch controls
        /// directly.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer idleTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// The two delegate fields let Dispatcher.BeginInvoke call TagStatusChanged and DockChanged
        /// by delegate from the controller's threads.
        /// </summary>
        private delegate void UpdateTagStatus(object sender, opStateChangedEventArgs e);
        private UpdateTagStatus TagStatusChangedHandler;
        private delegate void DockChangedDelegate(object sender, EventArgs e);
        private DockChangedDelegate DockChangedHandler;

        private SOLLATRA.SeaTag.SeaLib.Docks.Protocol protocol = new Protocol();


        /// <summary>
        /// Main initializations
        /// </summary>
        public Main()
        {
            // Both handlers are built before the controller's events are joined, so they are ready
            // by the time the first event can arrive.
            TagStatusChangedHandler = new UpdateTagStatus(TagStatusChanged);
            DockChangedHandler = new DockChangedDelegate(DockChanged);

            // make sure we have a Log Directory
            if (!Directory.Exists(Log.DefaultLogFolder))
                Directory.CreateDirectory(Log.DefaultLogFolder);

            // Builds the named controls, such as MyStatusBar, tagData, tagConfig and mainMenu.
            // These are still null before this call, and addDockEvents subscribes them, so it has
            // to run afterwards.
            InitializeComponent();

            // The version comes from the running assembly's metadata.
            if(SeaDock.Properties.Settings.Default.IsBeta)
                this.Title = "SeaDock " + this.GetType().Assembly.GetName().Version.ToString() + " BETA";
            else
                this.Title = "SeaDock " + this.GetType().Assembly.GetName().Version.ToString();

            // Joins the controller that IOConnections already holds. Any dock change after this
            // point goes through DockChanged instead.
            addDockEvents();
            // Joined once, outside addDockEvents, so this handler stays in place when the dock
            // controller is replaced.
            ArgosConfig.data.radiosChanged += MissionSettings.updateArgosIDListSafe;

            // The events only report later changes, so the status bar, the menu buttons and the
            // config view are brought up to date here with the controller's current state.
            MyStatusBar.Update(IOConnections.dockController.opState);
            mainMenu.UpdateButtons(IOConnections.dockController.opState);
            tagConfig.CheckClear(IOConnections.dockController.opState);

            idleTimer.Tick += new System.EventHandler(idleTimerTick);
            // 3 seconds == 3000
            idleTimer.Interval = new TimeSpan(0, 0, 3);
            // Ticks every three seconds from here on, for as long as the window's dispatcher runs.
            idleTimer.Start();

            // Sends the Close command, from a menu item or a key gesture, to Exit(object,
            // ExecutedRoutedEventArgs). CloseCmdCanExecute keeps the command enabled.
            CommandBinding closeCommandBinding = new CommandBinding(ApplicationCommands.Close, Exit, CloseCmdCanExecute);
            this.CommandBindings.Add(closeCommandBinding);
        }

        /// <summary>
        /// Looks for and install any updates
        /// </summary>
        private bool CheckForUpdate()
        {
            // Shows the update dialog only when an update is found at updateUrl, and reads its
            // options from the program's settings.
            return AutoUpdateDialog.ShowIfUpdateAvailable(SeaDock.Properties.Settings.Default, updateUrl);
        }

        /// <summary>
        /// Adds events to the dock
        /// </summary>
        private void addDockEvents()
        {
            // Four views and this window listen for state changes. TagStatusChangedSafe marshals
            // to the UI thread itself.
            IOConnections.dockController.opStateChanged += new EventHandler<opStateChangedEventArgs>(MyStatusBar.UpdateSafe);
            IOConnections.dockController.opStateChanged += new EventHandler<opStateChangedEventArgs>(tagData.UpdateStatusSafe);
            IOConnections.dockController.opStateChanged += new EventHandler<opStateChangedEventArgs>(tagConfig.UpdateStatusSafe);
            IOConnections.dockController.opStateChanged += new EventHandler<opStateChangedEventArgs>(TagStatusChangedSafe);
            IOConnections.dockController.dockChanged += new EventHandler<EventArgs>(DockChangedSafe);
            // Connect, download and upload progress all reach the status bar. Download and upload
            // progress also reach the title.
            IOConnections.dockController.connectProgressChanged += new EventHandler<opStateChangedEventArgs>(MyStatusBar.UpdateSafe);
            IOConnections.dockController.dlProgressChanged +=new EventHandler<opStateChangedEventArgs>(MyStatusBar.UpdateSafe);
            IOConnections.dockController.dlProgressChanged += new EventHandler<opStateChangedEventArgs>(UpdateTitle);
            IOConnections.dockController.ulProgressChanged += new EventHandler<opStateChangedEventArgs>(UpdateTitle);
            IOConnections.dockController.ulProgressChanged +=new EventHandler<opStateChangedEventArgs>(MyStatusBar.UpdateSafe);
            IOConnections.dockController.tagChanged += new EventHandler<tagChangedEventArgs>(dockController_tagChanged);
            IOConnections.dockController.opStateChanged += new EventHandler<opStateChangedEventArgs>(mainMenu.UpdateButtons);
            // This ties the button to this particular controller instance's cancel method, so it
            // has to be moved over whenever the controller is replaced.
            MyStatusBar.CancelButton.Click += new RoutedEventHandler(IOConnections.dockController.cancel);
            // The controller's first tag already sends heartbeats while it is being detected.
            dockController_tagChanged(this, new tagChangedEventArgs(IOConnections.dockController.tag));
        }

        /// <summary>
        /// Takes the controller that is being replaced off the views and the Cancel button, and
        /// leaves it in unknown, where its timers stop at their next tick, so that only the live
        /// controller reaches the window.
        /// </summary>
        private void removeDockEvents()
        {
            // Every line here removes exactly one subscription made in addDockEvents. A handler
            // that is added there without being removed here would keep receiving calls from a
            // controller that has been discarded.
            DockControl old = IOConnections.dockController;
            old.opStateChanged -= MyStatusBar.UpdateSafe;
            old.opStateChanged -= tagData.UpdateStatusSafe;
            old.opStateChanged -= tagConfig.UpdateStatusSafe;
            old.opStateChanged -= TagStatusChangedSafe;
            old.dockChanged -= DockChangedSafe;
            old.connectProgressChanged -= MyStatusBar.UpdateSafe;
            old.dlProgressChanged -= MyStatusBar.UpdateSafe;
            old.dlProgressChanged -= UpdateTitle;
            old.ulProgressChanged -= UpdateTitle;
            old.ulProgressChanged -= MyStatusBar.UpdateSafe;
            old.tagChanged -= dockController_tagChanged;
            old.opStateChanged -= mainMenu.UpdateButtons;
            MyStatusBar.CancelButton.Click -= old.cancel;
            // Set only after all of the handlers are gone, so any event this change raises no
            // longer reaches the views or the menu.
            old.opState = DockControl.OperationState.unknown;
        }

        /// <summary>
        /// The tag whose events are joined to the views.
        /// </summary>
        private Tag connectedTag;

        /// <summary>
        /// Joins a newly connected tag's change events to the views, and each view's edits back to
        /// the tag, after unhooking the tag before it.
        /// </summary>
        private void dockController_tagChanged(object sender, tagChangedEventArgs e)
        {
            // The previous tag is taken from connectedTag rather than from the controller, because
            // after a dock change the controller is new and no longer refers to the old tag. On
            // the first call connectedTag is null and nothing is unhooked.
            Tag old = connectedTag;
            if (old != null)
            {
                old.HeartBeatChanged -= HeartDisplay.UpdateHeart;
                old.BasicDataChanged -= tagData.UpdateSafe;
                old.BasicSettingsChanged -= tagConfig.UpdateSafe;
                tagConfig.tagConfigChanged -= old.UpdateBasicConfig;
                // Only Mod tags have Argos, histogram and advanced settings, so the extra events
                // are handled only when the cast succeeds.
                Mod oldMod = old as Mod;
                if (oldMod != null)
                {
                    oldMod.ArgosSettingsChanged -= MissionSettings.UpdateSafe;
                    oldMod.ArgosSettingsChanged -= ArgosConfig.data.TagConfigRead;
                    oldMod.HistogramSettingsChanged -= HistogramSettings.UpdateSafe;
                    oldMod.ModConfigChanged -= AdvancedSettings.UpdateSafe;
                    // Both mission variants are removed because the code does not record which one
                    // was added. Removing a delegate that is not subscribed leaves the event
                    // unchanged.
                    MissionSettings.tagConfigChanged -= oldMod.UpdateArgosConfig;
                    MissionSettings.tagConfigChanged -= oldMod.UpdateArgosConfigGeo2;
                    HistogramSettings.tagConfigChanged -= oldMod.UpdateHistogramConfig;
                    AdvancedSettings.tagConfigChanged -= oldMod.UpdateExperimentalOptions;
                }
            }

            // e.tag must not be null, since the subscriptions below dereference it. Passing the
            // same tag twice is harmless: it is unhooked above and hooked again here, so no
            // handler ends up subscribed twice.
            connectedTag = e.tag;
            e.tag.HeartBeatChanged += HeartDisplay.UpdateHeart;
            e.tag.BasicDataChanged += tagData.UpdateSafe;
            e.tag.BasicSettingsChanged += tagConfig.UpdateSafe;
            tagConfig.tagConfigChanged += e.tag.UpdateBasicConfig;
            Mod mod = e.tag as Mod;
            if (mod != null)
            {
                mod.ArgosSettingsChanged += MissionSettings.UpdateSafe;
                mod.ArgosSettingsChanged += ArgosConfig.data.TagConfigRead;
                mod.HistogramSettingsChanged += HistogramSettings.UpdateSafe;
                mod.ModConfigChanged += AdvancedSettings.UpdateSafe;
                // SGEO2 tags (GeoPSAT) read their mission settings with the Geo2 variant.
                if (mod is GeoPSAT)
                    MissionSettings.tagConfigChanged += mod.UpdateArgosConfigGeo2;
                else
                    MissionSettings.tagConfigChanged += mod.UpdateArgosConfig;
                // These two apply to every Mod, whatever its mission variant.
                HistogramSettings.tagConfigChanged += mod.UpdateHistogramConfig;
                AdvancedSettings.tagConfigChanged += mod.UpdateExperimentalOptions;
            }
        }

        /// <summary>
        /// Closes the window, which exits the program through Window_Closed.
        /// </summary>
        private void Exit(object target, ExecutedRoutedEventArgs e)
        {
            // Closing raises the Closed event, and Window_Closed then runs the parameterless Exit.
            this.Close();
        }
        /// <summary>
        /// Stops the dock and saves the settings, once, after the window has closed.
        /// </summary>
        private void Exit()
        {
            // The menu is shut and the controller stopped before anything is saved.
            // IOConnections.Close comes last, after everything that may still use the connection.
            mainMenu.Exit();
            IOConnections.dockController.Stop();
            ArgosConfig.Save();
            ApplicationConfig.Save();
            SeaDock.Properties.Settings.Default.Save();
            IOConnections.Close();
        }

        /// <summary>
        /// Updates the title of the program while downloading or writing
        /// </summary>
        public void UpdateTitle(object sender, opStateChangedEventArgs e)
        {
            // Progress events arrive on the controller's thread. When that is the case, the method
            // queues itself on the UI thread and returns, then runs again there.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new EventHandler<opStateChangedEventArgs>(UpdateTitle), sender, e);
                return;
            }
            // The state and the progress are read from the controller, not from e, so the title
            // shows whatever the controller holds at the moment the call runs on the UI thread.
            int progress;

            switch (IOConnections.dockController.opState)
            {
                case DockControl.OperationState.DownloadInProcess:
                    progress = IOConnections.dockController.progress;
                    // For example, a download at 42 gives "SeaDock (42%) " followed by the
                    // version. At 0 or 100 no percentage is shown.
                    if (progress != 0 && progress != 100)
                        this.Title = "SeaDock (" + progress + "%) " + this.GetType().Assembly.GetName().Version.ToString();
                    else
                        this.Title = "SeaDock " + this.GetType().Assembly.GetName().Version.ToString();
                    break;
                // Firmware upload follows the same rule as download.
                case DockControl.OperationState.UploadFirmwareInProcess:
                    progress = IOConnections.dockController.progress;
                    if (progress != 0 && progress != 100)
                        this.Title = "SeaDock (" + progress + "%) " + this.GetType().Assembly.GetName().Version.ToString();
                    else
                        this.Title = "SeaDock " + this.GetType().Assembly.GetName().Version.ToString();
                    break;
                // For any other state the title is the name and version alone.
                default:
                    this.Title = "SeaDock " + this.GetType().Assembly.GetName().Version.ToString();
                    break;
            }
            
        }

        /// <summary>
        /// Thead Safe method that Updates the UI when the dock changes
        /// </summary>
        public void DockChangedSafe(object sender, EventArgs e)
        {
            /// call the function marshaled to the correct thread
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, DockChangedHandler, this, new Object[] { e });
        }

        /// <summary>
        /// Updates the UI when the dock changes
        /// </summary>
        public void DockChanged(object sender, EventArgs e)
        {
            // rebuild the dock control to reset values before reconnecting.
            removeDockEvents();
            // dockType is read from the old controller, which IOConnections still holds because
            // removeDockEvents only unhooks it and does not replace it.
            switch (IOConnections.dockController.dockType)
            {
                case DockControl.DockTypes.ZDOCK:
                    IOConnections.dockController = new ZDockControl();
                    addDockEvents();
                    // Set after addDockEvents, so that the views and the menu receive this change
                    // to ConnectToTag from the new controller.
                    IOConnections.dockController.opState = DockControl.OperationState.ConnectToTag;
                    break; 
                default:
                    // Any dock type other than ZDOCK gets a plain DockControl.
                    IOConnections.dockController = new DockControl();
                    addDockEvents();
                    IOConnections.dockController.opState = DockControl.OperationState.ConnectToTag;
                    break;
            }
        }

        /// <summary>
        /// Thread Safe method to call when the tag's status changed.
        /// </summary> 
        public void TagStatusChangedSafe(object sender, EventArgs e)
        {
            /// call the function marshaled to the correct thread
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, TagStatusChangedHandler, this, new Object[] { e });
        }

        /// <summary>
        /// Updates the UI when the tag's status changes.
        /// </summary>
        /// <param name="e"></param>
        public void TagStatusChanged(object sender, opStateChangedEventArgs e)
        {
            // The change from ReadConfig to Idle means the tag's configuration has been read, so
            // the model is known and the tabs can be matched to it.
            if (e.oldState == DockControl.OperationState.ReadConfig && e.newState == DockControl.OperationState.Idle)
            {
                switch (IOConnections.dockController.tag._Model)
                {
                    // these models get all tabs + mission settings
                    case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.SMOD:
                    // For example, an SMOD_B tag shows the mission, histogram and advanced tabs
                    // and hides the heartbeat display.
                    case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.SMOD_B:
                    case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.SMOD_C:
                        MissionSettingsTab.Visibility = System.Windows.Visibility.Visible;
                        HistogramTab.Visibility = System.Windows.Visibility.Visible;
                        AdvancedSettingsTab.Visibility = System.Windows.Visibility.Visible;
                        HeartDisplay.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    // these models get mission settings
                    case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.SGEO2:
                    // Only the mission tab is set in this case. The histogram and advanced tabs,
                    // and the heartbeat display, keep the visibility they already had.
                    case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.SGEO2B:
                    case SOLLATRA.SeaTag.SeaLib.Tags.Tag.TagModel.MOD_PERC1:
                        MissionSettingsTab.Visibility = System.Windows.Visibility.Visible;
                        break;
                    // all other models don't get mission setting tab
                    default:
                        // For any other model the mission and histogram tabs are collapsed and the
                        // heartbeat is shown. The advanced tab keeps its current visibility.
                        MissionSettingsTab.Visibility = System.Windows.Visibility.Collapsed;
                        HistogramTab.Visibility = System.Windows.Visibility.Collapsed;
                        HeartDisplay.Visibility = System.Windows.Visibility.Visible;

                        break;
                }
                // The return stops the reset below from undoing the visibility that was just
                // chosen.
                return;
            }
            /// reset to start tab on error
            if (e.newState <= DockControl.OperationState.ConnectToTag)
            {
                // This depends on the enum's declaration order: every state declared at or before
                // ConnectToTag hides the extra tabs and goes back to the start tab.
                MissionSettingsTab.Visibility = System.Windows.Visibility.Collapsed;
                HistogramTab.Visibility = System.Windows.Visibility.Collapsed;
                AdvancedSettingsTab.Visibility = System.Windows.Visibility.Collapsed;
                HeartDisplay.Visibility = System.Windows.Visibility.Visible;
                Start_Tab.IsSelected = true;
            }
        }

        private void CloseCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always true, so Close can be run in every state.
            e.CanExecute = true;
        }

        private void idleTimerTick(Object sender, EventArgs e)
        {
        }

        private void Erase_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the answer is Yes. On Yes, the status bar is redrawn with the
            // controller's current state.
            if (MessageBox.Show("Are you sure you want to erase the tag?", "Erase Verification",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                MyStatusBar.Update(IOConnections.dockController.opState);
            }
        }

        private void SelectFile_Click(object sender, RoutedEventArgs e)
        {
            // A Windows Forms dialog, used from this WPF window.
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

            // Set filter list box property 
            ofd.DefaultExt = "s19"; // Default file extension
            // Only .s19 files are listed.
            ofd.Filter = "Firmware Files(*.s19) | *.s19"; // Filter files by extension 

            // Process open file dialog box results 
            ofd.ShowDialog();


            /// make sure the user didn't just cancel the dialog window
            if (ofd.FileName == "")
                return;
            /// assign the new filename.
            IOConnections.dockController.fileName = ofd.FileName;
        }


        /// <summary>
        /// Runs once, after the window has closed, whether it was closed by the Close command or by
        /// the window's own close button.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Exit();
        }

        /// <summary>
        /// The update check runs only after the window has loaded, and only when the setting allows
        /// it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (SeaDock.Properties.Settings.Default.CheckForProgramUpdates)
                CheckForUpdate();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// GotFocus bubbles up from the tab's child elements, so this refresh also runs whenever
        /// anything inside the tab receives focus.
        /// </summary>
        private void Start_Tab_GotFocus(object sender, RoutedEventArgs e)
        {
            tagConfig.UpdateMaxLogDays();
        }

        /// <summary>
        /// The same bubbling applies here, so the packet load statistics are refreshed each time
        /// focus enters the mission tab.
        /// </summary>
        private void MissionSettingsTab_GotFocus(object sender, RoutedEventArgs e)
        {
            MissionSettings.UpdatePacketLoadStats();
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl combinations are handled. A key pressed without either Ctrl key, or a Ctrl
            // key with no case below, does nothing.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                switch (e.Key)
                {
                    case Key.D:
                        // Each shortcut calls the same menu handler as its button, with a new
                        // RoutedEventArgs and this window as the sender.
                        mainMenu.Download_Click(this, new RoutedEventArgs());
                        break;
                    case Key.S:
                        mainMenu.DownloadPartial_Click(this, new RoutedEventArgs());
                        break;
                    case Key.W:
                        mainMenu.WriteSettings_Click(this, new RoutedEventArgs());
                        break;
                    case Key.R:
                        mainMenu.ReadSettings_Click(this, new RoutedEventArgs());
                        break;
                    case Key.E:
                        mainMenu.EraseLogsBtn_Click(this, new RoutedEventArgs());
                        break;
                    case Key.L:
                        mainMenu.LoadArgosLogMenu_Click(this, new RoutedEventArgs());
                        break;
                    case Key.O:
                        mainMenu.OpenConfigLogsMenu_Click(this, new RoutedEventArgs());
                        break;
                }
            }
        }
    }
}
