using System;
using System.Globalization;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SOLLATRA.SeaTag.SeaLib.Docks;
using SOLLATRA.SeaTag.SeaLib.Tags;

namespace SeaDock
{
    /// <summary>
    /// Interaction logic for HeartBeatDisplay.xaml
    /// </summary>
    public partial class HeartBeatDisplay : UserControl
    {
        /// <summary>
        /// Seconds without a heartbeat before the display falls back to "N/A"; also used as the
        /// clear timer's interval.
        /// </summary>
        private const int HB_EXPIRE_TIME = 20;

        /// <summary>
        /// Update is wrapped in a delegate so it can be passed to Dispatcher.BeginInvoke together
        /// with the heartbeat argument.
        /// </summary>
        private delegate void UpdateHeartBeat(Tag.HeartBeat hb);
        private UpdateHeartBeat UpdateHeartBeatHandler;
        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so LowBatBlink and ClearHB can change controls
        /// directly.
        /// </summary>
        private DispatcherTimer lowBatTimer = new DispatcherTimer();
        private Tag.HeartBeat.LightState heartLight;
        private bool lowBat;
        private DispatcherTimer clearHBTimer = new DispatcherTimer();

        public HeartBeatDisplay()
        {
            UpdateHeartBeatHandler = new UpdateHeartBeat(Update);
            clearHBTimer.Tick += new EventHandler(ClearHB);
            // The clear timer is not started here; the first Update starts it.
            clearHBTimer.Interval = new TimeSpan(0, 0, HB_EXPIRE_TIME);
            lowBatTimer.Tick += new EventHandler(LowBatBlink);
            lowBatTimer.Interval = new TimeSpan(0, 0, 1);
            lowBat = false;
            InitializeComponent();
        }

        /// <summary>
        /// Clears the Heart Beat dispaly, resets it to the original reading
        /// </summary>
        private void ClearHB(object sender, EventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Blink timer method to make the battery state obvious.
        /// </summary>
        private void LowBatBlink(object sender, EventArgs e)
        {
            // Reset clears the lowBat field directly and leaves the timer running, so this branch
            // is what zeroes the bar and stops blinking afterwards.
            if(!lowBat)
            {
                VoltageBar.Value = 0;
                lowBatTimer.Stop();
                return;
            }
            // Starting from 25, the bar rises by 10 each second and drops back to 0 once it
            // reaches 100 or more.
            if(VoltageBar.Value >= 100)
                VoltageBar.Value = 0;
            else
                VoltageBar.Value = VoltageBar.Value + 10;
        }

        /// <summary>
        /// Resets the widget to the original mode. 
        /// </summary>
        public void Reset()
        {
            VoltageText.Content = "N/A";
            LightBulbText.Content = "N/A";
            VoltageBar.Value = 0;
            lowBat = false;
            // Goes through the property so the bulb images change along with the stored state.
            _HeartLight = SOLLATRA.SeaTag.SeaLib.Tags.Tag.HeartBeat.LightState.ON;
        }

        /// <summary>
        /// Update the Heart Beat display. Comes in over the message bus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UpdateHeart(Object sender, EventArgs e)
        {
            // The dispatcher handles the issue with cross threading operations.
            // Basically the updating is transfered over to the thread that the 
            // UI was created on. 
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, UpdateHeartBeatHandler, IOConnections.dockController.tag.Heart);
        }

        /// <summary>
        /// Update heart beat display, the param dictates the state of the widget.
        /// ASYNC - Must be accessed from the UI tread. Use UpdateHeart, which goes through the Dispatcher with BeginInvoke.
        /// </summary>
        /// <param name="hb"></param>
        public void Update(Tag.HeartBeat hb)
        {
            // Reset the clear timer.
            clearHBTimer.Stop();
            // Stop then Start restarts the countdown, so the display clears only HB_EXPIRE_TIME
            // seconds after the last heartbeat.
            clearHBTimer.Start();

            // Update light.
            LightBulbText.Content = hb.Light.ToString();
            _HeartLight = hb.Light;
            // InvariantCulture keeps a '.' decimal separator whatever the PC's locale is.
            VoltageText.Content = hb.CapacitorVoltage.ToString(CultureInfo.InvariantCulture) + "V";
            // Readings of 2.2 V or lower count as low battery and take over the bar with the red
            // blink.
            if(hb.CapacitorVoltage <= SOLLATRA.SeaTag.SeaLib.Tags.Tag.minConnectVoltage)
            {
                VoltageBar.Foreground = Brushes.Red;
                _lowBat = true;
            }
            else
            {
                // Low battery is cleared first so the blink timer is stopped before it can
                // overwrite the new bar value.
                _lowBat = false;
                // Maps 2.2–3.0 V onto 0–100; for example 2.6 V gives (2.6 - 2.2) / 0.8 = 0.5, so
                // 50. Readings above 3.0 V give more than 100.
                double range = SOLLATRA.SeaTag.SeaLib.Tags.Tag.maxVoltage - SOLLATRA.SeaTag.SeaLib.Tags.Tag.minConnectVoltage;
                double normalized = (hb.CapacitorVoltage - SOLLATRA.SeaTag.SeaLib.Tags.Tag.minConnectVoltage)/range;
                vBarValue = normalized*100.0;
            }
        }

        /// <summary>
        /// Used for setting the voltage bar so not as much code is used.
        /// </summary>
        public double vBarValue
        {
            set
            {
                // An unchanged value returns early, so the colour is also left as it is.
                if(value == VoltageBar.Value)
                    return;
                VoltageBar.Value = value;
                // 50 or below (about 2.6 V or less) is yellow, and anything above is green.
                if( value <= 50)
                    VoltageBar.Foreground = Brushes.Yellow;
                else
                    VoltageBar.Foreground = Brushes.Green;
            }
        }

        /// <summary>
        /// Control method for low battery.
        /// </summary>
        public bool _lowBat
        {
            get { return lowBat; }
            set
            {
                // Acts only on a change, so repeated low readings do not restart the timer or
                // reset the bar to 25.
                if(lowBat == value)
                    return;
                if(value)
                {
                    lowBat = value;
                    lowBatTimer.Start();
                    VoltageBar.Value = 25;
                    VoltageBar.Foreground = Brushes.Red;
                }
                else
                {
                    lowBat = value;
                    lowBatTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Control method for the heart beat light.
        /// </summary>
        public Tag.HeartBeat.LightState _HeartLight
        {
            get { return heartLight; }
            set
            {
                heartLight = value;
                // Each state gives exactly one of the three images a height of 50 and the others
                // 0; any other value leaves the heights unchanged.
                switch(value)
                {
                    case SOLLATRA.SeaTag.SeaLib.Tags.Tag.HeartBeat.LightState.OFF:
                        LightBulb.Height = 0;
                        LightBulbGlow.Height = 50;
                        LightBulbBroken.Height = 0;
                        break;
                    case SOLLATRA.SeaTag.SeaLib.Tags.Tag.HeartBeat.LightState.ON:
                        LightBulbGlow.Height = 0;
                        LightBulb.Height = 50;
                        LightBulbBroken.Height = 0;
                        break;
                    case SOLLATRA.SeaTag.SeaLib.Tags.Tag.HeartBeat.LightState.INVALID:
                        LightBulbGlow.Height = 0;
                        LightBulb.Height = 0;
                        LightBulbBroken.Height = 50;
                        break;
                }
            }
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
