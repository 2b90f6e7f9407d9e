using System;
using System.Globalization;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using SOLLATRA.SeaTag.SeaLib.Config;
using SOLLATRA.SeaTag.SeaLib.Positioning;

namespace SOLLATRA.SeaTrack
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: opens a tag log, lists its daily and sensor packets,
    /// estimates a position for each day and plots it on the map.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // compensate() leaves readings as they are until the curve file is loaded
            if (ApplicationConfig.data.magTempCompensation)
                MagTempCompensation.init();
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "Open tag log";
            dialog.Filter = "Tag logs (*.csv;*.txt)|*.csv;*.txt|All files (*.*)|*.*";
            if (dialog.ShowDialog(this) != true)
                return;

            dailyList.Items.Clear();
            sensorList.Items.Clear();
            positionList.Items.Clear();
            worldMap.reset();

            // A drawn box bounds the latitude search.
            double y1 = 0, y2 = 0;
            bool boxDrawn = worldMap.drawState == 4 && double.TryParse(worldMap.y_start.Text, out y1) && double.TryParse(worldMap.y_end.Text, out y2);
            if (boxDrawn)
            {
                worldMap.latMin = Math.Min(y1, y2);
                worldMap.latMax = Math.Max(y1, y2);
            }

            foreach (string line in File.ReadLines(dialog.FileName))
            {
                if (line.Contains("PACKET_DAILY"))
                {
                    DailyPacketListItem daily = new DailyPacketListItem(line);
                    dailyList.Items.Add(daily);

                    PositionListItem position = EstimatePosition(daily, boxDrawn);
                    if (position != null)
                    {
                        positionList.Items.Add(position);
                        worldMap.plotPoint(position);
                    }
                }
                else
                {
                    try
                    {
                        sensorList.Items.Add(new SensorPacketListItem(line));
                    }
                    catch
                    {
                        // not a sensor packet line
                    }
                }
            }
        }

        /// <summary>
        /// Longitude from the noon time, latitude from the day length on that date. Returns null
        /// when the row lacks them or no latitude matches within the box.
        /// </summary>
        private PositionListItem EstimatePosition(DailyPacketListItem daily, bool boxDrawn)
        {
            if (daily.dayLength == TimeSpan.Zero)
                return null;

            double lon = GeoMag.noonToLongitude(daily.noon);
            string latitudes = GeoMag.latitudeMatch(daily.noon.Year, daily.noon.Month, daily.noon.Day, lon, daily.dayLength.TotalHours);
            foreach (string text in latitudes.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                double lat;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out lat) &&
                    (!boxDrawn || (lat >= worldMap.latMin && lat <= worldMap.latMax)))
                    return new PositionListItem(daily.noon.Date, lat, lon);
            }
            return null;
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            About about = new About();
            about.Owner = this;
            about.ShowDialog();
        }
    }
}
