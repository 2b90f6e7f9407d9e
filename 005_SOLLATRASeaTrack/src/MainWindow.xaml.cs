using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using SOLLATRA.SeaTag.SeaLib.Config;
using SOLLATRA.SeaTag.SeaLib.Positioning;

namespace SOLLATRA.SeaTrack
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: opens a tag log, lists its daily and sensor packets,
    /// estimates a position for each day from the map's inputs and plots it on the map.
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

            // A drawn box bounds the latitude search and the longitudes kept.
            double x1 = 0, x2 = 0, y1 = 0, y2 = 0;
            bool boxDrawn = worldMap.drawState == 4 && double.TryParse(worldMap.y_start.Text, out y1) && double.TryParse(worldMap.y_end.Text, out y2) &&
                            double.TryParse(worldMap.x_start.Text, out x1) && double.TryParse(worldMap.x_end.Text, out x2);
            if (boxDrawn)
            {
                worldMap.latMin = Math.Min(y1, y2);
                worldMap.latMax = Math.Max(y1, y2);
                worldMap.lonMin = Math.Min(x1, x2);
                worldMap.lonMax = Math.Max(x1, x2);
            }

            // The map's other inputs. A checked control whose text doesn't parse counts as unchecked.
            int clockOffset = 0, maxDistance = 0, averaging = 0;
            double fixedLat = 0, fixedLon = 0;
            if (worldMap.ClockOffCheckBox.IsChecked == true)
                int.TryParse(worldMap.ClockOffValueText.Text, out clockOffset);
            worldMap.magOffset = 0;
            if (worldMap.fixMagOffCheckBox.IsChecked == true)
                int.TryParse(worldMap.fixMagOffValueText.Text, out worldMap.magOffset);
            bool latFixed = worldMap.fixLatCheckBox.IsChecked == true && worldMap.checkLatText(worldMap.fixLatValueText) && double.TryParse(worldMap.fixLatValueText.Text, out fixedLat);
            bool lonFixed = worldMap.fixLonCheckBox.IsChecked == true && worldMap.checkLonText(worldMap.fixLonValueText) && double.TryParse(worldMap.fixLonValueText.Text, out fixedLon);
            bool distanceFilter = worldMap.distFilterCheckBox.IsChecked == true && int.TryParse(worldMap.dailyDistFilterText.Text, out maxDistance);
            bool averaged = worldMap.avgFilterCheckBox.IsChecked == true && int.TryParse(worldMap.averagingText.Text, out averaging) && averaging > 0;
            DateTime? startDate = worldMap.startDateFilterCheckBox.IsChecked == true ? worldMap.startDateCalendar.SelectedDate : null;
            DateTime? endDate = worldMap.endDateFilterCheckBox.IsChecked == true ? worldMap.endDateCalendar.SelectedDate : null;

            List<PositionListItem> passed = new List<PositionListItem>();
            PositionListItem lastPlotted = null;
            foreach (string line in File.ReadLines(dialog.FileName))
            {
                if (line.Contains("PACKET_DAILY"))
                {
                    DailyPacketListItem daily = new DailyPacketListItem(line);
                    dailyList.Items.Add(daily);

                    // A row that lacks its values, or whose noon falls outside the chosen dates (an
                    // unset date compares false), gets no position.
                    if (daily.dayLength == TimeSpan.Zero || daily.noon.Date < startDate || daily.noon.Date > endDate)
                        continue;

                    DateTime noon = daily.noon.AddSeconds(clockOffset);
                    double lon = lonFixed ? fixedLon : GeoMag.noonToLongitude(noon);
                    // A longitude outside the box is dropped before any latitude search is started.
                    if (boxDrawn && (lon < worldMap.lonMin || lon > worldMap.lonMax))
                        continue;
                    // Latitude: the fixed one, else where the field strength matches within the box,
                    // else from the day length.
                    double? lat = null;
                    if (latFixed)
                        lat = fixedLat;
                    else if (boxDrawn)
                        lat = FirstLatitude(GeoMag.magMatch(noon, lon, daily.avgMag + worldMap.magOffset, worldMap.latMax, worldMap.latMin), boxDrawn);
                    if (lat == null)
                        lat = FirstLatitude(GeoMag.latitudeMatch(noon.Year, noon.Month, noon.Day, lon, daily.dayLength.TotalHours), boxDrawn);
                    if (lat == null)
                        continue;

                    PositionListItem position = new PositionListItem(noon.Date, lat.Value, lon);
                    if (distanceFilter && lastPlotted != null && GeoMath.DistLatLon(lastPlotted._lat, lastPlotted._lon, position._lat, position._lon) > maxDistance)
                        continue;
                    passed.Add(position);
                    if (averaged)
                    {
                        List<PositionListItem> recent = passed.Skip(Math.Max(0, passed.Count - averaging)).ToList();
                        position = new PositionListItem(noon.Date, recent.Average(p => p._lat), recent.Average(p => p._lon));
                    }
                    positionList.Items.Add(position);
                    worldMap.plotPoint(position);
                    lastPlotted = position;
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
        /// The first latitude in a latitude search's output (one per line), within the drawn box
        /// when there is one; null when there is none.
        /// </summary>
        private double? FirstLatitude(string latitudes, bool boxDrawn)
        {
            foreach (string text in latitudes.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                double lat;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out lat) &&
                    (!boxDrawn || (lat >= worldMap.latMin && lat <= worldMap.latMax)))
                    return lat;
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
