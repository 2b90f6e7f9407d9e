/*
 * Shows and edits a tag's mission settings in a WPF tab, filling the controls from the tag's
 * tagConfig and writing user edits mostly into its userConfig. UpdateSafe stores the Mod and
 * queues Update on the dispatcher. Update picks UpdateMod or UpdateGeo2 by tag model, and these
 * fill dates, mission radios, transmission flags, surface and high-resolution accelerometer
 * settings and the Argos ID list. While they fill, autoUIUpdate stays true, so On_tagConfigChanged
 * keeps tagConfigChanged silent. Checked, Click and TextChanged handlers write the config,
 * recolour inputs against Mod limits and refresh the HRA and packet-load labels, while the Argos
 * ID list is rebuilt from ArgosConfig.data.Radios.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SOLLATRA.SeaTag.SeaLib.Tags.UI
{
    /// <summary>
    /// Interaction logic for MissionSettingsTab.xaml
    /// </summary>
    public partial class MissionSettingsTab : UserControl
    {

    #region Properties

    #region EventHandler
        /// <summary>
        /// Raised only through On_tagConfigChanged, and only while autoUIUpdate is false, so
        /// subscribers hear user edits and not the filling done by Update.
        /// </summary>
        public event EventHandler tagConfigChanged;
    #endregion
    #region Fields
        /// <summary>
        /// Signature of Update, so that Update can be queued on the dispatcher with a single
        /// EventArgs argument.
        /// </summary>
        public delegate void UpdateConfig(EventArgs e);
        /// <summary>
        /// Delegate to Update, built once in the constructor and handed to Dispatcher.BeginInvoke
        /// by UpdateSafe.
        /// </summary>
        UpdateConfig UpdateHandler;
        /// <summary>
        /// Delegate to updateArgosIDList, queued by updateArgosIDListSafe.
        /// </summary>
        EventHandler UpdateArgosIDListHandler;
        /// <summary>
        /// The tag being shown; null until the first UpdateSafe call stores the Mod passed as
        /// sender.
        /// </summary>
        Mod tag;
        /// <summary>
        /// True while code, not the user, is changing controls. On_tagConfigChanged then raises
        /// nothing, and the archival radio handlers keep the end date instead of resetting it.
        /// updateArgosIDList, UpdateMod and UpdateGeo2 set it, and it is cleared when they finish
        /// and again at the end of Update.
        /// </summary>
        bool autoUIUpdate;

        #endregion
    #endregion

    #region Constructor

        public MissionSettingsTab()
        {

            InitializeComponent();
            
            // This runs while tag is still null; ArchivalRadio_Checked reads the model only inside
            // its tag != null test.
            this.ArchivalRadio.IsChecked = true;
            UpdateHandler = new UpdateConfig(Update);
            
            UpdateArgosIDListHandler = new EventHandler(updateArgosIDList);

            // Fills the combo box once, so it holds the "Don't transmit" entry and the known
            // transmitters before any tag is loaded. Nothing is selected yet, so there is no
            // selection to restore.
            updateArgosIDList(this, new EventArgs());
            autoUIUpdate = false;
        }
    #endregion

    #region Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    #endregion

    #region Methods

        /// <summary>
        /// Marshals updateArgosIDList onto the control's dispatcher thread at Normal priority,
        /// passing this and e as its sender and arguments. It can therefore be called from any
        /// thread, and it returns before the list is rebuilt.
        /// </summary>
        public void updateArgosIDListSafe(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, this.UpdateArgosIDListHandler, this, e);
        }

        /// <summary>
        /// Rebuilds the Argos ID combo box: index 0 is always "Don't transmit", followed by each
        /// radio whose Hex_ID has exactly seven characters, shown in upper case. autoUIUpdate is
        /// held true throughout, so the SelectionChanged events raised by clearing and reselecting
        /// do not reach tagConfigChanged. Clearing the items also drops the green highlight that
        /// UpdateMod or UpdateGeo2 put on the tag's own entry.
        /// </summary>
        public void updateArgosIDList(object sender, EventArgs e)
        {
            autoUIUpdate = true;
            string oldSelected = ArgosIDList.SelectedItem == null ? null : ((ComboBoxItem)ArgosIDList.SelectedItem).Content.ToString();
            ArgosIDList.Items.Clear();
            ComboBoxItem newEntry = new ComboBoxItem();
            newEntry.Content = "Don't transmit";
            ArgosIDList.Items.Add(newEntry);

            foreach (Transmitter newTransmitter in ArgosConfig.data.Radios)
            {
                // Only seven-character IDs are listed: "1a2b3c4" is added as "1A2B3C4", while a
                // six-character ID is skipped.
                if (newTransmitter.Hex_ID.Length == 7 && newTransmitter.Hex_ID != "0")
                {
                    newEntry = new ComboBoxItem();
                    newEntry.Content = newTransmitter.Hex_ID.ToUpper();
                    ArgosIDList.Items.Add(newEntry);
                }
            }

            // The selection is restored by its ID; an ID the list does not hold, as the one Update
            // appends for a loaded tag, is appended again.
            int index = -1;
            // When several items share the old text, the last one wins because index is
            // overwritten on each match. With no old selection, oldSelected is null, nothing
            // matches, index stays -1 and the combo box is left without a selection.
            for (int i = 0; i < ArgosIDList.Items.Count; i++)
                if (((ComboBoxItem)ArgosIDList.Items[i]).Content.ToString() == oldSelected)
                    index = i;
            if (index < 0 && oldSelected != null)
            {
                newEntry = new ComboBoxItem();
                newEntry.Content = oldSelected;
                // Items.Add returns the new item's position, so the re-added ID is selected
                // directly.
                index = ArgosIDList.Items.Add(newEntry);
            }
            ArgosIDList.SelectedIndex = index;
            autoUIUpdate = false;
        }

        /// <summary>
        /// Every user-facing handler reports through here. The event is raised only when it has a
        /// subscriber and autoUIUpdate is false, with this control as sender.
        /// </summary>
        protected virtual void On_tagConfigChanged(EventArgs e)
        {
            if (tagConfigChanged != null && !autoUIUpdate)
                tagConfigChanged(this, e); // Call delegates
        }

        /// <summary>
        /// Entry point for showing a tag: sender must be the Mod to display, and the as cast turns
        /// anything else into null. The tag field is set at once on the calling thread, while
        /// Update runs later at Background priority. If two calls arrive before it runs, each
        /// queued Update reads whichever Mod was stored last.
        /// </summary>
        public void UpdateSafe(object sender, EventArgs e)
        {

            tag = sender as Mod;

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, this.UpdateHandler, e);
        }

        /// <summary>
        /// Chooses the fill routine by model: SMOD, SMOD_B, SMOD_C and MOD_PERC1 go to UpdateMod,
        /// SGEO2 and SGEO2B go to UpdateGeo2, and any other model changes nothing on screen.
        /// </summary>
        private void Update(EventArgs e)
        {
            switch (tag._Model)
            {
                case Tags.Tag.TagModel.SMOD:
                    UpdateMod();
                    break;
                case Tags.Tag.TagModel.SMOD_B:
                    UpdateMod();
                    break;
                case Tags.Tag.TagModel.SMOD_C:
                    UpdateMod();
                    break;
                case Tags.Tag.TagModel.SGEO2:
                    UpdateGeo2();
                    break;
                case Tags.Tag.TagModel.MOD_PERC1:
                    UpdateMod();
                    break;
                case Tags.Tag.TagModel.SGEO2B:
                    UpdateGeo2();
                    break;
                default:
                    break;
            }
            // Cleared here as well because a fill routine that stops in its catch block leaves the
            // flag true.
            autoUIUpdate = false;
        }


        /// <summary>
        /// Fills the controls for SGEO2 and SGEO2B tags from tagConfig. InitUIGeo2 runs first, so
        /// the layout and the cleared histogram and HRA statistics flags are in place before cfg is
        /// read. Setting IsChecked and SelectedIndex in code raises Checked and SelectionChanged
        /// just as user input would, which is why autoUIUpdate is set before any control is
        /// touched. Any exception ends the fill quietly, leaving the controls filled up to that
        /// point.
        /// </summary>
        private void UpdateGeo2()
        {

            InitUIGeo2();
            // alias
            Mod.ModConfig cfg = tag.tagConfig;
            autoUIUpdate = true;
            try
            {


                this.TX_DaysText.Text = cfg.TXDays.ToString();

                // mission dates and time
                DateTime start = new DateTime(Packet.start.Ticks).AddSeconds((double)cfg.MissionStart);
                // MissionStart and MissionEnd are second counts after Packet.start; a MissionEnd
                // of 3600 puts the end one hour after it. Building from the tick count alone gives
                // a DateTime with no DateTimeKind.
                DateTime end = new DateTime(Packet.start.Ticks).AddSeconds((double)cfg.MissionEnd);
                this.MissionStartCalendar.DisplayDate = start;
                this.MissionStartCalendar.SelectedDate = start;
                this.Text_hours.Text = end.Hour.ToString();
                this.Text_minutes.Text = end.Minute.ToString();
                this.Text_seconds.Text = end.Second.ToString();
                this.MissionEndCalendar.SelectedDate = end;
                end = new DateTime(end.Year, end.Month, end.Day);           //the selecte date contains a time that messes everything up
                MissionEndCalendar.DisplayDate = end;

                this.ATXREPText.Text = cfg.ATXrep.ToString();

                // Archival with a MissionStart of 0 marks a shelf mission. Otherwise, no archival
                // means real-time tracking, archival plus tracker means archival with tracking,
                // and archival alone checks ArchivalRadio without assigning MissionType. For
                // example, Archival true, Tracker false and MissionStart 5000 end with
                // ArchivalRadio checked.
                if (cfg.TXMode.Archival && cfg.MissionStart == 0)
                {
                    this.ShelfMissionRadio.IsChecked = true;
                    // The chained assignment writes the same type into userConfig and tagConfig.
                    tag.userConfig.MissionType = tag.tagConfig.MissionType = Mod.MissionTypes.Shelf;
                }
                else
                {
                    // Assigning false unchecks CurrentRadio without checking another radio, so the
                    // archival test below decides which radio ends up checked.
                    this.CurrentRadio.IsChecked = !cfg.TXMode.Archival;

                    if (this.CurrentRadio.IsChecked.Value)
                        tag.userConfig.MissionType = tag.tagConfig.MissionType = Mod.MissionTypes.RealTimeTracking;

                   

                    if (cfg.TXMode.Archival && cfg.TXMode.Tracker)
                    {
                        this.ArchivalTrackingRadio.IsChecked = true;
                        tag.userConfig.MissionType = tag.tagConfig.MissionType = Mod.MissionTypes.PSATWithRT;
                    }
                    else
                       this.ArchivalRadio.IsChecked = cfg.TXMode.Archival;
                   
                }

                // data transmission settings
                this.TX_ActivityHistCheck.IsChecked = false;

                // The TxMode byte selects an entry in one of the two Geo2 combo boxes. 0x00, 0x02
                // and 0x40 pick entries 0, 1 and 2 of Geo2RTMode, 0x23 picks entry 0 of
                // Geo2RTPSATMode, and any other value leaves both alone. The SelectionChanged
                // handlers below write tagConfig.TXMode flags without checking autoUIUpdate; only
                // their tagConfigChanged report is held back.
                switch (cfg.TxMode)
                {
                    case 0x00:
                        Geo2RTMode.SelectedIndex = 0;
                        break;
                    case 0x40:
                        Geo2RTMode.SelectedIndex = 2;
                        break;
                    case 0x02:
                        Geo2RTMode.SelectedIndex = 1;
                        break;
                    case 0x23:
                        Geo2RTPSATMode.SelectedIndex = 0;
                        break;

                    default:
                        break;
                }

                // surface detection
                this.SSD_VerticalCheck.IsChecked = ((cfg.SurfaceDetect & 0x1) == 0x1);
                // SurfaceDetect is a bit set: 0x1 drives the vertical box, 0x2 the RF box and 0x4
                // the depth box. A value of 5 checks vertical and depth and clears RF.
                this.SSD_RFCheck.IsChecked = ((cfg.SurfaceDetect & 0x2) == 0x2);
                this.SSD_DepthCheck.IsChecked = ((cfg.SurfaceDetect & 0x4) == 0x4);

                
                // data rates
   
                this.AVTXDText.Text = cfg.AVTXd.ToString();
                
                // Bit 0x1 of HighResAccelControl drives the enable box and bit 0x2 the store box.
                // A value of 2 therefore shows store checked but greyed out by the enable test
                // below.
                this.HraEnableCheckbox.IsChecked = ((cfg.HighResAccelControl & 0x1) == 0x1);
                this.HraStoreEnableCheckbox.IsChecked = ((cfg.HighResAccelControl & 0x2) == 0x2);
                this.HraCompressionTextBox.Text = cfg.HighResAccelCompression.ToString();
                // InitUIGeo2 cleared this flag before cfg was taken, so for these models the
                // statistics box ends unchecked.
                this.HraStatsEnableCheckBox.IsChecked = cfg.TXMode.TxHraGstat;



                // The three dependent HRA controls are enabled exactly when the enable box is
                // checked, the same rule HraEnableCheckbox_Click applies to user clicks.
                if (!this.HraEnableCheckbox.IsChecked.Value)
                {
                    this.HraStoreEnableCheckbox.IsEnabled = false;
                    this.HraCompressionTextBox.IsEnabled = false;
                    this.HraStatsEnableCheckBox.IsEnabled = false;
                }
                else
                {
                    this.HraStoreEnableCheckbox.IsEnabled = true;
                    this.HraCompressionTextBox.IsEnabled = true;
                    this.HraStatsEnableCheckBox.IsEnabled = true;
                }



                // The labels are recomputed from the loaded values, and UpdatePacketLoadStats
                // reads the rate label that UpdateHRAStats writes.
                UpdateHRAStats();
                UpdatePacketLoadStats();
               
                // An Argos_ID of "0" selects the "Don't transmit" entry at index 0 and marks it
                // green as the tag's stored choice. The flag is cleared here because this path
                // returns before the end of the method.
                if (tag.tagConfig.Argos_ID == "0")
                {
                    ArgosIDList.SelectedIndex = 0;
                    ((ComboBoxItem)ArgosIDList.Items[0]).Background = Brushes.Green;
                    autoUIUpdate = false;
                    return;
                }

                // Otherwise the stored ID is compared in upper case, the form in which
                // updateArgosIDList lists IDs; the first match is selected and marked green.
                for (int i = 0; i < ArgosIDList.Items.Count; i++)
                {
                    if (((ComboBoxItem)ArgosIDList.Items[i]).Content.ToString() == tag.tagConfig.Argos_ID.ToUpper())
                    {
                        ArgosIDList.SelectedIndex = i;
                        ((ComboBoxItem)ArgosIDList.Items[i]).Background = Brushes.Green;
                        autoUIUpdate = false;
                        return;
                    }

                }

                // if we end up here, we're setting a transmitter that does not exist yet in the AMC data file
                ComboBoxItem newEntry = new ComboBoxItem();
                // The stored ID is appended and selected without the green mark. A later rebuild
                // in updateArgosIDList appends it again, because it is then the selected entry.
                newEntry.Content = tag.tagConfig.Argos_ID.ToUpper();
                ArgosIDList.Items.Add(newEntry);
                ArgosIDList.SelectedIndex = ArgosIDList.Items.Count - 1;
            }
            catch (Exception err)
            {
                // The message is captured and dropped, so a failed fill shows no error and leaves
                // the remaining controls as they were; Update still clears autoUIUpdate
                // afterwards.
                string geoUI = err.Message;
            }
        }




        /// <summary>
        /// Lays the tab out for SGEO2 and SGEO2B tags: Geo2Options is shown and most MOD panels are
        /// hidden. It also clears the activity histogram, depth histogram and HRA statistics flags
        /// in tagConfig and checks TX_SameAsArchival.
        /// </summary>
        private void InitUIGeo2()
        {

            // Set to Collapsed here but to Hidden again further down. Hidden is the state that
            // stays, so the group keeps its layout space.
            this.ArgosTransmissionLoadGroup.Visibility = Visibility.Collapsed;
            this.CrushDepthPanel.Visibility = Visibility.Hidden;
            this.CDRTextPanel.Visibility = Visibility.Hidden;
            this.CDRCheckPanel.Visibility = Visibility.Hidden;
            this.HighResAccelGroupBox.Visibility = Visibility.Hidden;
            this.TX_DepthHistCheck.Visibility = Visibility.Hidden;
            this.HraStatsEnableCheckBox.Visibility = Visibility.Hidden;
            this.TX_SensorCheck.Visibility = Visibility.Hidden;
            this.PTLoopsPanel.Visibility = Visibility.Hidden;
            this.PTDaysPanel.Visibility = Visibility.Hidden;
            this.SSD_VerticalCheck.Visibility = Visibility.Hidden;
            this.SSD_DepthCheck.Visibility = Visibility.Hidden;
            this.TransmitCurrentPanel.Visibility = Visibility.Hidden;
            this.Geo2Options.Visibility = Visibility.Visible;
            this.PriorityPacketSelection.Visibility = Visibility.Hidden;

            tag.tagConfig.TXMode.TxHistActivity = false;
            tag.tagConfig.TXMode.TxHistDepth = false;
            tag.tagConfig.TXMode.TxHraGstat = false;
            
            this.ArgosTransmissionLoadGroup.Visibility = Visibility.Hidden;
            this.TX_PosOnlyCheck.Visibility = Visibility.Hidden;
            this.TX_SameAsArchival.IsChecked = true;
            
        }

        /// <summary>
        /// Fills the controls for SMOD, SMOD_B, SMOD_C and MOD_PERC1 tags, following the same steps
        /// as UpdateGeo2 plus CDR days, PT loops and days, and the transmission check boxes.
        /// InitUIMod runs before the fill and again on every exit: at both early returns and after
        /// the try block, including after a caught exception. These repeat calls are needed because
        /// its layout depends on whether ShelfMissionRadio ended up checked.
        /// </summary>
        private void UpdateMod()
        {
            InitUIMod();
            Mod.ModConfig cfg = tag.tagConfig;
            autoUIUpdate = true;
            try
            {

                this.TX_DaysText.Text = cfg.TXDays.ToString();

                // mission dates and time

                DateTime start = new DateTime(Packet.start.Ticks).AddSeconds((double)cfg.MissionStart);
                DateTime end = new DateTime(Packet.start.Ticks).AddSeconds((double)cfg.MissionEnd);

                this.MissionStartCalendar.DisplayDate = start;
                this.MissionStartCalendar.SelectedDate = start;
                this.Text_hours.Text = end.Hour.ToString();
                this.Text_minutes.Text = end.Minute.ToString();
                this.Text_seconds.Text = end.Second.ToString();
                this.MissionEndCalendar.SelectedDate = end;
                end = new DateTime(end.Year, end.Month, end.Day);           //the selecte date contains a time that messes everything up
                MissionEndCalendar.DisplayDate = end; 

                // release parameters

                this.CDR_DaysText.Text = cfg.CDRDays.ToString();

                // A CDRDays of 0 unchecks CDR_EnableCheckbox and disables the days field, the
                // state CDR_EnableCheckbox_Click produces when unchecked. Any other value, say 30,
                // checks and enables both.
                if (cfg.CDRDays != 0)
                {
                    this.CDR_EnableCheckbox.IsChecked = true;
                    this.CDR_DaysText.IsEnabled = true;
                }
                else
                {
                    this.CDR_EnableCheckbox.IsChecked = false;
                    this.CDR_DaysText.IsEnabled = false;
                }

                this.ATXREPText.Text = cfg.ATXrep.ToString();

              
                // SMOD_B and SMOD_C decide by the tracker and archival flags alone: tracker only
                // is real-time tracking, both is archival with tracking, and every other
                // combination, archival alone included, is a shelf mission. SMOD and MOD_PERC1 use
                // the UpdateGeo2 rule, where only a MissionStart of 0 makes an archival tag a
                // shelf mission. For example, Archival true, Tracker false and MissionStart 5000
                // give Shelf on SMOD_B but ArchivalRadio on SMOD.
                if( tag._Model == Tags.Tag.TagModel.SMOD_B || tag._Model == Tags.Tag.TagModel.SMOD_C)
                {
                    if (cfg.TXMode.Tracker && !cfg.TXMode.Archival)
                    {
                        this.CurrentRadio.IsChecked = true;
                        tag.userConfig.MissionType = tag.tagConfig.MissionType = Mod.MissionTypes.RealTimeTracking;
                    }
                    else if (cfg.TXMode.Tracker && cfg.TXMode.Archival)
                    {
                        this.ArchivalTrackingRadio.IsChecked = true;
                        tag.userConfig.MissionType = tag.tagConfig.MissionType = Mod.MissionTypes.PSATWithRT;
                    }
                    else
                    {
                        this.ShelfMissionRadio.IsChecked = true;
                        tag.userConfig.MissionType = tag.tagConfig.MissionType = Mod.MissionTypes.Shelf;
                    }
                }
                else
                {
            
                    if (cfg.TXMode.Archival && cfg.MissionStart == 0)
                    {
                        this.ShelfMissionRadio.IsChecked = true;
                        tag.userConfig.MissionType = tag.tagConfig.MissionType = Mod.MissionTypes.Shelf;
                    }
                    else
                    {
                        this.CurrentRadio.IsChecked = !cfg.TXMode.Archival;

                        if (this.CurrentRadio.IsChecked.Value)
                            tag.userConfig.MissionType = tag.tagConfig.MissionType = Mod.MissionTypes.RealTimeTracking;
                        

                        if (cfg.TXMode.Archival && cfg.TXMode.Tracker)
                        {
                            this.ArchivalTrackingRadio.IsChecked = true;
                            tag.userConfig.MissionType = tag.tagConfig.MissionType = Mod.MissionTypes.PSATWithRT;
                        }
                        else
                            this.ArchivalRadio.IsChecked = cfg.TXMode.Archival;


                    }

                }

                // data transmission settings
                this.TX_SummaryCheck.IsChecked = cfg.TXMode.TxDaily;
                this.TX_ActivityHistCheck.IsChecked = false;
                this.TX_DepthHistCheck.IsChecked = cfg.TXMode.TxHistDepth;
                this.TX_SensorCheck.IsChecked = cfg.TXMode.TxSensor;
                this.TX_PosOnlyCheck.IsChecked = cfg.TXMode.TXPosOnly;
                // The two boxes are set as opposites from TXPosOnly: true checks position-only and
                // clears same-as-archival.
                this.TX_SameAsArchival.IsChecked = !cfg.TXMode.TXPosOnly;

                // surface detection
                this.SSD_VerticalCheck.IsChecked = ((cfg.SurfaceDetect & 0x1) == 0x1);
                this.SSD_RFCheck.IsChecked = ((cfg.SurfaceDetect & 0x2) == 0x2);
                this.SSD_DepthCheck.IsChecked = ((cfg.SurfaceDetect & 0x4) == 0x4);
                               
                //transmission timing
                this.AVTXDText.Text = cfg.AVTXd.ToString();
                this.PTLoopsText.Text = cfg.PT_Loops.ToString();
                this.PTDaysText.Text = cfg.PT_Days.ToString();

                // data rates
                this.HraEnableCheckbox.IsChecked = ((cfg.HighResAccelControl & 0x1) == 0x1);
                this.HraStoreEnableCheckbox.IsChecked = ((cfg.HighResAccelControl & 0x2) == 0x2);
                this.HraCompressionTextBox.Text = cfg.HighResAccelCompression.ToString();
                this.HraStatsEnableCheckBox.IsChecked = cfg.TXMode.TxHraGstat;



                if (!this.HraEnableCheckbox.IsChecked.Value)
                {
                    this.HraStoreEnableCheckbox.IsEnabled = false;
                    this.HraCompressionTextBox.IsEnabled = false;
                    this.HraStatsEnableCheckBox.IsEnabled = false;
                }
                else
                {
                    this.HraStoreEnableCheckbox.IsEnabled = true;
                    this.HraCompressionTextBox.IsEnabled = true;
                    this.HraStatsEnableCheckBox.IsEnabled = true;
                }
              

                UpdateHRAStats();
                UpdatePacketLoadStats();



                // Same as in UpdateGeo2, except that InitUIMod runs before each early return,
                // because these returns skip the call at the end of the method.
                if (tag.tagConfig.Argos_ID == "0")
                {
                    ArgosIDList.SelectedIndex = 0;
                    ((ComboBoxItem)ArgosIDList.Items[0]).Background = Brushes.Green;
                    autoUIUpdate = false;
                    InitUIMod();
                    return;
                }

                for (int i = 0; i < ArgosIDList.Items.Count; i++)
                {
                    if (((ComboBoxItem)ArgosIDList.Items[i]).Content.ToString() == tag.tagConfig.Argos_ID.ToUpper())
                    {
                        ArgosIDList.SelectedIndex = i;
                        ((ComboBoxItem)ArgosIDList.Items[i]).Background = Brushes.Green;
                        autoUIUpdate = false;
                        InitUIMod();
                        return;
                    }

                }

                // if we end up here, we're setting a transmitter that does not exist yet in the AMC data file
                ComboBoxItem newEntry = new ComboBoxItem();
                newEntry.Content = tag.tagConfig.Argos_ID.ToUpper();
                ArgosIDList.Items.Add(newEntry);
                ArgosIDList.SelectedIndex = ArgosIDList.Items.Count - 1;
            }
            catch (Exception err)
            {
                string modUI = err.Message;
            }

            // Reached after the appended-ID path and after a caught exception, so the layout
            // matches the radios whichever way the fill ended.
            InitUIMod();
        }

        /// <summary>
        /// Sets visibility for MOD models. MOD_PERC1 disables the real-time and shelf radios and
        /// hides the MOD panels; ArchivalRadio and ArchivalTrackingRadio are not touched. Other
        /// models get both radios enabled and, unless ShelfMissionRadio is checked, every MOD panel
        /// shown. When it is checked, nothing is shown or hidden here, so the panels stay as
        /// earlier handlers left them; an IsChecked of null counts as unchecked.
        /// </summary>
        private void InitUIMod()
        {

            if (tag._Model == Tags.Tag.TagModel.MOD_PERC1)
            {
                this.CurrentRadio.IsEnabled = false;
                this.ShelfMissionRadio.IsEnabled = false;
                this.CrushDepthPanel.Visibility = Visibility.Hidden;
                this.CDRTextPanel.Visibility = Visibility.Hidden;
                this.CDRCheckPanel.Visibility = Visibility.Hidden;
                this.HighResAccelGroupBox.Visibility = Visibility.Hidden;
                this.TX_DepthHistCheck.Visibility = Visibility.Visible;
                this.HraStatsEnableCheckBox.Visibility = Visibility.Hidden;
                this.TX_SensorCheck.Visibility = Visibility.Hidden;
                this.PTLoopsPanel.Visibility = Visibility.Hidden;
                this.PTDaysPanel.Visibility = Visibility.Hidden;
                this.SSD_VerticalCheck.Visibility = Visibility.Hidden;
                this.SSD_DepthCheck.Visibility = Visibility.Hidden;
                this.TransmitCurrentPanel.Visibility = Visibility.Hidden;
                this.ArgosTransmissionLoadGroup.Visibility = Visibility.Hidden;
                this.PriorityTxTimingGroup.Visibility = Visibility.Hidden;
            }
            else
            {
                this.CurrentRadio.IsEnabled = true;
                this.ShelfMissionRadio.IsEnabled = true;
                if (this.ShelfMissionRadio.IsChecked == null || (!this.ShelfMissionRadio.IsChecked.Value))
                {
                    this.CrushDepthPanel.Visibility = Visibility.Visible;
                    this.CDRTextPanel.Visibility = Visibility.Visible;
                    this.CDRCheckPanel.Visibility = Visibility.Visible;
                    this.HighResAccelGroupBox.Visibility = Visibility.Visible;
                    this.TX_DepthHistCheck.Visibility = Visibility.Visible;
                    this.HraStatsEnableCheckBox.Visibility = Visibility.Visible;
                    this.TX_SensorCheck.Visibility = Visibility.Visible;
                    this.PTLoopsPanel.Visibility = Visibility.Visible;
                    this.PTDaysPanel.Visibility = Visibility.Visible;
                    this.SSD_VerticalCheck.Visibility = Visibility.Visible;
                    this.SSD_DepthCheck.Visibility = Visibility.Visible;
                    this.TransmitCurrentPanel.Visibility = Visibility.Visible;
                    this.ArgosTransmissionLoadGroup.Visibility = Visibility.Visible;
                    this.PriorityTxTimingGroup.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Checking ArchivalTrackingRadio first lets its handler set the mission type and layout.
        /// SetDefaults runs afterwards, so its two-month end date replaces the 30-day one the
        /// handler sets.
        /// </summary>
        private void DefaultsButton_Click(object sender, RoutedEventArgs e)
        {
            this.ArchivalTrackingRadio.IsChecked = true;
            SetDefaults();
        }

        /// <summary>
        /// Loads the Mod default constants into the controls and raises tagConfigChanged once at
        /// the end. Setting IsChecked in code raises no Click event, so the HRA click handlers do
        /// not run and the HighResAccelControl bits in userConfig keep their values; only the
        /// controls change.
        /// </summary>
        private void SetDefaults()
        {

            this.TX_ActivityHistCheck.IsChecked = false;
            this.TX_DepthHistCheck.IsChecked = false;
            this.TX_SensorCheck.IsChecked = false;
            this.TX_SummaryCheck.IsChecked = true;
            this.TX_DaysText.Text = Mod.TX_DAYS_DEFAULT.ToString();
            this.ATXREPText.Text = Mod.TX_REP_DEFAULT.ToString();
            this.AVTXDText.Text = Mod.TX_CURRENT_DEFAULT.ToString();
            this.TX_PosOnlyCheck.IsChecked = true;
            this.SSD_VerticalCheck.IsChecked = false;
            this.SSD_DepthCheck.IsChecked = false;
            this.SSD_RFCheck.IsChecked = false;
            // Both dates are whole days; the end falls two calendar months after today.
            this.MissionStartCalendar.SelectedDate = DateTime.Today;
            this.MissionEndCalendar.SelectedDate = DateTime.Today.AddMonths(2);
            this.CDR_DaysText.Text = Mod.CDR_DAYS_DEFAULT.ToString();
            this.CDR_EnableCheckbox.IsChecked = true;
            this.CDR_DaysText.IsEnabled = true;
            this.PTLoopsText.Text = Mod.PT_LOOPS_DEFAULT.ToString();
            this.PTDaysText.Text = Mod.PT_DAYS_DEFAULT.ToString();
            this.HraEnableCheckbox.IsChecked = false;
            this.HraStatsEnableCheckBox.IsEnabled = false;
            this.HraCompressionTextBox.IsEnabled = false;

            UpdatePacketLoadStats();
            UpdateHRAStats();
            On_tagConfigChanged(EventArgs.Empty);

        }

        /// <summary>
        /// Derives the HRA rate label from basicConfig.Srate and shows the time per compressed
        /// point. Srate 1 gives 0.08, 2 gives 0.16, 3 to 6 give 0.32, 7 to 16 give 0.64, 17 to 32
        /// give 1.28, 33 to 64 give 2.56, 65 to 128 give 5, 129 and up give 10, and 0 or less gives
        /// 0. The rate times the compression text, truncated to whole seconds, is shown as minutes
        /// and seconds: Srate 10 with compression 100 gives 0.64 × 100 = 64 s, shown as "01:04".
        /// </summary>
        private void UpdateHRAStats()
        {

            
            try
            {
                int rate = tag.basicConfig.Srate;
                double hrx = 0;
                int compression = 0;

                if (rate == 1)
                    hrx = 0.08;

                else if (rate == 2)
                    hrx = 0.16;

                else if (rate >= 3 && rate <= 6)
                    hrx = 0.32;

                else if (rate >= 7 && rate <= 16)
                    hrx = 0.64;

                else if (rate >= 17 && rate <= 32)
                    hrx = 1.28;

                else if (rate >= 33 && rate <= 64)
                    hrx = 2.56;

                else if (rate >= 65 && rate <= 128)
                    hrx = 5d;

                else if (rate >= 129)
                    hrx = 10d;

                else
                    hrx = 0;

                // Written with two decimals. UpdatePacketLoadStats parses this label back as its
                // rate, so the format must stay readable by Double.TryParse.
                HraMeasurementRateText.Content = hrx.ToString("F2");

                // Text that does not parse leaves compression at 0, and the time then reads
                // "00:00".
                Int32.TryParse(this.HraCompressionTextBox.Text, out compression);

                // The cast truncates: 0.08 × 7 = 0.56 becomes 0 seconds.
                TimeSpan time = new TimeSpan(0, 0, (int)(hrx * compression));

                HraTimePerPointText.Content = "";

                string leader;
                //to keep the mm:ss format, need to pad with 0
                if (time.Minutes >= 10)
                    leader = time.Minutes.ToString();
                else
                    leader = "0" + time.Minutes;
                string leader2;
                if (time.Seconds >= 10)
                    leader2 = time.Seconds.ToString();
                else
                    leader2 = "0" + time.Seconds;


                HraTimePerPointText.Content = leader + ":" + leader2;
            }
            catch (Exception err)
            {
                string err1 = err.Message;
            }
        }

        /// <summary>
        /// Estimates packets per day for two labels. The total adds every term enabled in
        /// userConfig.TXMode: HRA statistics, sensor, depth histogram, activity histogram and
        /// daily. The priority figure is the same sum without the sensor term. UpdateHRAStats is
        /// called first because the HRA rate is read back from its label rather than recomputed,
        /// and any exception leaves both labels at their previous values.
        /// </summary>
        public void UpdatePacketLoadStats()
        {

            UpdateHRAStats();
            

            try
            {                


                double packetsPerDayTotal = 0;
                double packetsPerDayHigh = 0;

                double hraRate;
                // A label that does not parse leaves hraRate at 0, which skips both HRA terms
                // below.
                Double.TryParse((string)HraMeasurementRateText.Content, out hraRate);


                if (tag.userConfig.TXMode.TxHraGstat && hraRate > 0)
                    packetsPerDayTotal += (86400.0d / ((hraRate ) * tag.userConfig.HighResAccelCompression * 24d) );

                if (tag.userConfig.TXMode.TxSensor && tag.basicConfigUser.Srate > 0)
                    packetsPerDayTotal += 86400 / tag.basicConfigUser.Srate;

                if (tag.userConfig.TXMode.TxHistDepth)
                    packetsPerDayTotal += 86400 / tag.userConfig.HistDuration;

                if (tag.userConfig.TXMode.TxHistActivity)
                    packetsPerDayTotal += 86400 / tag.userConfig.HistDuration;

                // The daily summary counts as one packet.
                if (tag.userConfig.TXMode.TxDaily)
                    packetsPerDayTotal += 1;



                // The priority sum repeats every term of the total except the sensor one.
                if (tag.userConfig.TXMode.TxHraGstat && hraRate > 0)
                    packetsPerDayHigh += (86400.0d / ((hraRate ) * tag.userConfig.HighResAccelCompression * 24d));

                if (tag.userConfig.TXMode.TxHistDepth)
                    packetsPerDayHigh += 86400 / tag.userConfig.HistDuration;

                if (tag.userConfig.TXMode.TxHistActivity)
                    packetsPerDayHigh += 86400 / tag.userConfig.HistDuration;

                if (tag.userConfig.TXMode.TxDaily)
                    packetsPerDayHigh += 1;





                // A 56.25 HRA term plus the daily packet shows as "57.25".
                ArgosTotalLoadText.Content = packetsPerDayTotal.ToString("F2");
                ArgosPriorityLoadText.Content = packetsPerDayHigh.ToString("F2");



            }
            catch (Exception err)
            {
                string err1 = err.Message;
            }


        }

    #endregion

    #region UIEvent Methods

        /// <summary>
        /// Real-time tracking: records the type in userConfig, hides the date and release groups
        /// and overwrites the end calendar with the fixed date below, without checking
        /// autoUIUpdate. SMOD models then show the HRA and load groups, and MOD_PERC1 hides nearly
        /// everything. SGEO2 models show Geo2RTMode with no selection, and any other model shows
        /// the HRA and load groups.
        /// </summary>
        private void CurrentRadio_Checked(object sender, RoutedEventArgs e)
        {
            tag.userConfig.MissionType = Mod.MissionTypes.RealTimeTracking;

            this.MissionStartBox.Visibility = Visibility.Hidden;
            this.MissionEndBox.Visibility =Visibility.Hidden;
            this.ReleaseOptionsGroupBox.Visibility = Visibility.Hidden;
            this.DatesBox.Visibility = Visibility.Collapsed;
            this.MissionEndCalendar.SelectedDate = new DateTime(2000, 1, 1);
            this.DataTransmissionBox.Visibility = Visibility.Visible;
            this.DataPacketsBox.Visibility = Visibility.Visible;
            this.TransmitSettingsBox.Visibility = Visibility.Visible;
            this.PTLoopsPanel.Visibility = Visibility.Hidden;
            this.PTDaysPanel.Visibility = Visibility.Hidden;

			if (tag._Model == Tags.Tag.TagModel.SMOD || tag._Model == Tags.Tag.TagModel.SMOD_B || tag._Model == Tags.Tag.TagModel.SMOD_C)
			{
                this.HighResAccelGroupBox.Visibility = Visibility.Visible;
                this.ArgosTransmissionLoadGroup.Visibility = Visibility.Visible;
                this.PriorityTxTimingGroup.Visibility = Visibility.Hidden;
                this.Geo2Options.Visibility = Visibility.Hidden;
                this.Geo2RTMode.Visibility = Visibility.Hidden;
                // An index of -1 clears the choice; Geo2RTMode_SelectionChanged reaches its
                // default branch for -1, so no flags change.
                this.Geo2RTMode.SelectedIndex = -1;
                this.Geo2RTPSATMode.Visibility = Visibility.Hidden;
			}

            else if(tag._Model == Tags.Tag.TagModel.MOD_PERC1)
            {
                this.PTLoopsPanel.Visibility = Visibility.Hidden;
                this.PTDaysPanel.Visibility = Visibility.Hidden;
                this.HighResAccelGroupBox.Visibility = Visibility.Hidden;
                this.ArgosTransmissionLoadGroup.Visibility = Visibility.Hidden;
                this.RTTransmissionMode.Visibility = Visibility.Hidden;
                this.Geo2Options.Visibility = Visibility.Hidden;
                this.Geo2RTMode.Visibility = Visibility.Hidden;
                this.Geo2RTMode.SelectedIndex = -1;
                this.Geo2RTPSATMode.Visibility = Visibility.Hidden;
                this.PriorityTxTimingGroup.Visibility = Visibility.Hidden;
                this.MissionStartBox.Visibility = Visibility.Hidden;
                // MOD_PERC1 hides the start box and sets the start to the current moment, time of
                // day included.
                this.MissionStartCalendar.SelectedDate = DateTime.Now;
            }
            else if (tag._Model == Tags.Tag.TagModel.SGEO2 || tag._Model == Tags.Tag.TagModel.SGEO2B)
            {
                this.PTLoopsPanel.Visibility = Visibility.Visible;
                this.PTDaysPanel.Visibility = Visibility.Visible;
                this.ArgosTransmissionLoadGroup.Visibility = Visibility.Hidden;
                this.HighResAccelGroupBox.Visibility = Visibility.Hidden;
                this.PriorityPacketSelection.Visibility = Visibility.Hidden;
                this.RTTransmissionMode.Visibility = Visibility.Hidden;
                this.PriorityTxTimingGroup.Visibility = Visibility.Hidden;
                this.Geo2Options.Visibility = Visibility.Visible;
                this.Geo2RTMode.Visibility = Visibility.Visible;
                this.Geo2RTMode.SelectedIndex = -1;
                this.Geo2RTPSATMode.Visibility = Visibility.Hidden;
            }
            else
            {
                this.HighResAccelGroupBox.Visibility = Visibility.Visible;
                this.ArgosTransmissionLoadGroup.Visibility = Visibility.Visible;
            }

            On_tagConfigChanged(EventArgs.Empty);
        }


        /// <summary>
        /// Archival mission layout. It leaves userConfig.MissionType as it is and runs its
        /// model-specific part only when tag is set, which is not yet the case when the constructor
        /// checks ArchivalRadio.
        /// </summary>
        private void ArchivalRadio_Checked(object sender, RoutedEventArgs e)
        {

            DateTime dateval = this.MissionStartCalendar.DisplayDate;

            // Only the year is compared, so any start display date within 1970 is replaced by
            // tomorrow in both DisplayDate and SelectedDate.
            if (dateval.Year == 1970)
                MissionStartCalendar.SelectedDate = MissionStartCalendar.DisplayDate = DateTime.Now.AddDays(1);

            this.MissionStartBox.Visibility = Visibility.Visible;
            this.MissionEndBox.Visibility = Visibility.Visible;
            this.ReleaseOptionsGroupBox.Visibility = Visibility.Visible;
            this.DatesBox.Visibility = Visibility.Visible;
            // Checking archival resets the end date to 30 days from today, except while Update
            // shows a loaded tag's own end date.
            if (!autoUIUpdate)
                this.MissionEndCalendar.SelectedDate = DateTime.Today + new TimeSpan(30, 0, 0, 0);
            this.DataTransmissionBox.Visibility = Visibility.Visible;
            this.DataPacketsBox.Visibility = Visibility.Visible;
            this.TransmitSettingsBox.Visibility = Visibility.Visible;
            this.PTLoopsPanel.Visibility = Visibility.Visible;
            this.PTDaysPanel.Visibility = Visibility.Visible;

            if (tag != null)
            {
                if (tag._Model == Tags.Tag.TagModel.SMOD || tag._Model == Tags.Tag.TagModel.SMOD_B || tag._Model == Tags.Tag.TagModel.SMOD_C)
                {
                    this.HighResAccelGroupBox.Visibility = Visibility.Visible;
                    this.ArgosTransmissionLoadGroup.Visibility = Visibility.Visible;
                    this.PriorityTxTimingGroup.Visibility = Visibility.Visible;
                    this.Geo2Options.Visibility = Visibility.Hidden;
                    this.Geo2RTMode.Visibility = Visibility.Hidden;
                    this.Geo2RTMode.SelectedIndex = -1;
                    this.Geo2RTPSATMode.Visibility = Visibility.Hidden;
                }
                else if (tag._Model == Tags.Tag.TagModel.MOD_PERC1)
                {
                    this.PTLoopsPanel.Visibility = Visibility.Hidden;
                    this.PTDaysPanel.Visibility = Visibility.Hidden;
                    this.HighResAccelGroupBox.Visibility = Visibility.Hidden;
                    this.ArgosTransmissionLoadGroup.Visibility = Visibility.Hidden;
                    this.RTTransmissionMode.Visibility = Visibility.Hidden;
                    this.Geo2Options.Visibility = Visibility.Hidden;
                    this.Geo2RTMode.Visibility = Visibility.Hidden;
                    this.Geo2RTMode.SelectedIndex = -1;
                    this.Geo2RTPSATMode.Visibility = Visibility.Hidden;
                    this.PriorityTxTimingGroup.Visibility = Visibility.Hidden;
                    this.MissionStartBox.Visibility = Visibility.Hidden;
                    this.MissionStartCalendar.SelectedDate = DateTime.Now;
                }
                else if (tag._Model == Tags.Tag.TagModel.SGEO2 || tag._Model == Tags.Tag.TagModel.SGEO2B)
                {

                    this.PriorityTxTimingGroup.Visibility = Visibility.Visible;
                    this.ArgosTransmissionLoadGroup.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.HighResAccelGroupBox.Visibility = Visibility.Visible;
                    this.ArgosTransmissionLoadGroup.Visibility = Visibility.Visible;
                }
            }


            On_tagConfigChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Archival-with-tracking layout. SMOD models get the Geo2 controls hidden and the MOD
        /// groups shown, and MOD_PERC1 hides almost everything, including the data transmission
        /// boxes. SGEO2 models show Geo2RTPSATMode with no selection, and SGEO, GEO and GEO_B hide
        /// the HRA, load, PT and real-time mode controls.
        /// </summary>
        private void ArchivalTrackingRadio_Checked(object sender, RoutedEventArgs e)
        {
            tag.userConfig.MissionType = Mod.MissionTypes.PSATWithRT;
            
            DateTime dateval = this.MissionStartCalendar.DisplayDate;

            // We want UTC ALWAYS
            if (dateval.Year == 1970)
            {
                // MissionStart becomes the seconds from Packet.start to this moment one day
                // earlier, converted to UTC, with the cast truncating the fraction. The calendar
                // shows the same moment in local time.
                tag.userConfig.MissionStart = (long)(DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0)).ToUniversalTime() - Packet.start).TotalSeconds;
                MissionStartCalendar.SelectedDate = MissionStartCalendar.DisplayDate = DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0));
            }
            this.MissionStartBox.Visibility = Visibility.Visible;
            this.MissionEndBox.Visibility = Visibility.Visible;
            this.ReleaseOptionsGroupBox.Visibility = Visibility.Visible;
            this.DatesBox.Visibility = Visibility.Visible;
            // The end date is reset to 30 days from today, as in the archival handler.
            if (!autoUIUpdate)
                this.MissionEndCalendar.SelectedDate = DateTime.Today + new TimeSpan(30, 0, 0, 0);

            this.DataTransmissionBox.Visibility = Visibility.Visible;
            this.DataPacketsBox.Visibility = Visibility.Visible;
            this.TransmitSettingsBox.Visibility = Visibility.Visible;

            if (tag._Model == Tags.Tag.TagModel.SMOD || tag._Model == Tags.Tag.TagModel.SMOD_B || tag._Model == Tags.Tag.TagModel.SMOD_C)
            {
                this.PTLoopsPanel.Visibility = Visibility.Visible;
                this.PTDaysPanel.Visibility = Visibility.Visible;
                this.HighResAccelGroupBox.Visibility = Visibility.Visible;
                this.ArgosTransmissionLoadGroup.Visibility = Visibility.Visible;
                this.RTTransmissionMode.Visibility = Visibility.Visible;
                this.Geo2Options.Visibility = Visibility.Hidden;
                this.Geo2RTMode.Visibility = Visibility.Hidden;
                this.Geo2RTMode.SelectedIndex = -1;
                this.Geo2RTPSATMode.Visibility = Visibility.Hidden;
                this.PriorityTxTimingGroup.Visibility = Visibility.Visible;
            }
            else if (tag._Model == Tags.Tag.TagModel.MOD_PERC1)
            {
                this.DataTransmissionBox.Visibility = Visibility.Hidden;
                this.DataPacketsBox.Visibility = Visibility.Hidden;
                this.ReleaseOptionsGroupBox.Visibility = Visibility.Hidden;
                this.PTLoopsPanel.Visibility = Visibility.Hidden;
                this.PTDaysPanel.Visibility = Visibility.Hidden;
                this.HighResAccelGroupBox.Visibility = Visibility.Hidden;
                this.ArgosTransmissionLoadGroup.Visibility = Visibility.Hidden;
                this.RTTransmissionMode.Visibility = Visibility.Hidden;
                this.Geo2Options.Visibility = Visibility.Hidden;
                this.Geo2RTMode.Visibility = Visibility.Hidden;
                this.Geo2RTMode.SelectedIndex = -1;
                this.Geo2RTPSATMode.Visibility = Visibility.Hidden;
                this.PriorityTxTimingGroup.Visibility = Visibility.Hidden;
                this.MissionStartBox.Visibility = Visibility.Hidden;
                this.MissionStartCalendar.SelectedDate = DateTime.Now;
            }
            else if (tag._Model == Tags.Tag.TagModel.SGEO2 || tag._Model == Tags.Tag.TagModel.SGEO2B)
            {
                this.PTLoopsPanel.Visibility = Visibility.Visible;
                this.PTDaysPanel.Visibility = Visibility.Visible;
                this.ArgosTransmissionLoadGroup.Visibility = Visibility.Hidden;
                this.HighResAccelGroupBox.Visibility = Visibility.Hidden;
                this.PriorityPacketSelection.Visibility = Visibility.Hidden;
                this.Geo2Options.Visibility = Visibility.Visible;
                this.Geo2RTMode.Visibility = Visibility.Hidden;
                this.Geo2RTPSATMode.Visibility = Visibility.Visible;
                this.RTTransmissionMode.Visibility = Visibility.Visible;
                this.Geo2RTPSATMode.SelectedIndex = -1;
            }
            else if (tag._Model == Tags.Tag.TagModel.SGEO || tag._Model == Tags.Tag.TagModel.GEO || tag._Model == Tags.Tag.TagModel.GEO_B)
            {
                this.HighResAccelGroupBox.Visibility = Visibility.Hidden;
                this.ArgosTransmissionLoadGroup.Visibility = Visibility.Hidden;
                this.PTLoopsPanel.Visibility = Visibility.Hidden;
                this.PTDaysPanel.Visibility = Visibility.Hidden;
                this.RTTransmissionMode.Visibility = Visibility.Hidden;
                
            }

            On_tagConfigChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Shelf mission: hides the date, release, transmission and HRA groups and writes
        /// MissionType Shelf, MissionStart 0 and Archival false into userConfig. DataPacketsBox and
        /// TransmitSettingsBox keep whatever visibility they had.
        /// </summary>
        private void ShelfMissionRadio_Checked(object sender, RoutedEventArgs e)
        {
            this.MissionStartBox.Visibility = Visibility.Hidden;
            this.MissionEndBox.Visibility = Visibility.Hidden;
            this.ReleaseOptionsGroupBox.Visibility = Visibility.Hidden;
            this.DatesBox.Visibility = Visibility.Hidden;
            this.DataTransmissionBox.Visibility = Visibility.Hidden;
            this.HighResAccelGroupBox.Visibility = Visibility.Hidden;
            this.ArgosTransmissionLoadGroup.Visibility =Visibility.Hidden;

            tag.userConfig.MissionType = Mod.MissionTypes.Shelf;
            tag.userConfig.MissionStart = 0;
            tag.userConfig.TXMode.Archival = false;

            On_tagConfigChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Changes layout only: the tag's configuration is not touched and tagConfigChanged is not
        /// raised.
        /// </summary>
        private void TestMissionRadio_Checked(object sender, RoutedEventArgs e)
        {
            this.MissionStartBox.Visibility =Visibility.Hidden;
            this.MissionEndBox.Visibility = Visibility.Hidden;
            this.ReleaseOptionsGroupBox.Visibility =Visibility.Hidden;
            this.DatesBox.Visibility = Visibility.Hidden;
            this.DataTransmissionBox.Visibility = Visibility.Visible;
            this.DataPacketsBox.Visibility = Visibility.Hidden;
            this.TransmitSettingsBox.Visibility = Visibility.Hidden;
            this.HighResAccelGroupBox.Visibility = Visibility.Visible;
            this.ArgosTransmissionLoadGroup.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shared handler for routed events; it reports the change and then refreshes both
        /// statistic labels. The overload below does the same for TextChanged.
        /// </summary>
        private void UI_Changed(object sender, RoutedEventArgs e)
        {


            On_tagConfigChanged(EventArgs.Empty);
            UpdateHRAStats();
            UpdatePacketLoadStats();

        }

        private void UI_Changed(object sender, TextChangedEventArgs e)
        {

            On_tagConfigChanged(EventArgs.Empty);
            UpdateHRAStats();
            UpdatePacketLoadStats();
        }

        /// <summary>
        /// Only reports; the selected date is not copied into userConfig here.
        /// </summary>
        private void MissionStartCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            On_tagConfigChanged(EventArgs.Empty);

        }

        private void MissionEndCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            On_tagConfigChanged(EventArgs.Empty);
        }

        /// <summary>
        /// This also fires while updateArgosIDList rebuilds the list, where autoUIUpdate keeps it
        /// silent.
        /// </summary>
        private void ArgosIDList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            On_tagConfigChanged(EventArgs.Empty);

        }

        /// <summary>
        /// Once ID0 holds any text, further key presses are marked handled, which holds typing to
        /// one character.
        /// </summary>
        private void ID0_KeyDown(object sender, KeyEventArgs e)
        {
            if (ID0.Text.Length > 0)
                e.Handled = true;

        }

        /// <summary>
        /// The box is taken from sender, so one handler can serve several boxes; at two characters
        /// or more, further keys are marked handled.
        /// </summary>
        private void ID1_KeyDown(object sender, KeyEventArgs e)
        {

            TextBox keyTextbox = sender as TextBox;

            if (keyTextbox.Text.Length > 1)
                e.Handled = true;
        }


        /// <summary>
        /// GotFocus bubbles, so focus entering any control inside the group box rebuilds the Argos
        /// list and picks up radios added to ArgosConfig since the last rebuild.
        /// </summary>
        private void GroupBox_GotFocus(object sender, RoutedEventArgs e)
        {
             updateArgosIDList(this, new EventArgs());
        }
        
    #endregion

    #region UI Changed
        /// <summary>
        /// Parses the text as a ushort and colours it: equal to the default is green, outside MIN
        /// to MAX is red, inside RMIN to RMAX is light green, anything else is yellow. Empty,
        /// non-numeric, negative or above-65535 text fails to parse and turns the box red without
        /// storing anything.
        /// </summary>
        private void AVTXDText_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ushort newValue = ushort.Parse(AVTXDText.Text);
                if (newValue == Mod.TX_CURRENT_DEFAULT)
                    AVTXDText.Background = Brushes.Green;
                else if (newValue > Mod.TX_CURRENT_MAX || newValue < Mod.TX_CURRENT_MIN)
                    AVTXDText.Background = Brushes.Red;
                else if (newValue <= Mod.TX_CURRENT_RMAX && newValue >= Mod.TX_CURRENT_RMIN)
                    AVTXDText.Background = Brushes.LightGreen;
                else
                    AVTXDText.Background = Brushes.Yellow;

                // Stored even when the value is outside MIN to MAX and the box is red.
                tag.userConfig.AVTXd = newValue;
            }
            catch (Exception err)
            {
				// With tag still null, only this assignment can fail with this message. The
				// handler then returns and keeps the colour already chosen.
				if (err.Message == "Object reference not set to an instance of an object.")
					return;
                AVTXDText.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Same pattern as AVTXDText_TextChanged with the PT_LOOPS limits; typing 70000 overflows
        /// ushort, turns the box red and stores nothing.
        /// </summary>
        private void PTLoopsText_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ushort newValue = ushort.Parse(PTLoopsText.Text);
                if (newValue == Mod.PT_LOOPS_DEFAULT)
                    PTLoopsText.Background = Brushes.Green;
                else if (newValue > Mod.PT_LOOPS_MAX || newValue < Mod.PT_LOOPS_MIN)
                    PTLoopsText.Background = Brushes.Red;
                else if (newValue <= Mod.PT_LOOPS_RMAX && newValue >= Mod.PT_LOOPS_RMIN)
                    PTLoopsText.Background = Brushes.LightGreen;
                else
                    PTLoopsText.Background = Brushes.Yellow;

                tag.userConfig.PT_Loops = newValue;
            }
            catch (Exception err)
            {
				if( err.Message == "Object reference not set to an instance of an object.")
					return;
                PTLoopsText.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Same pattern with the PT_DAYS limits, storing into userConfig.PT_Days.
        /// </summary>
        private void PTDaysText_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ushort newValue = ushort.Parse(PTDaysText.Text);
                if (newValue == Mod.PT_DAYS_DEFAULT)
                    PTDaysText.Background = Brushes.Green;
                else if (newValue > Mod.PT_DAYS_MAX || newValue < Mod.PT_DAYS_MIN)
                    PTDaysText.Background = Brushes.Red;
                else if (newValue <= Mod.PT_DAYS_RMAX && newValue >= Mod.PT_DAYS_RMIN)
                    PTDaysText.Background = Brushes.LightGreen;
                else
                    PTDaysText.Background = Brushes.Yellow;

                tag.userConfig.PT_Days = newValue;
            }
            catch (Exception err)
            {
				if (err.Message == "Object reference not set to an instance of an object.")
					return;
                PTDaysText.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Same pattern with the CDR_DAYS limits. The "0" written by CDR_EnableCheckbox_Click
        /// passes through here as well and is coloured against them.
        /// </summary>
        private void CDR_DaysText_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ushort newValue = ushort.Parse(CDR_DaysText.Text);
                if (newValue == Mod.CDR_DAYS_DEFAULT)
                    CDR_DaysText.Background = Brushes.Green;
                else if (newValue > Mod.CDR_DAYS_MAX || newValue < Mod.CDR_DAYS_MIN)
                    CDR_DaysText.Background = Brushes.Red;
                else if (newValue <= Mod.CDR_DAYS_RMAX && newValue >= Mod.CDR_DAYS_RMIN)
                    CDR_DaysText.Background = Brushes.LightGreen;
                else
                    CDR_DaysText.Background = Brushes.Yellow;

                tag.userConfig.CDRDays = newValue;
            }
            catch (Exception err)
            {
				if (err.Message == "Object reference not set to an instance of an object.")
					return;
                CDR_DaysText.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Same pattern with the TX_DAYS limits, storing into userConfig.TXDays.
        /// </summary>
        private void TX_DaysText_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ushort newValue = ushort.Parse(TX_DaysText.Text);
                if (newValue == Mod.TX_DAYS_DEFAULT)
                    TX_DaysText.Background = Brushes.Green;
                else if (newValue > Mod.TX_DAYS_MAX || newValue < Mod.TX_DAYS_MIN)
                    TX_DaysText.Background = Brushes.Red;
                else if (newValue <= Mod.TX_DAYS_RMAX && newValue >= Mod.TX_DAYS_RMIN)
                    TX_DaysText.Background = Brushes.LightGreen;
                else
                    TX_DaysText.Background = Brushes.Yellow;

                tag.userConfig.TXDays = newValue;
            }
            catch (Exception err)
            {
				if (err.Message == "Object reference not set to an instance of an object.")
					return;
                TX_DaysText.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Uses a softer palette: the default and the recommended range are both light green, out
        /// of range is light pink and the rest is light yellow. A parse failure still turns the box
        /// red.
        /// </summary>
        private void ATXREPText_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ushort newValue = ushort.Parse(ATXREPText.Text);
                if (newValue == Mod.TX_REP_DEFAULT)
                    ATXREPText.Background = Brushes.LightGreen;
                else if (newValue > Mod.TX_REP_MAX || newValue < Mod.TX_REP_MIN)
                    ATXREPText.Background = Brushes.LightPink;
                else if (newValue <= Mod.TX_REP_RMAX && newValue >= Mod.TX_REP_RMIN)
                    ATXREPText.Background = Brushes.LightGreen;
                else
                    ATXREPText.Background = Brushes.LightYellow;

                tag.userConfig.ATXrep = newValue;
            }
            catch (Exception err)
            {
				if (err.Message == "Object reference not set to an instance of an object.")
					return;
                ATXREPText.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Unchecking writes "0" into the days text and disables it, the value UpdateMod reads back
        /// as an unchecked box; checking only re-enables the text.
        /// </summary>
        private void CDR_EnableCheckbox_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CDR_EnableCheckbox.IsChecked.Value)
            {
                this.CDR_DaysText.Text = "0";
                this.CDR_DaysText.IsEnabled = false;
                this.CDR_EnableCheckbox.IsChecked = false;
            }
            else
            {
                this.CDR_DaysText.IsEnabled = true;
                this.CDR_EnableCheckbox.IsChecked = true;
            }
        }

        /// <summary>
        /// Checking sets bit 0x1 of HighResAccelControl and enables the dependent controls.
        /// Unchecking clears bits 0x1 and 0x2 and the HRA statistics flag in userConfig. It also
        /// unchecks the store and statistics boxes in code, which raises no Click, so their bits
        /// are cleared here instead.
        /// </summary>
        private void HraEnableCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb.IsChecked.Value)
            {
                this.HraStoreEnableCheckbox.IsEnabled = true;
                this.HraStatsEnableCheckBox.IsEnabled = true;
                this.HraCompressionTextBox.IsEnabled = true;
                tag.userConfig.HighResAccelControl |= 1;

            }
            else
            {
                this.HraStoreEnableCheckbox.IsChecked = false;
                this.HraStoreEnableCheckbox.IsEnabled = false;
                this.HraStatsEnableCheckBox.IsEnabled = false;
                this.HraStatsEnableCheckBox.IsChecked = false;
                this.HraCompressionTextBox.IsEnabled   = false;
                // OR then XOR clears a bit whatever its state: 0x3 | 0x1 = 0x3, and ^ 0x1 gives
                // 0x2; 0x2 | 0x1 = 0x3, and ^ 0x1 again gives 0x2.
                tag.userConfig.HighResAccelControl |= 0x1;
                tag.userConfig.HighResAccelControl ^= 0x1;
                tag.userConfig.HighResAccelControl |= 0x2;
                tag.userConfig.HighResAccelControl ^= 0x2;
                tag.userConfig.TXMode.TxHraGstat = false;

            }
        }

        /// <summary>
        /// Bit 0x2 of HighResAccelControl follows the box and is cleared with the same OR-then-XOR
        /// step.
        /// </summary>
        private void HraStoreEnableCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb.IsChecked.Value)
            {
                tag.userConfig.HighResAccelControl |= 2;
            }
            else
            {
                tag.userConfig.HighResAccelControl |= 2;
                tag.userConfig.HighResAccelControl ^= 2;
            }
        }

        /// <summary>
        /// Sets the statistics flag and re-encodes userConfig.TxMode from the flags through
        /// Mod.DataTxModeToByte, so the byte and the flags agree. It then refreshes the packet
        /// load, whose HRA term depends on this flag.
        /// </summary>
        private void HraStatsEnableCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb.IsChecked.Value)
            {
                tag.userConfig.TXMode.TxHraGstat = true;
                tag.userConfig.TxMode = Mod.DataTxModeToByte(tag.userConfig.TXMode);
            }
            else
            {
                tag.userConfig.TXMode.TxHraGstat = false;
                tag.userConfig.TxMode = Mod.DataTxModeToByte(tag.userConfig.TXMode);

            }
            UpdatePacketLoadStats();
        }

        /// <summary>
        /// Accepts compressions from 1 to 500. Anything else, including text that fails to parse
        /// and reads as 0, turns the box red and leaves HighResAccelCompression as it was, and the
        /// statistics are refreshed either way.
        /// </summary>
        private void HraCompressionTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox currentTextbox = sender as TextBox;
            try
            {
                ushort value = 0;
                UInt16.TryParse(currentTextbox.Text, out value);
                if (value >= 1 && value <= 500)
                {
                    currentTextbox.Background = Brushes.Green;
                    tag.userConfig.HighResAccelCompression = value;
                }
                else
                {
                    currentTextbox.Background = Brushes.Red;
                }

                UpdateHRAStats();
                UpdatePacketLoadStats();
            }
            catch
            {
            }

        }
   #endregion

        /// <summary>
        /// The hour, minute and second boxes are not parsed here; these handlers only report the
        /// change.
        /// </summary>
        private void MissionEndHours_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            try
            {

                On_tagConfigChanged(EventArgs.Empty);
            }
            catch (Exception) {
            }


            On_tagConfigChanged(EventArgs.Empty);
        }

        private void MissionEndMinutes_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            On_tagConfigChanged(EventArgs.Empty);

        }

        private void MissionEndSeconds_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            On_tagConfigChanged(EventArgs.Empty);

        }

        /// <summary>
        /// Maps the choice to tagConfig flags. Entry 0 clears archival, tracker and daily; entry 1
        /// clears archival and position-only and sets daily; entry 2 clears archival and daily and
        /// sets position-only. The -1 set by the radio handlers matches no case. The flags are
        /// written even while autoUIUpdate is true; only the report is held back.
        /// </summary>
        private void Geo2RTMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboCurrent = (ComboBox)sender;
            switch (comboCurrent.SelectedIndex)
            {
                case 0:
                    tag.tagConfig.TXMode.Archival = false;
                    tag.tagConfig.TXMode.Tracker = false;
                    tag.tagConfig.TXMode.TxDaily = false;
                    break;
                case 1:
                    tag.tagConfig.TXMode.Archival = false;
                    tag.tagConfig.TXMode.TXPosOnly = false;
                    tag.tagConfig.TXMode.TxDaily = true;
                    break;
                case 2:
                    tag.tagConfig.TXMode.Archival = false;
                    tag.tagConfig.TXMode.TXPosOnly = true;
                    tag.tagConfig.TXMode.TxDaily = false;
                    break;
                default:
                    break;
            }


            On_tagConfigChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Entry 0 sets archival, tracker and daily in tagConfig; any other index, -1 included,
        /// changes nothing. Nothing runs while tag is null, as for a selection change made before
        /// the first UpdateSafe.
        /// </summary>
        private void Geo2RTPSATMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
             ComboBox comboCurrent = (ComboBox)sender;
             if (tag != null)
             {
                 switch (comboCurrent.SelectedIndex)
                 {
                     case 0:
                         tag.tagConfig.TXMode.Archival = true;
                         tag.tagConfig.TXMode.Tracker = true;
                         tag.tagConfig.TXMode.TxDaily = true;
                         break;
                     default:
                         break;
                 }

                 On_tagConfigChanged(EventArgs.Empty);
             }
        }

        
    }
}
