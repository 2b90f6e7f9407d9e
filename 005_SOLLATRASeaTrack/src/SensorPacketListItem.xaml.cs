using System;
using System.Windows.Controls;

using System.Globalization;

using SOLLATRA.SeaTag.SeaLib.Config;
using SOLLATRA.SeaTag.SeaLib.Positioning;

namespace SOLLATRA.SeaTrack
{
    /// <summary>
    /// Interaction logic for SensorPacketListItem.xaml
    /// </summary>
    public partial class SensorPacketListItem : UserControl
    {
        public DateTime _time;		// embedded packet time
        public double _temp;		// temperaur (C)
        public double _capV;		// capacitor voltage (V)
        public double _solarV;		// solar panel voltage (V)
        public int _magX;		    // magnet x
        public int _magY;		    // magnet y
        public int _magZ;		    // magnet z
        public int _magAmp;		    // magnet amplitude




        public SensorPacketListItem()
        {
            InitializeComponent();
        }

        public SensorPacketListItem(string line)
        {
            // Unlike the daily row, nothing here is caught. A short or malformed line throws out
            // of the constructor to the caller.
            string[] data = line.Split(',');	    // Parse line into individual values
            _time = DateTime.Parse(data[1], CultureInfo.CreateSpecificCulture("en-US")); // Decimal point could be "." or ",", depending on specific culture settings
            _temp = double.Parse(data[2], CultureInfo.InvariantCulture);			// Fix by specifying "InvariantCulture"
            _capV = int.Parse(data[3]) / 1000.0;
            _solarV = int.Parse(data[4]) / 1000.0;
            _magX = int.Parse(data[5]);
            _magY = int.Parse(data[6]);
            _magZ = int.Parse(data[7]);
            _magAmp = int.Parse(data[8]);

            // perform temp-mag compensation if selected
            //
            if (ApplicationConfig.data.magTempCompensation)
            {
                // Each axis and the amplitude are compensated on their own against the same packet
                // temperature.
                _magX   = MagTempCompensation.compensate(_temp, _magX);
                _magY   = MagTempCompensation.compensate(_temp, _magY);
                _magZ   = MagTempCompensation.compensate(_temp, _magZ);
                _magAmp = MagTempCompensation.compensate(_temp, _magAmp);
            }

            // The labels exist only after InitializeComponent, so UpdateTextFields must follow it.
            InitializeComponent();
            UpdateTextFields();
        }



        // Update the text fields within this list item according to current values
        public void UpdateTextFields()
        {
            // The date is always built as month/day/year, whatever the current culture.
            date.Content    = _time.Month + "/" + _time.Day + "/" + _time.Year;
            time.Content    = _time.ToShortTimeString();
            temp.Content    = _temp.ToString("F", CultureInfo.InvariantCulture);
            capV.Content    = _capV.ToString("F", CultureInfo.InvariantCulture);
            solarV.Content  = _solarV.ToString("F", CultureInfo.InvariantCulture);
            magX.Content    = _magX;
            magY.Content    = _magY;
            magZ.Content    = _magZ;
            mag.Content     = _magAmp;
        }
    }
}
