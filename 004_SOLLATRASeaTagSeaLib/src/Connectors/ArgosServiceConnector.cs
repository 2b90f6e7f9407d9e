/*
 * Fetches tracking data from the Argos web service by posting hand-built SOAP 1.2 envelopes to the
 * address in the ArgosUrl app setting. GetArgosCSV and GetArgosKML each build and send their
 * request, then read the whole response as text. Both turn an authentication failure into an
 * ApplicationException and cut out what lies between the return tags. The CSV text goes through
 * ParseArgosCSV, which splits it into messages grouped by their second field. The KML text is
 * returned after undoing &lt; and &gt;. Connection failures are rethrown as ApplicationException
 * carrying only the original message.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security;
using System.Text;

namespace SOLLATRA.SeaTag.SeaLib.Connectors
{
    public class ArgosServiceConnector
    {
        /// <summary>
        /// SecurityElement.Escape replaces XML special characters in the credentials and program
        /// number so they cannot break the markup. The showHeader flag matters because
        /// ParseArgosCSV treats the first line of the reply as column names.
        /// </summary>
        public static string GenerateGetCSVRequest(string user, string pass, string programId, int days)
        {
            string request = "";
            request += "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\">\n";
            request += "<s:Body xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\n";
            request += "<csvRequest xmlns=\"http://service.dataxmldistribution.argos.cls.fr/types\">\n";
            request += "<username>" + SecurityElement.Escape(user) + "</username>\n";
            request += "<password>" + SecurityElement.Escape(pass) + "</password>\n";
            request += "<programNumber>" + SecurityElement.Escape(programId) + "</programNumber>\n";
            request += "<nbDaysFromNow>" + days + "</nbDaysFromNow>\n";
            request += "<displayLocation>true</displayLocation>\n";
            request += "<displayRawData>true</displayRawData>\n";
            request += "<showHeader>true</showHeader>\n";
            request += "</csvRequest>\n";
            request += "</s:Body>\n";
            request += "</s:Envelope>\n";
            return request;
        }

        /// <summary>
        /// The returned lists nest groups, then messages, then field strings.
        /// </summary>
        public static List<List<List<string>>> GetArgosCSV(string user, string pass, int programID, int days)
        {
            string request = GenerateGetCSVRequest(user, pass, programID.ToString(), days);

            Stream receiveStream;
            HttpWebRequest httpWebRequest;
            HttpWebResponse httpWebResponse;

            try
            {
                Console.WriteLine("Connecting to argos and grabbing data");

                // A missing ArgosUrl setting gives null here, which makes WebRequest.Create throw;
                // the catch below rewraps that exception.
                httpWebRequest = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["ArgosUrl"]);
                httpWebRequest.ContentType = "application/soap+xml; charset=utf-8; action=\"Get%20Argos%20data%20on%20CSV%20format\"";
                httpWebRequest.Method = "POST";
                // Asks for a compressed reply and unpacks it.
                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                Stream requestStream = httpWebRequest.GetRequestStream();
                // The request text is encoded with the system's default code page before sending.
                requestStream.Write(Encoding.Default.GetBytes(request), 0, request.Length);

                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                receiveStream = httpWebResponse.GetResponseStream();
                if (receiveStream == null)
                {
                    throw new ApplicationException("The argos response stream was null");
                }
            }
            catch (Exception ex)
            {
                // Name resolution failures get a fixed message. Any other error keeps only its
                // message text, not its type or inner exception.
                if (ex.Message.Contains("could not be resolved"))
                {
                    throw new ApplicationException("Could not connect to server");
                }
                throw new ApplicationException(ex.Message);
            }
            Console.WriteLine("Splitting data.");

            string xmlData = "";
            var readBuffer = new byte[1024];
            try
            {
                int read = 0;
                // Bytes are decoded 1024 at a time as ASCII, so any byte above 127 becomes '?'. A
                // read error ends the loop quietly, and whatever was already read is still used.
                while ((read = receiveStream.Read(readBuffer, 0, readBuffer.Length)) > 0)
                {
                    xmlData += Encoding.ASCII.GetString(readBuffer, 0, read);
                }
            }
            catch (Exception)
            {
            }
            // A reply body containing this phrase becomes a credentials error before any parsing.
            if (xmlData.Contains("authentification error"))
            {
                throw new ApplicationException("Invalid username or password");
            }

            // The 8 skips the length of "<return>". For "<a><return>x;y</return>", start is 11 and
            // end is 14, giving "x;y". Without a closing tag, the text runs to one character
            // before the end.
            int start = xmlData.IndexOf("<return>") + 8;
            int end = xmlData.IndexOf("</return>");
            if (end == -1)
            {
                end = (xmlData.Length - 1);
            }

            string streamData = xmlData.Substring(start, (end - start));
            return ParseArgosCSV(streamData);
        }

        /// <summary>
        /// The text must contain a newline, since the header ends at the first field that holds
        /// one. Tracing "a;b\n1;2;\n3;4;\n": the header is a and b, and "1" starts the first
        /// message. "\n3" closes [1,2] and starts [3,4]. The final "\n" closes [3,4], leaving only
        /// an empty field, which is not added.
        /// </summary>
        public static List<List<List<string>>> ParseArgosCSV(string streamData)
        {
            var dataList = new List<List<List<string>>>
                               {
                                   new List<List<string>>()
                               };
            string[] singleData = streamData.Split(';');

            var headerlist = new List<string>();
            var singleMsg = new List<List<string>>();
            var msgStrings = new List<string>();
            int i = 0;

            for (i = 0; !singleData[i].Contains("\n"); i++)
            {
                headerlist.Add(singleData[i]);
            }
            headerlist.Add(singleData[i].Substring(0, singleData[i].IndexOf('\n')));
            singleData[i] = singleData[i].Substring(singleData[i].IndexOf('\n') + 1);
            // A field containing a newline is the first field of a new row, so the row built so
            // far is stored first. Then quotes and newlines in the field become spaces, and the
            // field is trimmed.
            for (; i < singleData.Length; i++)
            {
                if (singleData[i].Contains("\n"))
                {
                    singleMsg.Add(msgStrings);
                    msgStrings = new List<string>();
                }
                singleData[i] = singleData[i].Replace('"', ' ');
                singleData[i] = singleData[i].Replace('\n', ' ');
                singleData[i] = singleData[i].Trim();
                msgStrings.Add(singleData[i]);
            }
            // Data that does not end with a newline still holds its last message.
            if (msgStrings.Exists(field => field != ""))
            {
                singleMsg.Add(msgStrings);
            }
            // Groups messages by the integer in their second field, compared with the second field
            // of each group's first message. Text that doesn't parse counts as 0. Second fields 5,
            // 7, 5 give the groups [m1, m3] and [m2]. Every message needs at least two fields.
            for (i = 0; i < singleMsg.Count; i++)
            {
                int j = 0;
                // The first message always goes into the empty group created at the start, so j
                // stays 0.
                if (dataList[0].Count != 0)
                {
                    int programNumber;
                    int progNum = 0;
                    bool found = false;
                    int.TryParse(singleMsg[i][1], out progNum);
                    for (int k = 0; k < dataList.Count; k++)
                    {
                        int.TryParse(dataList[j][0][1], out programNumber);
                        if (progNum == programNumber)
                        {
                            found = true;
                            break;
                        }
                        j = j + 1;
                    }
                    if (!found)
                    {
                        dataList.Add(new List<List<string>>());
                        j = dataList.Count - 1;
                    }
                }
                dataList[j].Add(singleMsg[i]);
            }
            return dataList;
        }

        /// <summary>
        /// Uses the same escaping as the CSV request; platformID and days are unsigned numbers
        /// written as they are.
        /// </summary>
        public static string GenerateGetKMLRequest(string user, string pass, uint platformID, ushort days)
        {
            string request = "";
            request += "<soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:typ=\"http://service.dataxmldistribution.argos.cls.fr/types\">\n";
            request += "<soap:Header/>\n";
            request += "<soap:Body>\n";
            request += "<typ:kmlRequest>\n";
            request += "<typ:username>" + SecurityElement.Escape(user) + "</typ:username>\n";
            request += "<typ:password>" + SecurityElement.Escape(pass) + "</typ:password>\n";
            request += "<typ:platformId>" + platformID + "</typ:platformId>\n";
            request += "<typ:nbDaysFromNow>" + days + "</typ:nbDaysFromNow>\n";
            request += "<typ:displayDescription>true</typ:displayDescription>\n";
            request += "</typ:kmlRequest>\n";
            request += "</soap:Body>\n";
            request += "</soap:Envelope>\n";
            return request;
        }

        /// <summary>
        /// Sends the same headers as the CSV call, but returns the text between the return tags
        /// instead of parsed lists.
        /// </summary>
        public static string GetArgosKML(string user, string pass, uint platformID, ushort days)
        {
            string request = GenerateGetKMLRequest(user, pass, platformID, days);

            string xmlData = "";
            Stream receiveStream;
            HttpWebRequest httpWebRequest;
            HttpWebResponse httpWebResponse;

            try
            {
                Console.WriteLine("Connecting to argos and grabbing data");

                httpWebRequest = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["ArgosUrl"]);
                httpWebRequest.ContentType = "application/soap+xml; charset=utf-8; action=\"Get%20Argos%20data%20on%20CSV%20format\"";
                httpWebRequest.Method = "POST";
                // Asks for a compressed reply and unpacks it.
                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(Encoding.Default.GetBytes(request), 0, request.Length);

                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                receiveStream = httpWebResponse.GetResponseStream();
                if (receiveStream == null)
                {
                    throw new ApplicationException("The argos response stream was null");
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("could not be resolved"))
                {
                    throw new ApplicationException("Could not connect to server");
                }
                throw new ApplicationException(ex.Message);
            }
            Console.WriteLine("Splitting data.");

            int readChar;
            try
            {
                readChar = 0;
                while (readChar != -1)
                {
                    // Reads one byte at a time and casts each to a char, so every byte maps to the
                    // character with the same code. A read error ends reading quietly.
                    readChar = receiveStream.ReadByte();
                    if (readChar != -1)
                    {
                        xmlData += (char)readChar;
                    }
                }
            }
            catch (Exception)
            {
            }
            if (xmlData.Contains("authentification error"))
            {
                throw new ApplicationException("Invalid username or password");
            }

            int start = xmlData.IndexOf("<return>") + 8;
            int end = xmlData.IndexOf("</return>");
            if (end == -1)
            {
                end = (xmlData.Length - 1);
            }

            string streamData = xmlData.Substring(start, (end - start));
            // Only &lt; and &gt; are undone; other entities such as &amp; stay as they are.
            streamData = streamData.Replace("&lt;", "<");
            streamData = streamData.Replace("&gt;", ">");

            Console.WriteLine("");
            Console.WriteLine("Successfully grabbed csv data from argos.");

            return (streamData);
        }

        /// <summary>
        /// Ordinals run from 0 for programNumber to 26 for rawData, so latitude is 12 and longitude
        /// 13.
        /// </summary>
        public enum ArgosHeader
        {
            programNumber,
            platformID,
            platformType,
            platformModel,
            platformName,
            satellite,
            duration,
            nbMEssage,
            message120,
            bestLevel,
            frequency,
            locationData,
            latitude,
            longitude,
            altitude,
            locationClass,
            gpsSpeed,
            gpsHeading,
            bestDate,
            compression,
            type,
            alarm,
            concatenated,
            date,
            level,
            doppler,
            rawData
        }
    }
}
