/*
 * Converts an Argos CSV log chosen in this window into a processed CSV file. LoadLog reads the
 * whole source file, picks a comma or semicolon delimiter, and fills index (heading to column) and
 * data (split rows). ProcessButton_Click then runs ProcessLogW on a BackgroundWorker, which
 * decodes each row's sensor cells into bytes with parsePacket and builds a typed Packet from the
 * first byte. From these results it derives a median signal strength and per-tag engineering
 * statistics, and saveLog writes a header block followed by each raw row and its decoded packet.
 * The hex/decimal sensor setting lives in ApplicationConfig and is shared by the radio buttons and
 * parsePacket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using SOLLATRA.SeaTag.SeaLib.Tags;
using System.IO;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Reflection;

namespace SeaDock.User_Interface.Widgets
{
    /// <summary>
    /// Interaction logic for ArgosLogLoader.xaml
    /// </summary>
    public partial class ArgosLogLoader : Window
    {
        public enum logDelims
        {
            comma,
            semicolon
        }
        /// <summary>
        /// Used to split both the heading line and every data row; LoadLog chooses it before any
        /// splitting happens.
        /// </summary>
        private char logDelim = ',';

        public enum sensorPacketFormat
        {
            hex,
            dec
        }

        /// <summary>
        /// One row of the manufacturing statistics table, one per tag serial number; statisticsCalc
        /// fills it and calculateMfgStatistics prints it.
        /// </summary>
        public struct ModEngStatistics
        {
            public string tagType;
            public int tagSN;
            public int packetsReceived;
            public int goodPackets;
            public double percentGood;
            public int avgSignalStr;
            public double percentReceived;
            public int packetsTransmitted;
        }

        /***** Strings and Objects *******/
        private string sourceFileName = "";
        private string destFileName = "";
        private BackgroundWorker processLogWorker;
        /// <summary>
        /// One entry per log row after the heading, already split and trimmed and with any comment
        /// column removed; its position is the row number that ProcessLogW stores in packetRows.
        /// </summary>
        private List<string[]> data = new List<string[]>();
        /// <summary>
        /// Maps each trimmed heading to its column position; ProcessLogW reads the platform ID,
        /// sensor range and level columns from it, and header prints its keys.
        /// </summary>
        private Dictionary<string, int> index = new Dictionary<string, int>();
        private Dictionary<string, string> labels = new Dictionary<string, string>();
        private StreamReader reader;
        /// <summary>
        /// SN takes the serial of the last ModDaily packet with a passing checksum, and AID takes
        /// the platform ID of the last row tried. Neither is reset between runs, and header prints
        /// both.
        /// </summary>
        private int SN;
        private int AID;
        /// <summary>
        /// Set by the checkbox; when false, saveLog writes a decoded line only for packets whose
        /// checksum passed.
        /// </summary>
        private bool includeBadChecksumPackets;  

        /***** Public Functions *****/
        public ArgosLogLoader()
        {
            // The radio buttons start out showing the stored sensor format.
            this.InitializeComponent();
            if (ApplicationConfig.data.argosSensorFormat == ArgosLogLoader.sensorPacketFormat.hex)
                this.HexadecimalRadio.IsChecked = true;
            else
                this.DecimalRadio.IsChecked = true;
        }

        /***** Private Functions *****/
        public void ProcessLogW(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. Any exception that escapes, including the two thrown at
            // the end, is handed to processLogWorker_RunWorkerCompleted as e.Error.
            BackgroundWorker worker = sender as BackgroundWorker;
            List<Packet> packets = new List<Packet>(); // Holds all parsed packets
            List<int> packetRows = new List<int>(); // The data row each packet was parsed from
            List<int> signalStrengths = new List<int>(); //Used to find median signal strength
            int medianSig = 0;
            string mfgStats = "";
            int sensorIndex = 0;
            int sensorEnd = 0;
            int aidIndex = 0;
            int levelOffset = 0;

            //Number of sensor columns in the log
            int sensorCount = this.index.Count(entry => entry.Key.Contains("SENSOR"));

            //Send indecies to packet creations
            this.index.TryGetValue("Platform ID No.", out aidIndex);
            // TryGetValue sets the out value to 0 when a heading is absent, so a missing column
            // reads from column 0.
            this.index.TryGetValue("SENSOR #01", out sensorIndex);
            this.index.TryGetValue(string.Format("SENSOR #{0}", sensorCount), out sensorEnd);
            this.index.TryGetValue("Best level", out levelOffset);

            //Loop through message parsing input packets
            for (int i = 0; i < data.Count; i++)
            {
                // Percent of rows started, e.g. row 50 of 200 reports 25.
                worker.ReportProgress((int)((((double)i)/data.Count)*100));
                try
                {
                    int signalStr = -9999;

                    //Get signal strength, for later use
                    int.TryParse(data[i][levelOffset], out signalStr);
                    // Overwritten on every row, so AID ends up as the last row's platform ID, or 0
                    // if that cell does not parse.
                    int.TryParse(data[i][aidIndex], out this.AID);

                    //Add signal strength to list of strengths
                    if (signalStr != -9999)
                        signalStrengths.Add(signalStr);

                    // The first decoded byte is the packet type code and selects the packet class;
                    // codes with no case here fall to Undefined.
                    byte[] buff = parsePacket(data[i], sensorIndex, sensorEnd);
                    switch ((Packet.Types)buff[0])
                    {
                        case Packet.Types.unknown:
                            packets.Add(new Undefined(buff));
                            break;
                        case Packet.Types.SDPT_MODDAILY:
                            packets.Add(new ModDaily(buff));
                            try
                            {
                                // Only a ModDaily with a passing checksum updates SN; if the cast
                                // or checksum read throws, the earlier SN is kept.
                                if (packets[packets.Count - 1].CheckSumOK == true)
                                    SN = ((ModDaily)packets[packets.Count - 1]).SN;
                            }
                            catch
                            {
                                //Don't change SN
                            }
                            break;
                        case Packet.Types.SDPT_MODSNS:
                            packets.Add(new ModSNS(buff));
                            break;
                        case Packet.Types.SDPT_MODSN2:
                            packets.Add(new ModSN2(buff));
                            break;
                        case Packet.Types.SDPT_HST_DEPTH:
                            packets.Add(new Hst_Depth(buff));
                            break;
                        case Packet.Types.SDPT_MODENG:
                            // Engineering packets receive this row's signal strength, which
                            // statisticsCalc later averages per tag.
                            packets.Add(new ModEng(buff, signalStr));
                            break;
                        case Packet.Types.SDPT_POSDPT:
                            packets.Add(new ArgosPosDepth(buff));
                            break;
                        case Packet.Types.SDPT_HRA_GS:
                            packets.Add(new AccelGforceTS(buff));
                            break;
                        case Packet.Types.SDPT_HRA_TS:
                            packets.Add(new Accel3AxisTS(buff));
                            break;
                        case Packet.Types.SDPT_HRA_3XMS:
                            packets.Add(new AccelMeanStdTS(buff));
                            break;
                        case Packet.Types.SDPT_MODEN3:
                            packets.Add(new ModEn3(buff, signalStr));
                            break;
                        case Packet.Types.SDPT_GEO2DAILY:
                            packets.Add(new Geo2Daily(buff));
                            break;
                        case Packet.Types.SDPT_GEO2ENG:
                            packets.Add(new Geo2Eng(buff, signalStr));
                            break;
                        case Packet.Types.SDPT_GEO2SNS:
                            packets.Add(new Geo2Sns(buff));
                            break;
                        case Packet.Types.SDPT_POSMAG:
                            packets.Add(new PosMag(buff));
                            break;

                        default:
                            packets.Add(new Undefined(buff));
                            break;
                    }
                    // Reached only after a packet was added, so packetRows stays parallel to
                    // packets: packetRows[k] is the data row that packets[k] came from.
                    packetRows.Add(i);
                }
                catch (Exception ex)
                {
                    // A row that throws, e.g. one with fewer cells than the sensor end index, is
                    // skipped and gets no packet and no packetRows entry.
                    Console.WriteLine(ex.Message);
                }
            }
            //Make sure at least one good packet was parsed
            if (packets.Count > 0)
            {
                //Calculate median signal strength
                int[] sortedSignals = signalStrengths.ToArray();
                Array.Sort(sortedSignals);
                // Length/2 picks the upper of the two middle values on even counts: -120, -115,
                // -110, -100 gives index 2, which is -110.
                medianSig = sortedSignals[sortedSignals.Length/2];

                //Calculate per tag reception statistics
                mfgStats = calculateMfgStatistics(packets);

                //Save the log to disk
                if (!saveLog(packets, packetRows, medianSig, mfgStats))
                    throw new Exception("File save failed");
            }
            else
            {
                // Reaches the status bar through e.Error when every row failed to parse.
                throw new Exception("No valid packets found(check settings)");
            }
        }

        private void processLogWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises this on the thread that started it, here the UI thread, so
            // the label can be set directly.
            this.StatusBarText.Content = "Progress: " + e.ProgressPercentage + "%";
        }

        private void processLogWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Re-enabled on success and on failure alike, so another run can start.
            this.ProcessButton.IsEnabled = true;
            if (e.Error == null)
            {
                this.StatusBarText.Content = "Processed log successfully at " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second;
            }
            else
            {
                this.StatusBarText.Content = "Failed to process/save log: " + e.Error.Message;
            }
        }

        private byte[] parsePacket(string[] s, int start, int end)
        {
            // One byte per sensor column, e.g. columns 10 to 41 give 32 bytes; in hex mode this
            // array is replaced by the hexStrToBytes result.
            byte[] outArr = new byte[end - start + 1];

            //Aggregate the array of strings into single string
            String inStr = "";

            //Pad hex values to two digits
            for (int i = 0; i < outArr.Length; i++)
            {
                // Single-character cells get a leading zero so each cell adds two hex digits:
                // cells "3" and "1F" join as "031F".
                if (s[start + i].Length == 1)
                    inStr = inStr + "0" + s[start + i];
                else
                    inStr += s[start + i];                
            }

            //Check if sensor format is incorrect 
            if (ApplicationConfig.data.argosSensorFormat == ArgosLogLoader.sensorPacketFormat.dec)
            {
                // Only uppercase A–F is checked. A match switches the stored format to hex and
                // saves it, so later rows, later runs and the radio buttons on the next window all
                // use hex. This write happens on the worker thread.
                if ((inStr.Contains("A")) || (inStr.Contains("B")) || (inStr.Contains("C")) || (inStr.Contains("D")) || (inStr.Contains("E")) || (inStr.Contains("F")))
                {
                    ApplicationConfig.data.argosSensorFormat = ArgosLogLoader.sensorPacketFormat.hex;
                    ApplicationConfig.Save();
                }
            }

            //Parse to hex values
            if (ApplicationConfig.data.argosSensorFormat == ArgosLogLoader.sensorPacketFormat.hex)
            {
                // In hex mode the output length is whatever hexStrToBytes yields for the joined
                // digit string.
                outArr = Packet.hexStrToBytes(inStr.ToCharArray());
            }
            //Parse to decimal values
            else
            {                
                for (int i = 0; i <= end - start; i++)
                {
                    // Each cell is read as a decimal 0–255; a cell that does not parse or is out
                    // of range leaves that byte at 0.
                    byte.TryParse(s[start + i], out outArr[i]);
                }
            }                
            return outArr;
        }

        private string calculateMfgStatistics(List<Packet> packets)
        {
            // Heading row of the statistics table; the column order here matches the order of the
            // fields written below.
            string stats = "\"Tag Type\", \"tag SN\",\"packets received\",\"good packets\",\"percent good\",\"avg signal strength(dB)\",\"packets transmitted\",\"percent received\"\r\n";
            List<ModEngStatistics> tagStats;

            //Group engineering packets by tag and compute statistics for each tag
            List<List<Packet>> sorted = mfgSortPackets(packets);
            statisticsCalc(sorted, out tagStats);

            // Each tag row begins with a space before its type and serial.
            for (int i = 0; i < tagStats.Count; i++)
            {
                stats += " " + tagStats[i].tagType + ",";
                stats += " " + tagStats[i].tagSN + ",";
                stats += tagStats[i].packetsReceived + ",";
                stats += tagStats[i].goodPackets + ",";
                stats += tagStats[i].percentGood.ToString("F2") + ",";
                stats += tagStats[i].avgSignalStr + ",";
                stats += tagStats[i].packetsTransmitted + ",";
                stats += tagStats[i].percentReceived.ToString("F2");

                // No line break follows the last row; header adds one after the whole block.
                if (i < tagStats.Count - 1)
                    stats += "\r\n";
            }
            return stats;
        }

        private List<List<Packet>> mfgSortPackets(List<Packet> packets)
        {
            // Each group holds engineering packets of one type and one serial number, and the
            // group's first packet serves as its key.
            List<List<Packet>> groups = new List<List<Packet>>();

            for (int i = 0; i < packets.Count; i++)
            {
                int found = -1;

                // Only ModEng, ModEn3 and Geo2Eng packets are grouped; the same serial under two
                // different types forms two groups.
                if (packets[i].type == (byte)Packet.Types.SDPT_MODENG)
                {
                    //Find the group for this ModEng serial number
                    for (int j = 0; j < groups.Count; j++)
                    {
                        if (groups[j][0].type == (byte)Packet.Types.SDPT_MODENG && ((ModEng)groups[j][0]).sn == ((ModEng)packets[i]).sn)
                        {
                            found = j;
                            break;
                        }
                    }
                }
                else if (packets[i].type == (byte)Packet.Types.SDPT_MODEN3)
                {
                    //Find the group for this ModEn3 serial number
                    for (int j = 0; j < groups.Count; j++)
                    {
                        if (groups[j][0].type == (byte)Packet.Types.SDPT_MODEN3 && ((ModEn3)groups[j][0]).sn == ((ModEn3)packets[i]).sn)
                        {
                            found = j;
                            break;
                        }
                    }
                }
                else if (packets[i].type == (byte)Packet.Types.SDPT_GEO2ENG)
                {
                    //Find the group for this Geo2Eng serial number
                    for (int j = 0; j < groups.Count; j++)
                    {
                        if (groups[j][0].type == (byte)Packet.Types.SDPT_GEO2ENG && ((Geo2Eng)groups[j][0]).serialNumber == ((Geo2Eng)packets[i]).serialNumber)
                        {
                            found = j;
                            break;
                        }
                    }
                }
                else
                {
                    //Not an engineering packet
                    continue;
                }

                // A packet with no matching group starts a new group and becomes that group's key.
                if (found == -1)
                {
                    groups.Add(new List<Packet>());
                    groups[groups.Count - 1].Add(packets[i]);
                }
                else
                {
                    groups[found].Add(packets[i]);
                }
            }

            //Drop groups with a single packet or no serial number
            for (int i = 0; i < groups.Count; i++)
            {
                // Groups holding a single packet, or keyed by serial 0, are dropped.
                bool remove = false;
                if (groups[i][0].type == (byte)Packet.Types.SDPT_MODENG)
                    remove = groups[i].Count == 1 || ((ModEng)groups[i][0]).sn == 0;
                else if (groups[i][0].type == (byte)Packet.Types.SDPT_MODEN3)
                    remove = groups[i].Count == 1 || ((ModEn3)groups[i][0]).sn == 0;
                else if (groups[i][0].type == (byte)Packet.Types.SDPT_GEO2ENG)
                    remove = groups[i].Count == 1 || ((Geo2Eng)groups[i][0]).serialNumber == 0;

                if (remove)
                {
                    groups.RemoveAt(i);
                    // Stepping back makes the loop check the group that shifted into slot i after
                    // RemoveAt.
                    i--;
                }
            }
            return groups;
        }

        private void statisticsCalc(List<List<Packet>> packets, out List<ModEngStatistics> stats)
        {
            stats = new List<ModEngStatistics>();

            for (int i = 0; i < packets.Count; i++)
            {
                // While both bounds are 0, no good packet has been seen yet, so the next good
                // packet sets both.
                int firstTx = 0;
                int lastTx = 0;
                ModEngStatistics stat = new ModEngStatistics();
                Packet first = packets[i][0];

                if (first.type == (byte)Packet.Types.SDPT_MODENG)
                {
                    stat.tagType = "MOD";
                    stat.tagSN = ((ModEng)first).sn;
                }
                else if (first.type == (byte)Packet.Types.SDPT_MODEN3)
                {
                    stat.tagType = "MOD";
                    stat.tagSN = ((ModEn3)first).sn;
                }
                else if (first.type == (byte)Packet.Types.SDPT_GEO2ENG)
                {
                    stat.tagType = "GEO2";
                    stat.tagSN = ((Geo2Eng)first).serialNumber;
                }
                else
                {
                    stat.tagType = "UNKNOWN";
                }

                // Counts every packet in the group, whether its checksum passed or not.
                stat.packetsReceived = packets[i].Count;
                stat.goodPackets = 0;

                for (int j = 0; j < packets[i].Count; j++)
                {
                    Packet p = packets[i][j];
                    int txSn;
                    int signal;

                    if (p.type == (byte)Packet.Types.SDPT_MODENG)
                    {
                        txSn = ((ModEng)p).argosTxSn;
                        signal = ((ModEng)p).signalStrength;
                    }
                    else if (p.type == (byte)Packet.Types.SDPT_MODEN3)
                    {
                        txSn = ((ModEn3)p).argosTxSn;
                        signal = ((ModEn3)p).signalStrength;
                    }
                    else if (p.type == (byte)Packet.Types.SDPT_GEO2ENG)
                    {
                        txSn = ((Geo2Eng)p).ArgosTxSn;
                        signal = ((Geo2Eng)p).SignalStrength;
                    }
                    else
                    {
                        continue;
                    }

                    //Track lowest and highest transmission numbers of good packets
                    if (p.CheckSumOK)
                    {
                        // Trace with good transmit numbers 10, 12, 14: the first sets both bounds
                        // to 10, then 12 and 14 each raise lastTx, ending at 10 and 14.
                        if (firstTx == 0 && lastTx == 0)
                            firstTx = lastTx = txSn;
                        else if (firstTx > txSn)
                            firstTx = txSn;
                        else if (lastTx < txSn)
                            lastTx = txSn;
                    }

                    // Signal strengths of all packets are summed, including those with bad
                    // checksums.
                    stat.avgSignalStr += signal;
                    if (p.CheckSumOK)
                        stat.goodPackets++;
                }

                // With bounds 10 and 14 this gives 4; 4 received packets then give percentReceived
                // 100. When no good packet was seen, both bounds are 0 and percentReceived is set
                // to 100.
                stat.packetsTransmitted = lastTx - firstTx;
                // Integer division truncates toward zero, e.g. a sum of -301 over 3 packets gives
                // -100.
                stat.avgSignalStr = stat.avgSignalStr / packets[i].Count;
                // E.g. 3 good packets out of 4 received gives 75.
                stat.percentGood = (double)stat.goodPackets / stat.packetsReceived * 100;
                if (stat.packetsTransmitted != 0)
                    stat.percentReceived = (double)stat.packetsReceived / stat.packetsTransmitted * 100;
                else
                    stat.percentReceived = 100;

                stats.Add(stat);
            }
        }
               
        private bool LoadLog()
        {
            List<string> header = new List<string>();
            List<string> input = new List<string>();
            int countComma = 0, countSemiColon = 0;

            // Both names are read from the text boxes, so paths typed by hand are used as well as
            // dialog choices.
            this.sourceFileName = this.FileNameTextBox.Text;
            this.destFileName = this.DestFileNameTextBox.Text;
            
            try
            {
                this.reader = new System.IO.StreamReader(sourceFileName);
            }
            catch
            {
                // Open file failed
                System.Windows.Forms.MessageBox.Show("Could not open log, please try again");
                return false;
            }

            // The whole file is read into memory before any parsing starts.
            while (!reader.EndOfStream)
            {
                input.Add(reader.ReadLine());
            }
            if (input.Count > 0)
            {
                
                //Count delimiters to see which we should use
                for (int i = 0; i < input.Count; i++)
                {
                    // A line with a comma counts only toward commas, even if it also has
                    // semicolons; a tie chooses the semicolon.
                    if (input[i].Contains(","))
                        countComma++;
                    else if (input[i].Contains(";"))
                        countSemiColon++; // An argos log comment may also contain the semi-comma char
                }
                if (countComma > countSemiColon)
                    logDelim = ',';
                else
                    logDelim = ';';
                
                //Get headings
                header.AddRange(input[0].Split(this.logDelim));

                //Check for comment field to strip out, header format will be named <Best Level - 120 dB>
                int commentColumn = -1;
                for (int i = 0; i < header.Count; i++)
                {
                    // Only the first heading containing "&gt" is handled. It is either cut to
                    // start at '-' or removed.
                    if (header[i].Contains("&gt"))
                    {
                        if (header[i].Contains("- 120 DB"))
                        {
                            // Keeps the heading from its first '-' onward.
                            header[i] = header[i].Substring(header[i].IndexOf('-'));
                            break;
                        }
                        else
                        {
                            // The rows lose the same column below, so later indices still match.
                            commentColumn = i;
                            header.RemoveAt(i);
                            break;
                        }                        
                    }
                }

                //Trim useless characters off headings and add headings to index
                for (int i = 0; i < header.Count; i++)
                {
                    // Strips quotes and backslashes. Dictionary.Add throws on a duplicate heading,
                    // and nothing here catches it, so the exception reaches ProcessButton_Click.
                    header[i] = header[i].Trim(new char[] { '\"', '\\' });
                    this.index.Add(header[i], i);
                }

                //Read data into array
                for (int i = 1; i < input.Count; i++)
                {
                    try
                    {
                        string[] spl = input[i].Split(this.logDelim);
                        // Drops the cell at commentColumn so cell positions match the heading
                        // positions in index; rows too short to have that cell keep all their
                        // cells.
                        if (commentColumn >= 0 && commentColumn < spl.Length)
                            spl = spl.Where((field, k) => k != commentColumn).ToArray();

                        // Restore degree symbols that could not be decoded
                        for (int k = 0; k < spl.Length; k++)
                        {
                            // Characters the reader could not decode arrive as U+FFFD and are
                            // turned into degree signs.
                            if (spl[k].Contains('\uFFFD'))
                            {
                                spl[k] = spl[k].Replace('\uFFFD', '°');
                            }
                        }
                        for (int k = 0; k < spl.Length; k++)
                            spl[k] = spl[k].Trim(new char[] { '\"', '\\' });

                        this.data.Add(spl);
                    }
                    catch (Exception e)
                    {
                        // A failing row is only reported on the console and left out of data.
                        Console.WriteLine("Problem with line in log. Error: " + e.Message);
                    }

                }
            }
            else
                return false;
            return true;
        }
               
        private bool saveLog(List<Packet> packets, List<int> packetRows, int medianSig, string mfgStats)
        {
            int goodPackets = 0;

            //Open files
            StreamWriter outFile;            

            try
            {
                    // Creates or overwrites the destination file.
                    outFile = new StreamWriter(this.destFileName);
            }
            catch
            {
                //Could not open output file
                throw new Exception("Could not save to destination file at " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);
            }
            
            //Count up packets with a good checksum
            for (int i = 0; i < packets.Count; i++)
            {
                if (packets[i].CheckSumOK)
                    goodPackets++;
            }

            //Print header
            outFile.Write(header(this.index.Keys.ToArray(), goodPackets, packets.Count, medianSig, mfgStats));

            //Print log
            for (int i = 0; i < this.data.Count; i++)
            {
                // Every raw row gets this prefix, matching the SDPT_ARGOS definition line written
                // by header.
                outFile.Write("SDPT_ARGOS,");
                for (int j = 0; j < this.data[i].Length; j++)
                {
                    outFile.Write(this.data[i][j]);

                    if (j < this.data[i].Length - 1)
                        outFile.Write(",");
                    else
                        outFile.Write("\r\n");
                }
                // A decoded line follows its raw row only when its checksum is OK or the checkbox
                // allows bad ones. Rows that gave no packet get no decoded line.
                int p = packetRows.IndexOf(i);
                // packets[p] is the packet parsed from data row i, because packetRows is parallel
                // to packets.
                if (p >= 0 && (packets[p].CheckSumOK || includeBadChecksumPackets))
                    outFile.WriteLine(packets[p]);
            }
            outFile.Close();

            // Open failures throw instead of returning false, so a completed write always returns
            // true.
            return true;
        }

        private string header(string[] argosDef, int goodPackets, int total, int medianSignalStrength, string mfgStats)
        {
            string s = "";
            s += " Example Marine Instruments LLC SeaTag Log File\r\n";
            // Reports the version of the running assembly.
            s += " Log from: SeaDock " + this.GetType().Assembly.GetName().Version.ToString() + "\r\n";
            // Current time converted to UTC and formatted with en-US, so the text does not depend
            // on the user's culture settings.
            s += " Log downloaded on(UTC): " + DateTime.Now.ToUniversalTime().ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + "\r\n";
            s += " Tag Serial number: " + SN + "\r\n";
            s += " Tag Argos ID: " + AID + "\r\n";
            s += " Median argos transmit signal strength: " + medianSignalStrength + "\r\n";
            s += " Packets with checksum OK: " + goodPackets + "/" + total + "\r\n";
            s += " ------Manufacturing Statistics-------\r\n";
            s += mfgStats + "\r\n";
            s += " ------Packet definitions-------\r\n";
            // Definition line for raw rows: each heading quoted and comma separated, ending with a
            // line break.
            s += "SDPT_ARGOS,";
            for (int i = 0; i < argosDef.Length; i++)
            {
                s += '\"';
                s += argosDef[i];
                s += '\"';
                if (i < argosDef.Length - 1)
                    s += ",";
                else
                    s += "\r\n";
            }

            // Default-constructed packets are used only to read each class's format text, which
            // becomes that packet type's definition line.
            s = s + new ModDaily().format + "\r\n";
            s = s + new ModSN2().format + "\r\n";
            s = s + new ModSNS().format + "\r\n";
            s = s + new Hst_Depth().format + "\r\n";
            s = s + new ModEng().format + "\r\n";
            s = s + new ArgosPosDepth().format + "\r\n";
            s = s + new Accel3AxisTS().format + "\r\n";
            s = s + new AccelGforceTS().format + "\r\n";
            s = s + new AccelMeanStdTS().format + "\r\n";
            s = s + new ModEn3().format + "\r\n";
            s = s + new Geo2Daily().format + "\r\n";
            s = s + new Geo2Eng().format + "\r\n";
            s = s + new Geo2Sns().format + "\r\n";

            s += " ------Beginning of log (Import the following as a semi-comma delimited file into Excel or similar)-------\r\n";

            return s;
        }
        
        /***** Events *****/
        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first; if the dialog is cancelled, FileName stays empty and only this field
            // changes.
            this.sourceFileName = "";

            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Title = "Select argos log to load";
            ofd.Filter = "Argos log (*.csv)|*.csv";
            ofd.InitialDirectory = ApplicationConfig.data.LastLogDirectory;
            // The dialog result is not checked; the empty-FileName test below covers cancellation.
            ofd.ShowDialog();
            if (ofd.FileName != "")
            {
                string p = System.IO.Path.GetFullPath(ofd.FileName);
                // Stored in ApplicationConfig.data for the next dialog; this handler does not call
                // ApplicationConfig.Save.
                ApplicationConfig.data.LastLogDirectory = System.IO.Path.GetDirectoryName(p);

                this.sourceFileName = p;
                this.FileNameTextBox.Text = this.sourceFileName;
                // Suggests a destination beside the source file, e.g. "tag.csv" becomes
                // "tag_processed.csv".
                this.destFileName = this.sourceFileName.Substring(0, sourceFileName.LastIndexOf('.')) + "_processed.csv";
                this.DestFileNameTextBox.Text = this.destFileName;
            }
        }

        private void ProcessButton_Click(object sender, RoutedEventArgs e)
        {
            this.sourceFileName = "";
            // Fresh containers are needed on every run, because index.Add in LoadLog would throw
            // on headings left over from a previous run.
            this.data = new List<string[]>();
            this.index = new Dictionary<string, int>();
            this.StatusBarText.Content = "Processing log.";

            //Load log file
            if (LoadLog() == false)
            {
                this.StatusBarText.Content = "Could not open log.";
                return;
            }

            //Process and save out log
            this.ProcessButton.IsEnabled = false;
            this.processLogWorker = new BackgroundWorker();
            this.processLogWorker.DoWork += new DoWorkEventHandler(ProcessLogW);
            // Must be true before RunWorkerAsync, or ReportProgress in ProcessLogW throws.
            this.processLogWorker.WorkerReportsProgress = true;
            this.processLogWorker.ProgressChanged += new ProgressChangedEventHandler(this.processLogWorker_ProgressChanged);
            this.processLogWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.processLogWorker_RunWorkerCompleted);
            this.processLogWorker.RunWorkerAsync();
        }

        private void SelectDestButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Title = "Select destination file";
            sfd.Filter = "Processed Argos Log (*.csv)|*.csv";
            // The dialog opens on the current destination name.
            sfd.FileName = this.DestFileNameTextBox.Text;

            sfd.ShowDialog();
            if (sfd.FileName != "")
            {
                this.destFileName = sfd.FileName;
                this.DestFileNameTextBox.Text = this.destFileName;
            }
        }

        private void DecimalRadio_Click(object sender, RoutedEventArgs e)
        {
            // Saved at once; parsePacket reads this setting for every row.
            ApplicationConfig.data.argosSensorFormat = ArgosLogLoader.sensorPacketFormat.dec;
            ApplicationConfig.Save();
        }

        private void HexadecimalRadio_Click(object sender, RoutedEventArgs e)
        {
            ApplicationConfig.data.argosSensorFormat = ArgosLogLoader.sensorPacketFormat.hex;
            ApplicationConfig.Save();
        }


        private void IncludeBadChecksumCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; the checkbox is not three-state.
            includeBadChecksumPackets = (bool)IncludeBadChecksumCheckbox.IsChecked;
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes the window.
            if (e.Key == Key.Escape)
                this.Close();
        }
    }
}
