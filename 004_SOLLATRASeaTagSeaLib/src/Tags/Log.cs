/*
 * Writes a tag's log to the Stream held in logWriter. writeHeader puts the tag's header first,
 * then processLog writes each packet in logPacketsList as one text line, or saveLog writes one
 * prepared string. Both of those close the stream, so one of them must come last. Each character
 * is cast to a byte, keeping only its low 8 bits. Failures come back as false, and the two closing
 * methods also show a message box.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;

namespace SOLLATRA.SeaTag.SeaLib.Tags
{
    public class Log
    {
        public List<Packet> logPacketsList;
        public Stream logWriter;

        public static string DefaultLogFolder
        {
            get
            {
                // Built under the user's Personal (Documents) folder.
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Northwind Ocean Instruments\\SeaDock\\SeaTag Logs";
            }
        }

        public Log()
        {
        }

        /// <summary>
        /// Base header with the library version and serial number; writeHeader calls tag.header()
        /// rather than this method directly.
        /// </summary>
        public virtual string header(Tag tag)
        {
            string text = "";
            text += "Northwind Ocean Instruments LLC SeaTag Log File\r\n";
            text += "Log from SeaLib version: " + tag.GetType().Assembly.GetName().Version.ToString() + "\r\n\r\n";
            text += "Tag Serial number: " + tag.ID.ToString() + "\r\n";
            text += "\r\n";
            return text;
        }

        public bool writeHeader(Tag tag)
        {
            try
            {
                string text = tag.header();
                for (int i = 0; i < text.Length; i++)
                    logWriter.WriteByte((byte)text[i]);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool processLog(Tag tag)
        {
            try
            {
                string line = "";
                for (int i = 0; i < logPacketsList.Count; i++)
                {
                    line = logPacketsList[i].ToString() + "\r\n";
                    for (int j = 0; j < line.Length; j++)
                        logWriter.WriteByte((byte)line[j]);
                }
                // After this close, the stream cannot take any further writes.
                logWriter.Close();
            }
            catch
            {
                MessageBox.Show("A problem occured while the log was being saved. Please try again.");
                return false;
            }
            return true;
        }

        public bool saveLog(string finalLog)
        {
            try
            {
                for (int i = 0; i < finalLog.Length; i++)
                    logWriter.WriteByte((byte)finalLog[i]);
                logWriter.Close();
                return true;
            }
            catch
            {
                MessageBox.Show("A problem occured while the log was being saved. Please try again.");
                return false;
            }
        }
    }
}
