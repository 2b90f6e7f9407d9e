/*
 * Builds one list row for a daily summary: status, noon time, day length, average temperature, two
 * voltages and avgMag. A row is made either from values already parsed, which are stored in the
 * public fields and formatted into the labels, or from one comma-separated line. In the line case,
 * fields 9 to 15 go into the labels as text and are then parsed back from the labels into the
 * fields. A line that fails to parse still yields a row, marked invalid.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Globalization;



using SOLLATRA.SeaTag.SeaLib.Config;
using SOLLATRA.SeaTag.SeaLib.Positioning;



namespace SOLLATRA.SeaTrack
{
    /// <summary>
    /// Interaction logic for DailyPacketListItem.xaml
    /// </summary>
    public partial class DailyPacketListItem : UserControl
    {
        /// <summary>
        /// The public fields hold the numeric values behind the labels, so callers can read a row's
        /// data without parsing label text.
        /// </summary>
        public byte status;
        public DateTime noon;
        public TimeSpan dayLength;
        public double avgTemp;
        public double avgCapV;
        public double avgSolV;
        public int avgMag;




        public DailyPacketListItem()
        {
            InitializeComponent();
        }

        public DailyPacketListItem(byte astatus, DateTime aNoon, TimeSpan aDayLength, double aAvgTemp, double aAvgCapV, double aAvgSolV, int aAvgMag)
        {
            InitializeComponent();

            status     = astatus;
            noon       = aNoon;
            dayLength  = aDayLength;
            avgTemp    = aAvgTemp;
            avgCapV    = aAvgCapV;
            avgSolV    = aAvgSolV;
            avgMag     = aAvgMag;

            _noonTime.Content   = noon.ToShortTimeString();
            _status.Content     = status.ToString();
            _dayLength.Content  = dayLength.ToString();
            // "F" uses two decimals in the current culture, so 21.456 shows as 21.46.
            _avgTemp.Content    = avgTemp.ToString("F");
            _avgCapV.Content    = avgCapV.ToString("F");
            _avgSolV.Content    = avgSolV.ToString("F");
            _avgMag.Content     = avgMag.ToString();
        }


        public DailyPacketListItem(string line)
        {
            InitializeComponent();

            // Indices 9 to 15 are read, so a line needs at least 16 fields; a shorter line throws
            // inside the try and ends in the catch.
            string[] data = line.Split(',');		// Parse line into individual values
            try
            {
                _status.Content     = data[9];
                _noonTime.Content   = data[10];
                _dayLength.Content  = data[11];
                _avgTemp.Content    = data[12];
                // The field holds an integer in thousandths of a volt, so "3712" is shown as
                // 3.712. It is formatted with InvariantCulture so that the parse back below reads
                // the same text.
                _avgCapV.Content    = (int.Parse(data[13]) / 1000.0).ToString(CultureInfo.InvariantCulture);
                // This applies the same thousandths-to-volts scaling as the line above.
                _avgSolV.Content    = (int.Parse(data[14]) / 1000.0).ToString(CultureInfo.InvariantCulture);
                _avgMag.Content     = data[15];	    

                status     = byte.Parse  ( _status.Content.ToString());
                // The en-US culture makes noon parse the same way whatever the machine's culture
                // is.
                noon       = DateTime.Parse(_noonTime.Content.ToString(), CultureInfo.CreateSpecificCulture("en-US"));
                dayLength  = TimeSpan.Parse(_dayLength.Content.ToString());
                avgCapV    = double.Parse(_avgCapV.Content.ToString(), CultureInfo.InvariantCulture);
                avgSolV    = double.Parse(_avgSolV.Content.ToString(), CultureInfo.InvariantCulture);
                avgTemp    = double.Parse(_avgTemp.Content.ToString(), CultureInfo.InvariantCulture);
                avgMag     = int.Parse   (_avgMag.Content.ToString());

                // perform temp-mag compensation if selected
                //
                if (ApplicationConfig.data.magTempCompensation)
                {
                    // The compensation reads avgTemp, so the temperature must be parsed before
                    // this step.
                    avgMag = MagTempCompensation.compensate(avgTemp, avgMag);
                    _avgMag.Content = avgMag.ToString();
                }
            }
            catch 
            { 
                // Any failure lands here. _status keeps its text, and fields set before the
                // failure keep their values while the rest stay at defaults.
                _noonTime.Content   = "invalid entry";
                _dayLength.Content  = "";
                _avgTemp.Content    = "";
                _avgCapV.Content    = "";
                _avgSolV.Content    = "";
                _avgMag.Content     = "";
            }
        }
    }
}
