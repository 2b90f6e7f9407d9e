/*
 * Estimates a tag's position from its daily log packets. noonToLongitude turns the UTC time of
 * local solar noon into a longitude. magMatch and latitudeMatch pass a search to external helper
 * programs on the command line and return their standard output as text. processLog parses one
 * PACKET_DAILY line, counts it, sets the longitude on the caller's KMLCoordinates and builds a
 * readable summary.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;

namespace SOLLATRA.SeaTag.SeaLib.Positioning
{
    public class GeoMag
    {
        public static DateTime epoch = new DateTime(1970, 1, 1);
        public static int packetCount = 0;

        public static double stepSize = 0.01;
        public static int match_threshold = 30;

        /// <summary>
        /// Reads the hour, minute and second as UTC, adds a day-of-year correction in minutes, then
        /// converts the offset from 12:00 into degrees at 15 per hour, east positive. With a
        /// correction of 0, noon seen at 14:00:00 gives 840 minutes, 14 h, 12 - 14 = -2 h, so -30
        /// degrees; noon at 09:00 gives +45. Milliseconds are ignored.
        /// </summary>
        public static double noonToLongitude(DateTime noonDate)
        {
            double longitude = 0;
            
            //Day of Year
            double x = (2 * Math.PI * noonDate.DayOfYear) / 365.242;
            
            //Adjust for Earth's elliptatical rotation
            double dayOfYearCorrection = (-7.655 * Math.Sin(x) + 9.873 * Math.Sin(2 * x + 3.588));

            //Finding greenwich noon
            longitude = 60 * noonDate.Hour + noonDate.Minute + noonDate.Second / 60.0;

            //Adjusting for more accurate solar noon
            longitude += dayOfYearCorrection;
           
            //Convert minutes to hours
            longitude /= 60;

            //Converting UTC time to Solar Noon
            longitude = 12 - longitude;

            //Convert hours to degrees
            longitude = longitude * 360 / 24;

            return longitude;
        }

        /// <summary>
        /// returns string of Latitutes where lat/lon meet optimal magnetic field
        /// </summary>
        /// <param name="day">Day to return desired magnetic field on</param>
        public static string magMatch(DateTime day, double lon, int magStr, double latMax, double latMin)
        {
            string response = "";
            string helperPath = "Resources\\geomag_search\\geomag_search.exe";
            ProcessStartInfo startInfo = new ProcessStartInfo(helperPath);
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            startInfo.WorkingDirectory = "Resources\\geomag_search";
            startInfo.UseShellExecute = false;
            Process process = null;

            // The helper takes, in this order and separated by spaces: latMin, latMax, lon, a
            // fixed 0, magStr, month, day and year.
            startInfo.Arguments = latMin + " " + latMax + " " + lon + " " + 0 + " " + (magStr) + " " + day.Month + " " + day.Day + " " + day.Year;

            Console.WriteLine(startInfo.Arguments);

            try
            {
                process = Process.Start(startInfo);

                StreamReader myStreamReader = process.StandardOutput;

                // Waits at most 30 seconds; if the helper is still running, response stays "" and
                // the process is left running. Output is read only after it exits. A start
                // failure, such as a missing executable, is shown in a message box and also yields
                // "".
                process.WaitForExit(30000);
                if (process.HasExited)
                {
                    response = myStreamReader.ReadToEnd();
                    if (response != "")
                    {
                        Console.WriteLine(response);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }


            return response;
        }

        public static string latitudeMatch(int year, int month, int day, double lon, double dayLength)
        {
            string response = "";
            string helperPath = "Resources\\daylen_search\\daylen_search.exe";
            ProcessStartInfo startInfo = new ProcessStartInfo(helperPath);

            // Arguments are year, month, day, dayLength and lon. Unlike magMatch, no working
            // directory is set; the same 30-second rule applies.
            startInfo.Arguments = year + " " + month + " " + day + " " + dayLength + " " + lon;

            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            Process process = null;

            try
            {
                process = Process.Start(startInfo);

                StreamReader myStreamReader = process.StandardOutput;
                
                process.WaitForExit(30000);

                if (process.HasExited)
                    response = myStreamReader.ReadToEnd();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return response;
        }

        public static string processLog(string logEntry, ref KMLCoordinates kmlCoordinate, double _latMax, double _latMin, int dayMin)
        {
            string finalResult = "";
            DateTime recordDate;
            TimeSpan dayLength;
            double temperature;
            int capVoltage;
            int panelVoltage;
            int Bint;

            try
            {
                if (logEntry.Contains("PACKET_DAILY"))
                {
                    // Fields 10 to 15 hold noon time, day length, temperature, capacitor voltage,
                    // panel voltage and magnetic field. A line with fewer fields, or one that
                    // fails to parse, lands in the catch and returns "" without being counted.
                    string[] logEntryArr = logEntry.Split(',');

                    recordDate = DateTime.Parse(logEntryArr[10]);
                    dayLength = TimeSpan.Parse(logEntryArr[11]);
                    temperature = Double.Parse(logEntryArr[12]);
                    capVoltage = Int32.Parse(logEntryArr[13]);
                    panelVoltage = Int32.Parse(logEntryArr[14]);
                    Bint = Int32.Parse(logEntryArr[15]);


                    // Counted even when the day length below is too short to use.
                    packetCount++;

                   
                    // dayMin is in seconds; a day that is shorter or equal leaves kmlCoordinate
                    // untouched and returns "". Only Longitude is set here.
                    if (dayLength.TotalSeconds > dayMin)
                    {
                        kmlCoordinate.Longitude = noonToLongitude(recordDate);
                        // Readings are stored in thousandths: temperature 21500 prints 21.500°c
                        // and capacitor 3300 prints 3.300V. Bint is printed as is.
                        finalResult = "Noon time(UTC): " + recordDate.ToString() + "\n" +
                                "Day length: " + dayLength.ToString() + "h\n" +
                                "Average Temperature: " + (temperature / 1000).ToString("F3") + '°' + "c" + "\n" +
                                "Average Capacitor Voltage: " + (capVoltage / 1000.0).ToString("F3") + "V" + "\n" +
                                "Average solar panel voltage (mV)" + (panelVoltage / 1000.0).ToString("F3") + "V" + "\n" +
                                "Average Magnetic field amplitude: " + Bint.ToString() + "nT\n";

                    }

                   
                }
            }
            catch { }

            return finalResult;

        }
    }
}
