/*
 * Builds a KML document describing a set of points and writes it to disk. Callers construct a
 * KMLPointList around a list of KMLCoordinates, optionally set the file name, name and
 * description, then call Save. Save walks the list in order and emits one Placemark per entry,
 * each with a name, a description, an optional date stamp, a fixed LookAt view, a fixed icon style
 * and a Point. Nothing is read back from the file.
 */
namespace SOLLATRA.SeaTag.SeaLib.Positioning
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using System.IO;
    using SOLLATRA.SeaTag.SeaLib;

    /// <summary>
    /// A class used to create a KML file for viewing the positions
    /// and other points in Google Earth
    /// </summary>
    public class KMLPointList
    {
        //
        // http://code.google.com/apis/kml/documentation/kmlfiles/def_bal_t_r_tab-tuto-kml-file-un-kml-pl.html
        // https://developers.google.com/kml/documentation/kml_tut#kml_doc
        // http://code.google.com/apis/kml/documentation/kmlreference.html#placemark
        //

        /// <summary>
        /// List of Points
        /// </summary>
        private List<KMLCoordinates> _Coords = new List<KMLCoordinates>();

        /// <summary>
        /// Type of Altitude orientation
        /// </summary>
        private KMLAltitudeMode _AltitudeMode = KMLAltitudeMode.ClampToGround;

        /// <summary>
        /// KML File Name
        /// </summary>
        private string _KMLFileName = "Point.kml";

        /// <summary>
        /// Point Name
        /// </summary>
        private string _Name = "";

        /// <summary>
        /// Text for the placemark description
        /// </summary>
        private string _Description = "";

        /// <summary>
        /// The list is held by reference, so entries the caller adds to or removes from it before
        /// Save still appear in the output.
        /// </summary>
        public List<KMLCoordinates> Coords
        {
            get { return _Coords; }
            set { _Coords = value; }
        }

        public KMLAltitudeMode AltitudeMode
        {
            get { return _AltitudeMode; }
            set { _AltitudeMode = value; }
        }

        /// <summary>
        /// A relative name such as the default is resolved against the process's current directory
        /// when Save opens the file.
        /// </summary>
        public string KMLFileName
        {
            get 
            { 
                return _KMLFileName; 
            }
            set 
            { 
                _KMLFileName = value; 
            }
        }
        
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }

        /// <summary>
        /// With this constructor Name and Description stay empty strings, so the document-level
        /// name and description elements are written empty.
        /// </summary>
        public KMLPointList(List<KMLCoordinates> Coords)
        {
            _Coords = Coords;
        }

        public KMLPointList(List<KMLCoordinates> Coords, string Name)
        {
            _Name = Name;
            _Coords = Coords;
        }


        public KMLPointList(List<KMLCoordinates> Coords, string Name, string Description)
        {
            _Description = Description;
            _Name = Name;
            _Coords = Coords;
        }



        /// <summary>
        /// Save to KML
        /// </summary>
        public void Save()
        {
            string FileName = _KMLFileName;

            // A null encoding makes XmlTextWriter write UTF-8, and an existing file with this name
            // is overwritten.
            XmlTextWriter wtr = new XmlTextWriter(FileName, null);

            //Format the xml file with indenting
            wtr.Formatting = Formatting.Indented;
            // With Indented formatting, each nesting level is prefixed by newline characters
            // instead of spaces.
            wtr.IndentChar = '\n';

            //Docuement node
            wtr.WriteStartElement("kml", "http://earth.google.com/kml/2.1");
            wtr.WriteStartElement("Document");

            //Add the description
            wtr.WriteStartElement("name");
            wtr.WriteString(_Name);
            wtr.WriteEndElement();
            //Add the description
            wtr.WriteStartElement("description");
            wtr.WriteString(_Description);
            wtr.WriteEndElement();

            // Placemarks appear in list order; an empty list gives a document holding only its
            // name and description.
            foreach (KMLCoordinates curCoords in _Coords)
            {
                //List node
                wtr.WriteStartElement("Placemark");
                //Add the name
                wtr.WriteStartElement("name");
                wtr.WriteString(curCoords.Name);
                wtr.WriteEndElement();

                //Add the description
                wtr.WriteStartElement("description");
                wtr.WriteString(curCoords.Description);
                wtr.WriteEndElement();

                //add time stamp
                if (curCoords.TimeStamp != default(DateTime))
                {
                    // The default DateTime value marks a point with no time, so no TimeStamp is
                    // written for it. Only the date is kept, with month and day zero-padded, so 7
                    // March 2014 becomes 2014-03-07 and the time of day is dropped.
                    int iMonth, iDay;
                    iMonth = curCoords.TimeStamp.Month;
                    iDay = curCoords.TimeStamp.Day;
                    wtr.WriteStartElement("TimeStamp");
                    wtr.WriteStartElement("when");
                    string DateString = curCoords.TimeStamp.Year.ToString() + '-';
                    if (iMonth < 10)
                        DateString += '0';
                    DateString += iMonth.ToString() + '-';
                    if (iDay < 10)
                        DateString += '0';
                    DateString += iDay.ToString();
                    wtr.WriteString(DateString);
                    wtr.WriteEndElement();
                    wtr.WriteEndElement();
                }

                //List node
                wtr.WriteStartElement("LookAt");

                //Add the longitude
                wtr.WriteStartElement("longitude");
                // The invariant culture keeps the decimal separator a period whatever the
                // machine's regional settings.
                wtr.WriteString(curCoords.Longitude.ToString(CultureInfo.InvariantCulture));
                wtr.WriteEndElement();
                //Add the latitude
                wtr.WriteStartElement("latitude");
                wtr.WriteString(curCoords.Latitude.ToString(CultureInfo.InvariantCulture));
                wtr.WriteEndElement();

                // these two lines are required to make little icons
                wtr.WriteStartElement("range");
                // The camera view is the same for every placemark: 400 metres away, looking
                // straight down, facing north.
                wtr.WriteString("400");
                wtr.WriteEndElement();
                wtr.WriteStartElement("tilt");
                wtr.WriteString("0");
                wtr.WriteEndElement();
                wtr.WriteStartElement("heading");
                wtr.WriteString("0");
                wtr.WriteEndElement();

                // Closes LookAt. Each WriteEndElement closes the most recently opened element, so
                // opens and closes must stay paired when elements are added.
                wtr.WriteEndElement();

                // Every placemark carries its own inline style with the same colour and target
                // icon, so all points look alike.
                wtr.WriteStartElement("Style");

                wtr.WriteStartElement("IconStyle");
                wtr.WriteStartElement("color");
                wtr.WriteString("ffbdff41");
                wtr.WriteEndElement();
                wtr.WriteStartElement("Icon");
                wtr.WriteStartElement("href");
                wtr.WriteString("http://maps.google.com/mapfiles/kml/shapes/target.png");
                // These four closes end href, Icon, IconStyle and Style in that order.
                wtr.WriteEndElement();
                wtr.WriteEndElement();
                wtr.WriteEndElement();
                wtr.WriteEndElement();

                //Point node
                wtr.WriteStartElement("Point");
                //Add the X,Y and Z coordinates
                wtr.WriteStartElement("coordinates");
                // KML expects longitude, then latitude, then altitude, separated by commas with no
                // spaces.
                wtr.WriteString(curCoords.Longitude.ToString(CultureInfo.InvariantCulture) + ',' + curCoords.Latitude.ToString(CultureInfo.InvariantCulture) + ',' + curCoords.Altitude.ToString(CultureInfo.InvariantCulture));
                wtr.WriteEndElement();
                
                //Close the List node
                wtr.WriteEndElement();

                // Closes this entry's Placemark; the close just before it ends Point.
                wtr.WriteEndElement();
            }
            //Close the document node
            wtr.WriteEndElement();
            //Close the kml node
            wtr.WriteEndElement();

            // Close flushes the remaining output and releases the file.
            wtr.Close();
        }
    }
}
