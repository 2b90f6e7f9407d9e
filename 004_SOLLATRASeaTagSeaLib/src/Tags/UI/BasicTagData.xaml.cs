/*
 * WPF control that shows a tag's basic configuration: model, hardware and software revisions,
 * clock time and date, clock offset, serial number, packet count and how full its log memory is.
 * UpdateSafe and UpdateStatusSafe can be called from any thread; they queue Update or CheckClear
 * onto the control's dispatcher through delegates built in the constructor. UpdateSafe stores the
 * sending tag first, and Update later reads that stored tag. CheckClear blanks every field when
 * the dock enters DetectTag, Disconnected or Sleep.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;

using SOLLATRA.SeaTag.SeaLib.Docks;

namespace SOLLATRA.SeaTag.SeaLib.Tags.UI
{
    /// <summary>
    /// Interaction logic for BasicTagData.xaml
    /// </summary>
    public partial class BasicTagData : UserControl
    {
        private delegate void UpdateStatus(object sender, opStateChangedEventArgs e);
        private UpdateStatus UpdateStatusHandler;
        private delegate void UpdateTagData(object sender, EventArgs e);
        private UpdateTagData UpdateHandler;

        public void UpdateStatusSafe(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, UpdateStatusHandler, this, new object[] { e });
        }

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

        public BasicTagData()
        {
            // The handler delegates are created once here so the Safe methods can pass them to
            // Dispatcher.BeginInvoke.
            UpdateStatusHandler = new UpdateStatus(CheckClear);
            UpdateHandler = new UpdateTagData(Update);
            InitializeComponent();
        }

        public void UpdateSafe(object sender, EventArgs e)
        {
            // The tag is stored on the calling thread before queuing, so a queued Update shows
            // whichever tag was stored last, not necessarily this call's sender.
            tag = sender as Tag;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, UpdateHandler, this, new object[] { e });
        }

        private Tag tag;

        public void Update(object sender, EventArgs e)
        {
            Tag.BasicConfig bConfig = tag.basicConfig;

            Model.Content = tag._Model.ToString();
            HWRev.Content = bConfig.HWRev.ToString();

            // The revision is divided by 100, so a SWRev of 123 displays as 1.23.
            SWVer.Content = bConfig.SWRev / 100.0;

            // Clock is a count of seconds added to Packet.start.
            Time.Content = Packet.start.AddSeconds(bConfig.Clock).ToShortTimeString();
            Date.Content = Packet.start.AddSeconds(bConfig.Clock).ToShortDateString();
            // Seconds are split into minutes and remainder, so an offset of 125 displays as
            // "2m5s".
            ClockOffset.Content = ((int)bConfig.ClockOffset / 60).ToString() + "m" + ((int)bConfig.ClockOffset % 60).ToString() + "s";

            SN.Content = tag.ID.ToString();
            PacketCount.Content = bConfig.ExpectedPacketCount.ToString();

            try
            {
                // For these models the fill is packets times daily packet size over LogTotal; for
                // example, 10 × 20 / 1000 × 100 gives 20%.
                if (tag._Model == Tags.Tag.TagModel.SGEO || tag._Model == Tags.Tag.TagModel.GEO
                    || tag._Model == Tags.Tag.TagModel.GEO_B)
                {
                    Memory.Value = (double)bConfig.ExpectedPacketCount * bConfig.DailyPacketSize / bConfig.LogTotal * 100;
                }
                else
                {
                    Memory.Value = (double)bConfig.ExpectedPacketCount / bConfig.LogTotal * 100;     
                }
            }
            catch
            {
                // Any exception during the calculation leaves the bar at 0.
                Memory.Value = 0;
            }

            Memory.ToolTip = (int)Memory.Value + "% full (" + bConfig.ExpectedPacketCount + " data packets), log total: " + bConfig.LogTotal;
            // The bar is red at 80% or more, yellow from 50% to below 80%, and green below 50%.
            if (Memory.Value >= 80)
            {
                Memory.Foreground = System.Windows.Media.Brushes.Red;
            }
            else if (Memory.Value >= 50)
            {
                Memory.Foreground = System.Windows.Media.Brushes.Yellow;
            }
            else
            {
                Memory.Foreground = System.Windows.Media.Brushes.Green;
            }
        }
        public void Clear()
        {
            Model.Content = "";
            HWRev.Content = "";
            SWVer.Content = "";
            Time.Content = "";
            Date.Content = "";
            ClockOffset.Content = "";
            SN.Content = "";
            Memory.Value = 0;
            // The packet count resets to "0" rather than to blank.
            PacketCount.Content = "0";
        }
    }
}
