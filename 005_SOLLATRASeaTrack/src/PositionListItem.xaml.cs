using System;
using System.Globalization;
using System.Windows.Controls;

namespace SOLLATRA.SeaTrack
{
    /// <summary>
    /// Interaction logic for PositionListItem.xaml: one estimated position, as WorldMap.plotPoint
    /// plots it.
    /// </summary>
    public partial class PositionListItem : UserControl
    {
        public DateTime _date;		// day the position belongs to
        public double _lat;		    // latitude (degrees, north positive)
        public double _lon;		    // longitude (degrees, east positive)

        public PositionListItem(DateTime aDate, double aLat, double aLon)
        {
            _date = aDate;
            _lat = aLat;
            _lon = aLon;

            InitializeComponent();
            date.Content = _date.Month + "/" + _date.Day + "/" + _date.Year;
            lat.Content = _lat.ToString("F2", CultureInfo.InvariantCulture);
            lon.Content = _lon.ToString("F2", CultureInfo.InvariantCulture);
        }
    }
}
