/*
 * A WPF user control that shows and edits a tag's histogram settings: a start time and a duration,
 * each split into hour, minute and second boxes, a local-or-UTC choice, and a depth box.
 * UpdateSafe takes the Mod passed as sender, stores it, and queues Update on the control's
 * dispatcher. Update splits the stored second counts into the boxes. Edits are checked against
 * Mod's limits, coloured red, yellow or green, and raise tagConfigChanged when valid. The control
 * never writes values back into tagConfig.
 */
using SOLLATRA.SeaTag.SeaLib.Tags;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace SOLLATRA.SeaTag.SeaLib.Tags.UI
{
    /// <summary>
    /// Interaction logic for HistogramTab.xaml
    /// </summary>
    public partial class HistogramTab : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Raised with this control as sender after an in-range start or duration entry, or after
        /// either time-zone radio is clicked.
        /// </summary>
        public event System.EventHandler tagConfigChanged;

        /// <summary>
        /// Matches Update's signature so the dispatcher can call Update with the EventArgs passed
        /// to BeginInvoke.
        /// </summary>
        public delegate void UpdateHistogramConfig(System.EventArgs e);

        private UpdateHistogramConfig UpdateHandler;

        /// <summary>
        /// The Mod most recently passed to UpdateSafe; it is null if that sender was not a Mod.
        /// </summary>
        private SeaLib.Tags.Mod tag;

        public HistogramTab()
        {
            // The delegate is built once here, and every UpdateSafe call queues this same
            // instance.
            this.UpdateHandler = new UpdateHistogramConfig(this.Update);
            this.InitializeComponent();
            this.Draw_DepthHistogram();
        }

        public void UpdateSafe(object sender, EventArgs e)
        {
            // The tag is stored on the calling thread, but Update reads it later on the UI thread,
            // so calls queued before Update runs all read the latest tag.
            this.tag = sender as SeaLib.Tags.Mod;
            // BeginInvoke queues Update at Normal priority and returns without waiting for it.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, this.UpdateHandler, e);
        }

        private void Update(System.EventArgs e)
        {
            int HistStartTime = this.tag.tagConfig.HistStartTime;
            int HistDuration = this.tag.tagConfig.HistDuration;

            try
            {
                // Integer division and remainder split the seconds: 23405 gives 6 h, leaving 1805,
                // which gives 30 m and 5 s.
                this.startTextH.Text = (HistStartTime / 3600).ToString();
                HistStartTime %= 3600;

                this.startTextM.Text = (HistStartTime / 60).ToString();
                HistStartTime %= 60;

                this.startTextS.Text = HistStartTime.ToString();

                this.durationTextH.Text = (HistDuration / 3600).ToString();
                HistDuration %= 3600;

                this.durationTextM.Text = (HistDuration / 60).ToString();
                HistDuration %= 60;

                this.durationTextS.Text = HistDuration.ToString();

                // Exactly one of the two radios ends up checked.
                if (this.tag.tagConfig.HistLocalTime)
                {
                    this.localRadio.IsChecked = true;
                    this.utcRadio.IsChecked = false;
                }
                else
                {
                    this.localRadio.IsChecked = false;
                    this.utcRadio.IsChecked = true;
                }
            }
            catch
            {
            }
        }

        protected virtual void On_tagConfigChanged(System.EventArgs e)
        {
            if (this.tagConfigChanged != null)
            {
                this.tagConfigChanged(this, e);
            }
        }

        public void Draw_DepthHistogram()
        {
        }

        /// <summary>
        /// Colour bands for the parsed depth: 1000 is green, 100 to 1000 is light green, 10 to 99
        /// or 1001 to 2000 is yellow, and anything outside 10 to 2000 is red. For example, 50 is
        /// yellow and 5 is red.
        /// </summary>
        private void depthText_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                short num = short.Parse(this.depthText.Text);
                if (num == 1000)
                {
                    this.depthText.Background = Brushes.Green;
                }
                else if (num > 2000 || num < 10)
                {
                    this.depthText.Background = Brushes.Red;
                }
                else if (num <= 1000 && num >= 100)
                {
                    this.depthText.Background = Brushes.LightGreen;
                }
                else
                {
                    this.depthText.Background = Brushes.Yellow;
                }
            }
            catch (Exception e2)
            {
                // A null-reference exception, matched by its message text, leaves the colour
                // unchanged. Any other failure, such as non-numeric text or a value outside the
                // short range, turns the box red.
                if (e2.Message == "Object reference not set to an instance of an object.")
                {
                    return;
                }
                this.depthText.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Neither radio handler reads which button is checked; listeners must read that
        /// themselves.
        /// </summary>
        private void localRadio_Click(object sender, RoutedEventArgs e)
        {
            this.On_tagConfigChanged(EventArgs.Empty);
        }

        private void utcRadio_Click(object sender, RoutedEventArgs e)
        {
            this.On_tagConfigChanged(EventArgs.Empty);
        }

        /// <summary>
        /// An unparsable box turns red, while boxes that parse keep their previous colour. The
        /// event is raised only when all three boxes parse and the total lies within Mod's start
        /// limits.
        /// </summary>
        private void updateStartTime(object sender, TextChangedEventArgs e)
        {
            int hours = 0;
            int minutes = 0;
            int seconds = 0;
            bool valid = true;
            try
            {
                if (!int.TryParse(this.startTextH.Text, out hours))
                {
                    this.startTextH.Background = Brushes.Red;
                    valid = false;
                }
                if (!int.TryParse(this.startTextM.Text, out minutes))
                {
                    this.startTextM.Background = Brushes.Red;
                    valid = false;
                }
                if (!int.TryParse(this.startTextS.Text, out seconds))
                {
                    this.startTextS.Background = Brushes.Red;
                    valid = false;
                }

                if (valid)
                {
                    // TimeSpan carries overflow between parts, so 0 h, 90 m, 0 s becomes 1:30:00
                    // and minutes or seconds above 59 are still accepted.
                    System.TimeSpan span = new System.TimeSpan(hours, minutes, seconds);
                    if (span < Mod.HIST_START_MIN || span > Mod.HIST_START_MAX)
                    {
                        this.startTextH.Background = Brushes.Red;
                        this.startTextM.Background = Brushes.Red;
                        this.startTextS.Background = Brushes.Red;
                    }
                    else
                    {
                        // Green marks the exact default and yellow marks any other in-range value.
                        // Both cases raise the event.
                        if (span == Mod.HIST_START_DEFAULT)
                        {
                            this.startTextH.Background = Brushes.Green;
                            this.startTextM.Background = Brushes.Green;
                            this.startTextS.Background = Brushes.Green;
                        }
                        else
                        {
                            this.startTextH.Background = Brushes.Yellow;
                            this.startTextM.Background = Brushes.Yellow;
                            this.startTextS.Background = Brushes.Yellow;
                        }
                        
                        this.On_tagConfigChanged(EventArgs.Empty);
                    }                    
                }
            }
            catch (NullReferenceException)
            {
                // A null reference ends the handler without a colour change and without raising
                // the event.
                return;
            }
            catch (ArgumentOutOfRangeException)
            {
                // Parts too large for a TimeSpan are out of range too.
                this.startTextH.Background = Brushes.Red;
                this.startTextM.Background = Brushes.Red;
                this.startTextS.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Applies the same parsing, colour and event rules as updateStartTime, but checks the
        /// total against Mod's duration limits and default.
        /// </summary>
        private void updateDuration(object sender, TextChangedEventArgs e)
        {
            int hours = 0;
            int minutes = 0;
            int seconds = 0;
            bool valid = true;
            
            try
            {
                if (!int.TryParse(this.durationTextH.Text, out hours))
                {
                    this.durationTextH.Background = Brushes.Red;
                    valid = false;
                }
                if (!int.TryParse(this.durationTextM.Text, out minutes))
                {
                    this.durationTextM.Background = Brushes.Red;
                    valid = false;
                }
                if (!int.TryParse(this.durationTextS.Text, out seconds))
                {
                    this.durationTextS.Background = Brushes.Red;
                    valid = false;
                }

                if (valid)
                {
                    System.TimeSpan span = new System.TimeSpan(hours, minutes, seconds);
                    // A negative part can still give an in-range total, for example 1 h and -30 m
                    // gives 0:30:00.
                    if (span < Mod.HIST_DURATION_MIN || span > Mod.HIST_DURATION_MAX)
                    {
                        this.durationTextH.Background = Brushes.Red;
                        this.durationTextM.Background = Brushes.Red;
                        this.durationTextS.Background = Brushes.Red;
                    }
                    else
                    {
                        if (span == Mod.HIST_DURATION_DEFAULT)
                        {
                            this.durationTextH.Background = Brushes.Green;
                            this.durationTextM.Background = Brushes.Green;
                            this.durationTextS.Background = Brushes.Green;
                        }
                        else
                        {
                            this.durationTextH.Background = Brushes.Yellow;
                            this.durationTextM.Background = Brushes.Yellow;
                            this.durationTextS.Background = Brushes.Yellow;
                        }

                        this.On_tagConfigChanged(EventArgs.Empty);
                    }
                }
            }
            catch (NullReferenceException)
            {
                // Ends without a colour change and without raising the event, as for the start
                // time.
                return;
            }
            catch (ArgumentOutOfRangeException)
            {
                // Thrown by the TimeSpan constructor when the parts are too large to represent.
                this.durationTextH.Background = Brushes.Red;
                this.durationTextM.Background = Brushes.Red;
                this.durationTextS.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Sets a 6:00:00 start and a 12:00:00 duration. It changes only the six time boxes,
        /// leaving the time-zone radios and the depth box as they are.
        /// </summary>
        private void DefaultsButton_Click(object sender, RoutedEventArgs e)
        {
            this.startTextH.Text = "6";
            this.startTextM.Text = "0";
            this.startTextS.Text = "0";

            this.durationTextH.Text = "12";
            this.durationTextM.Text = "0";
            this.durationTextS.Text = "0";
        }
    }
}
