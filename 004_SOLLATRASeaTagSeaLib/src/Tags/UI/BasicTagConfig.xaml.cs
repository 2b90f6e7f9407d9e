/*
 * WPF control that shows a tag's basic settings (user ID and the sampling period as hours, minutes
 * and seconds) and estimates how long the tag can keep logging at that period. Tag updates arrive
 * through UpdateSafe, which stores the tag and queues Update on the UI thread. Update derives free
 * memory per model into a field that the log-length estimates in UpdateSrate and UpdateMaxLogDays
 * then divide. Operation-state changes arrive through UpdateStatusSafe and blank the fields in
 * some states. User edits raise tagConfigChanged; Tag.UpdateBasicConfig has the matching signature
 * and reads the UID and rate boxes back from the sender.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;

using SOLLATRA.SeaTag.SeaLib.Docks;

namespace SOLLATRA.SeaTag.SeaLib.Tags.UI
{
    /// <summary>
    /// Interaction logic for BasicTagConfig.xaml
    /// </summary>
    public partial class BasicTagConfig : UserControl
    {
        /// <summary>
        /// Event handler to notify main window when something changes in config
        /// </summary>
        public event EventHandler<EventArgs> tagConfigChanged;
        /// <summary>
        /// Raised with this control as sender, so a handler can read the entry boxes straight from
        /// it.
        /// </summary>
        protected virtual void On_tagConfigChanged(EventArgs e)
        {
            if (tagConfigChanged != null)
            {
                tagConfigChanged(this, e);
            }
        }

        /// <summary>
        /// Delegate types for Dispatcher.BeginInvoke, which takes a Delegate object; the two
        /// handler fields wrap CheckClear and Update.
        /// </summary>
        private delegate void UpdateStatus(object sender, opStateChangedEventArgs e);
        private UpdateStatus UpdateStatusHandler;
        public delegate void UpdateTagConfig(object sender, EventArgs e);
        private UpdateTagConfig UpdateHandler;

        /// <summary>
        /// Cached by Update from the tag's basic config; freeMem is derived there and used by both
        /// log-length estimates. All four stay 0 until the first Update.
        /// </summary>
        private int logTotal;
        private int dailyPacketSize;
        private int sensorPacketSize;
        private int freeMem;
        /// <summary>
        /// Set by UpdateSafe and read by Update and the battery combo handler; the log-length
        /// methods look up the dock controller's tag instead.
        /// </summary>
        private Tag tag;

        public void UpdateStatusSafe(object sender, EventArgs e)
        {
            // Marshals the state change onto the UI thread; the queued handler is CheckClear, so
            // only the detect, disconnected and sleep states wipe the fields.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, UpdateStatusHandler, this, new object[] { e });
        }

        /// <summary>
        /// UpdateStatusSafe queues this with its EventArgs, which must be an
        /// opStateChangedEventArgs at run time for the queued call to match this signature.
        /// </summary>
        public void CheckClear(object sender, opStateChangedEventArgs e)
        {
            CheckClear(e.newState);
        }

        public void CheckClear(DockControl.OperationState opState)
        {
            if (opState == DockControl.OperationState.DetectTag || opState == DockControl.OperationState.Disconnected || opState == DockControl.OperationState.Sleep)
            {
                Clear();
            }
        }

        /// <summary>
        /// Constructor for the basic (common) tag configuration GUI control.
        /// It controls things like sampling rate, etc. 
        /// </summary>
        public BasicTagConfig()
        {
            UpdateStatusHandler = new UpdateStatus(CheckClear);
            UpdateHandler = new UpdateTagConfig(Update);
            InitializeComponent();
        }

        void Clear()
        {
            UID.Text = "";
            MaxLogDays.Content = "";
            DPOnlyCheckBox.IsChecked = false;
            // SrateChanged is detached while the rate boxes are blanked, so clearing neither
            // recomputes the log-length label nor raises tagConfigChanged. Removing before adding
            // also keeps the reattachment from creating a second subscription.
            SrateHours.TextChanged -= new TextChangedEventHandler(SrateChanged);
            SrateMins.TextChanged -= new TextChangedEventHandler(SrateChanged);
            SrateSeconds.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(SrateChanged);
            SrateHours.Text = "";
            SrateMins.Text = "";
            SrateSeconds.Text = "";
            SrateHours.TextChanged += new TextChangedEventHandler(SrateChanged);
            SrateMins.TextChanged += new TextChangedEventHandler(SrateChanged);
            SrateSeconds.TextChanged += new System.Windows.Controls.TextChangedEventHandler(SrateChanged);
        }

        public void UpdateSafe(object sender, EventArgs e)
        {
            // The tag is stored before queuing because Update ignores its arguments and reads this
            // field. A second call before the queued Update runs replaces it, so both queued runs
            // show the newer tag.
            tag = sender as Tag;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, UpdateHandler, sender, new object[] { e });
        }

        /// <summary>
        /// Updates elements unique to synchronized tag packet
        /// </summary>
        void Update(object sender, EventArgs e)
        {
            Tag.BasicConfig bConfig = tag.basicConfig;

            logTotal = bConfig.LogTotal;

            dailyPacketSize = bConfig.DailyPacketSize;
            sensorPacketSize = bConfig.SensorPacketSize;

            // Baseline for every model: battery presets hidden, sensor-sample group shown,
            // daily-only checkbox enabled. The cases below override these.
            BatteryStack.Visibility = System.Windows.Visibility.Hidden;
            SensorSamleGroup.Visibility = System.Windows.Visibility.Visible;
            DPOnlyCheckBox.IsEnabled = true;

            // SGEO and GEO types subtract DailyPacketSize * ExpectedPacketCount from LogTotal,
            // e.g. 10000 - 4 * 500 = 8000; every other model subtracts ExpectedPacketCount alone.
            switch (tag._Model)
            {
                case Tags.Tag.TagModel.SGEO:
                    freeMem = logTotal - bConfig.DailyPacketSize * bConfig.ExpectedPacketCount;
                    break;
                case Tags.Tag.TagModel.GEO:
                case Tags.Tag.TagModel.GEO_B:
                    freeMem = logTotal - bConfig.DailyPacketSize * bConfig.ExpectedPacketCount;
                    break;
                case Tags.Tag.TagModel.SMOD:
                    freeMem = logTotal - bConfig.ExpectedPacketCount;
                    BatteryStack.Visibility = System.Windows.Visibility.Visible;
                    // The SMOD models show the battery presets and select the entry matching the
                    // tag's CESR. This cast needs the tag to be a Mod.
                    UpdateBatterySelection(((Mod)tag).tagConfig.CESR);
                    break;
                case Tags.Tag.TagModel.SMOD_B:
                    freeMem = logTotal - bConfig.ExpectedPacketCount;
                    BatteryStack.Visibility = System.Windows.Visibility.Visible;
                    UpdateBatterySelection(((Mod)tag).tagConfig.CESR);
                    break;
                case Tags.Tag.TagModel.SMOD_C:
                    freeMem = logTotal - bConfig.ExpectedPacketCount;
                    BatteryStack.Visibility = System.Windows.Visibility.Visible;
                    UpdateBatterySelection(((Mod)tag).tagConfig.CESR);
                    break;
                case Tags.Tag.TagModel.SGEO2:
                    freeMem = logTotal - bConfig.ExpectedPacketCount;
                    // For these models the rate boxes are disabled and daily-packets-only is
                    // forced on; the reset above enables the checkbox again for a later model,
                    // and UpdateSrate the boxes.
                    SrateHours.IsEnabled = false;
                    SrateMins.IsEnabled = false;
                    SrateSeconds.IsEnabled = false;
                    DPOnlyCheckBox.IsChecked = true;
                    DPOnlyCheckBox.IsEnabled = false;
                    SensorSamleGroup.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case Tags.Tag.TagModel.SGEO2B:
                    freeMem = logTotal - bConfig.ExpectedPacketCount;
                    SrateHours.IsEnabled = false;
                    SrateMins.IsEnabled = false;
                    SrateSeconds.IsEnabled = false;
                    DPOnlyCheckBox.IsChecked = true;
                    DPOnlyCheckBox.IsEnabled = false;
                    SensorSamleGroup.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case Tags.Tag.TagModel.MOD_PERC1:
                    freeMem = logTotal - bConfig.ExpectedPacketCount;
                    BatteryStack.Visibility = System.Windows.Visibility.Hidden;
                    // Unlike the SMOD models, the battery stack stays hidden here, yet the combo
                    // box is still set from the tag's CESR.
                    UpdateBatterySelection(((Mod)tag).tagConfig.CESR);
                    SrateHours.IsEnabled = false;
                    SrateMins.IsEnabled = false;
                    SrateSeconds.IsEnabled = false;
                    DPOnlyCheckBox.IsChecked = true;
                    DPOnlyCheckBox.IsEnabled = false;
                    SensorSamleGroup.Visibility = System.Windows.Visibility.Hidden;
                    break;
                default:
                    freeMem = logTotal - bConfig.ExpectedPacketCount;
                    break;
            }

            UID.Text = bConfig.UID.ToString();
            // UpdateSrate fills the rate boxes from the stored period and sets the log-length
            // label. The switch above must run first, since that method reads freeMem.
            UpdateSrate(bConfig.Srate, logTotal, bConfig.DailyPacketSize, bConfig.SensorPacketSize);
        }

        public void UpdateMaxLogDays()
        {
            int maxDays = 0;
            int minutes = 0, hours = 0, seconds = 0;
            int pSeconds = 0;
            double years = 0;


            int.TryParse(SrateHours.Text, out hours);
            int.TryParse(SrateMins.Text, out minutes);
            int.TryParse(SrateSeconds.Text, out seconds);

            // Period taken from the boxes; a box that does not parse counts as 0. For example,
            // "1", "2", "5" gives 3600 + 120 + 5 = 3725 seconds.
            pSeconds = seconds + 60 * minutes + 3600 * hours;

            // A zero period means daily packets only. SMOD models count freeMem directly as days;
            // the others divide it by the daily packet size, e.g. 8000 / 4 = 2000 days, shown as
            // "5.48 years".
            if (minutes == 0 && hours == 0 && seconds == 0)
            {
                try
                {
                    switch (IOConnections.dockController.tag._Model)
                    {
                        case Tags.Tag.TagModel.SMOD:
                        case Tags.Tag.TagModel.SMOD_B:
                        case Tags.Tag.TagModel.SMOD_C:
                            maxDays = freeMem;
                            break;
                        default:
                            maxDays = freeMem / dailyPacketSize;
                            break; 
                    }

                    years = (double)maxDays / 365.0;

                    if (years >= 1.0)
                    {
                        MaxLogDays.Content = years.ToString("F2") + " years";
                    }
                    else
                    {
                        MaxLogDays.Content = maxDays.ToString() + " days";
                    }
                }
                catch
                {
                    // A zero daily packet size, or any other failure in the estimate, leaves the
                    // label empty.
                    MaxLogDays.Content = "";
                }
                return;
            }

            try
            {
                switch (IOConnections.dockController.tag._Model)
                {
                    case Tags.Tag.TagModel.SMOD:
                        // Samples per day are 86400 / pSeconds in integer arithmetic, e.g. 600 s
                        // gives 144, and 8000 / 144 = 55 days. When bits 0x01 and 0x02 of
                        // HighResAccelControl are both set, the result is divided by 7, giving 7.
                        maxDays = (int)(freeMem / (86400 / pSeconds));
                        Mod smodTag = IOConnections.dockController.tag as Mod;
                        if ((smodTag.userConfig.HighResAccelControl & 0x01) == 1 && (smodTag.userConfig.HighResAccelControl & 0x02) == 2)
                            maxDays /= 7;
                        break;
                    case Tags.Tag.TagModel.SMOD_B:
                        maxDays = (int)(freeMem / (86400 / pSeconds));
                        Mod smodBTag = IOConnections.dockController.tag as Mod;
                        if ((smodBTag.userConfig.HighResAccelControl & 0x01) == 1 && (smodBTag.userConfig.HighResAccelControl & 0x02) == 2)
                            maxDays /= 7;
                        break;
                    case Tags.Tag.TagModel.SMOD_C:
                        maxDays = (int)(freeMem / (86400 / pSeconds));
                        Mod smodCTag = IOConnections.dockController.tag as Mod;
                        if ((smodCTag.userConfig.HighResAccelControl & 0x01) == 1 && (smodCTag.userConfig.HighResAccelControl & 0x02) == 2)
                            maxDays /= 7;
                        break;
                    default:
                        // Each day costs one daily packet plus one sensor packet per sample, e.g.
                        // 4 + 2 * 144 = 292, so 8000 / 292 = 27 days.
                        maxDays = (int)(freeMem / (dailyPacketSize + sensorPacketSize * (86400 / pSeconds)));
                        break; 
                }
                
                years = (double)maxDays / 365.0;

                // 365 days or more is shown in years with two decimals, e.g. 730 days as "2.00
                // years"; fewer days are shown as a day count.
                if (years >= 1.0)
                {
                    MaxLogDays.Content = years.ToString("F2") + " years";
                }
                else
                {
                    MaxLogDays.Content = maxDays.ToString() + " days";
                }
            }
            catch
            {
                // A period above 86400 s makes the samples-per-day divisor 0; that and any other
                // failure end here with an empty label.
                MaxLogDays.Content = "";
            }
        }

        private void UpdateSrate(int srate, int logTotal, int dpSize, int spSize)
        {
            int pSeconds = srate;
            int minutes = 0, hours = 0, seconds = 0, mod;
            int maxDays = 0;
            double years = 0;

            SrateMins.Background = System.Windows.Media.Brushes.White;

            // A stored period of 0 means daily packets only: the boxes show 0, are disabled, and
            // the checkbox is ticked. Setting the box texts goes through SrateChanged whenever it
            // is subscribed. Any failure in the estimate below is swallowed, and the previous
            // label text stays.
            if (pSeconds == 0)
            {
                SrateHours.IsEnabled = false;
                SrateMins.IsEnabled = false;
                SrateSeconds.IsEnabled = false;
                SrateMins.Text = "0";
                SrateHours.Text = "0";
                SrateSeconds.Text = "0";
                DPOnlyCheckBox.IsChecked = true;
                try
                {
                    switch (IOConnections.dockController.tag._Model)
                    {
                        case Tags.Tag.TagModel.SMOD:
                        case Tags.Tag.TagModel.SMOD_B:
                        case Tags.Tag.TagModel.SMOD_C:
                            maxDays = freeMem;
                            break;
                        default:
                            maxDays = freeMem / dailyPacketSize;
                            break; 
                    }
                    years = (double)maxDays / 365.0;

                    if (years >= 1.0)
                    {
                        MaxLogDays.Content = years.ToString("F2") + " years";
                    }
                    else
                    {
                        MaxLogDays.Content = maxDays.ToString() + " days";
                    }
                }
                catch
                {
                }
            }
            else if (pSeconds != 0)
            {

                seconds = 0;
                minutes = 0;
                hours = 0;
                mod = pSeconds;

                // Splits the period, e.g. 3725 s: minutes = 125 / 60 = 2, hours = 1, remainder
                // 3725 - 3600 - 120 = 5 seconds.
                minutes = (pSeconds % 3600) / 60;
                hours = pSeconds / 3600;
                mod -= (3600 * hours);
                mod -= 60 * minutes;

                if (mod > 0)
                {
                    seconds = mod;
                }

                DPOnlyCheckBox.IsChecked = false;
                SrateHours.IsEnabled = true;
                SrateMins.IsEnabled = true;
                SrateSeconds.IsEnabled = true;
                SrateHours.Text = hours.ToString();
                SrateMins.Text = minutes.ToString();
                SrateSeconds.Text = seconds.ToString();


                // A period above one day gives zero samples per day; the label is then cleared.
                try
                {
                    switch (IOConnections.dockController.tag._Model)
                    {
                        case Tags.Tag.TagModel.SMOD:
                            // This estimate uses the stored period. Its high-resolution rule
                            // (HighResAccelControl equal to 1, then divide by 8) is separate from
                            // the one in UpdateMaxLogDays, so changing one does not change the
                            // other.
                            maxDays = (int)(freeMem / (86400 / srate));
                            if ((IOConnections.dockController.tag as Mod).userConfig.HighResAccelControl == 1)
                                maxDays /= 8;
                            break;
                        case Tags.Tag.TagModel.SMOD_B:
                            maxDays = (int)(freeMem / (86400 / srate));
                            if ((IOConnections.dockController.tag as Mod).userConfig.HighResAccelControl == 1)
                                maxDays /=8;
                            break;
                        case Tags.Tag.TagModel.SMOD_C:
                            maxDays = (int)(freeMem / (86400 / srate));
                            if ((IOConnections.dockController.tag as Mod).userConfig.HighResAccelControl == 1)
                                maxDays /=8;
                            break;
                        default:
                            maxDays = (int)(freeMem / (dailyPacketSize + sensorPacketSize * (86400 / srate)));
                            break;
                    }
                }
                catch (DivideByZeroException)
                {
                    // Only a zero divisor is caught here; any other exception leaves this method,
                    // unlike the catch-all blocks in UpdateMaxLogDays.
                    MaxLogDays.Content = "";
                    return;
                }

                years = (double)maxDays / 365.0;

                if (years >= 1.0)
                {
                    MaxLogDays.Content = years.ToString("F2") + " years";
                }
                else
                {
                    MaxLogDays.Content = maxDays.ToString() + " days";
                }
            }
        }

        #region UI Event Handlers

        /// <summary>
        /// Raises tagConfigChanged event when config field is changed
        /// </summary>
        private void ConfigField_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            On_tagConfigChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Raises tagConfigChanged event when "Sample sensor" box is checked or unchecked
        /// </summary>
        private void DPOnlyCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Ticking zeroes and disables the boxes before raising the event, so a handler reads a
            // period of 0. Unticking only re-enables them and raises nothing, leaving 0 until a
            // box is edited and SrateChanged reports it.
            if (DPOnlyCheckBox.IsChecked.Value)
            {
                SrateHours.Text = "0";
                SrateMins.Text = "0";
                SrateSeconds.Text = "0";
                SrateMins.IsEnabled = false;
                SrateHours.IsEnabled = false;
                SrateSeconds.IsEnabled = false;
                On_tagConfigChanged(EventArgs.Empty);
            }
            else
            {
                SrateHours.IsEnabled = true;
                SrateMins.IsEnabled = true;
                SrateSeconds.IsEnabled = true;
            }
        }

        /// <summary>
        /// Raises tagConfigChanged event on srate changes
        /// </summary>
        private void SrateChanged(object sender, TextChangedEventArgs e)
        {
            // Recomputes the label from the boxes before notifying, so the estimate follows each
            // text change.
            UpdateMaxLogDays();
            On_tagConfigChanged(EventArgs.Empty);
        }

        private void UI_Changed(object sender, EventArgs e)
        {
            On_tagConfigChanged(EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Loads custom batter voltage configurations
        /// </summary>
        private void CESRComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Mod.ModConfig userConfig = ((Mod)tag).userConfig;
                // Preset table: index 0 gives CESR 400 and AVTXe 3300; 1 gives 200 and 3300; 2
                // gives 395 and 3150; 3 gives 389 and 3150. Any other index changes nothing. A tag
                // that is null or not a Mod makes the cast throw, and the empty catch ignores it.
                switch (CESRComboBox.SelectedIndex)
                {
                    case 0:
                        userConfig.CESR = 400;
                        userConfig.AVTXe = 3300;
                        break;
                    case 1:
                        userConfig.CESR = 200;
                        userConfig.AVTXe = 3300;
                        break;
                    case 2:
                        userConfig.CESR = 395;
                        userConfig.AVTXe = 3150;
                        break;
                    case 3:
                        userConfig.CESR = 389;
                        userConfig.AVTXe = 3150;
                        break;
                }
            }
            catch { }
        }

        private void UpdateBatterySelection(int CESR)
        {
            // Maps CESR back to the preset index for 200, 395 and 400. For these, the selection
            // handler stays attached and writes that preset's pair whenever the index changes.
            switch (CESR)
            {
                case 200:
                    CESRComboBox.SelectedIndex = 1;
                    break;
                case 395:
                    CESRComboBox.SelectedIndex = 2;
                    break;
                case 400:
                    CESRComboBox.SelectedIndex = 0;
                    break;
                default:
                    // Any unlisted value shows the Custom entry. The selection handler is off
                    // meanwhile, so the tag's own value is not overwritten with 389.
                    CESRComboBox.SelectionChanged -= CESRComboBox_SelectionChanged;
                    CESRComboBox.SelectedIndex = 3;
                    CESRComboBox.SelectionChanged += CESRComboBox_SelectionChanged;
                    ((ComboBoxItem)CESRComboBox.Items[3]).Visibility = Visibility.Visible;
                    break;
            }
        }
    }
}
