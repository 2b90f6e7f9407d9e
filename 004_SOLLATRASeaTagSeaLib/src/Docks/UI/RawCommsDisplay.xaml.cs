/*
 * Window that shows and logs raw dock traffic in two text boxes. Received bytes come through the
 * port's RxData event, are decoded as ASCII and queued onto the UI dispatcher. Sent text comes
 * from the command box and buttons through AddOutStr_safe. Each shown string is also written to a
 * per-window pair of timestamped files under ComsLogs, flushed when the writers are disposed on
 * close. Most buttons drive the shared dockController by setting its opState or sending fixed
 * commands.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SOLLATRA.SeaTag.SeaLib.Docks;
using SOLLATRA.Communication.Serial;
using System.ComponentModel;
using System.Windows.Threading;
using System.IO;
using SOLLATRA.SeaTag.SeaLib.Docks.UI;


namespace SOLLATRA.SeaTag.SeaLib.Docks.UI
{
    /// <summary>
    /// Interaction logic for RawCommsDisplay.xaml
    /// </summary>
    public partial class RawCommsDisplay : Window
    {
        /// <summary>
        /// Set by AttachPort so the Closing handler can unsubscribe; DetachPort dereferences it, so
        /// AttachPort is expected to run before the window closes.
        /// </summary>
        Port _port;

        FileStream RawOutFile;
        FileStream RawInFile;
        StreamWriter OutWriter;
        StreamWriter InWriter;


        /// <summary>
        /// Same setup as the parameterless constructor, except it closes the window passed in
        /// rather than the one in dockController.rawCommsDisplay, and does not register itself
        /// there.
        /// </summary>
        public RawCommsDisplay(RawCommsDisplay display)
        {
            InitializeComponent();
            if (!Directory.Exists("ComsLogs"))
            {
                Directory.CreateDirectory("ComsLogs");
            }

            // CreateNew throws if the file already exists. The name has a 24-hour clock and
            // millisecond resolution, e.g. 3_5_24_13_07_09_250, so a window opened right after
            // another, while that one still holds its files, gets names of its own.
            RawInFile = new FileStream(String.Format("ComsLogs\\ComsLogIn{0}.txt", DateTime.Now.ToString("M_d_y_HH_mm_ss_fff")), FileMode.CreateNew);
            RawOutFile = new FileStream(String.Format("ComsLogs\\ComsLogOut{0}.txt", DateTime.Now.ToString("M_d_y_HH_mm_ss_fff")), FileMode.CreateNew);
            OutWriter = new StreamWriter(RawOutFile);
            InWriter = new StreamWriter(RawInFile);
            // Each log starts with a header line holding today's date at midnight.
            this.OutWriter.WriteLine(DateTime.Now.Date);
            this.InWriter.WriteLine(DateTime.Now.Date);
            this.Closing += new System.ComponentModel.CancelEventHandler(RawCommsDisplay_Closing);
            if (display != null)
                display.Close();
            display = this;

        }
        public RawCommsDisplay() 
        {
            InitializeComponent();
            if (!Directory.Exists("ComsLogs"))
            {
                Directory.CreateDirectory("ComsLogs");
            }

            // Create overwrites any log with the same name instead of throwing; the millisecond
            // 24-hour name keeps the logs of the window being replaced apart.
            RawInFile = new FileStream(String.Format("ComsLogs\\ComsLogIn{0}.txt",DateTime.Now.ToString("M_d_y_HH_mm_ss_fff")), FileMode.Create);
            RawOutFile = new FileStream(String.Format("ComsLogs\\ComsLogOut{0}.txt", DateTime.Now.ToString("M_d_y_HH_mm_ss_fff")), FileMode.Create);
            OutWriter = new StreamWriter(RawOutFile);
            InWriter = new StreamWriter(RawInFile);
            this.OutWriter.WriteLine(DateTime.Now.Date);
            this.InWriter.WriteLine(DateTime.Now.Date);
            this.Closing += new System.ComponentModel.CancelEventHandler(RawCommsDisplay_Closing);
            // Closing the old window runs its Closing handler, which nulls rawCommsDisplay. Doing
            // this before the assignment below keeps the new window registered, so at most one
            // window is registered at a time.
            if (IOConnections.dockController.rawCommsDisplay != null)
                IOConnections.dockController.rawCommsDisplay.Close();
            IOConnections.dockController.rawCommsDisplay = this;
           
        }

        void RawCommsDisplay_Closing(object sender, CancelEventArgs e)
        {
            // Disposing flushes the buffered log text to the files; a later write from a
            // still-queued AddInStr or AddOutStr call throws and is swallowed there.
            OutWriter.Dispose();
            InWriter.Dispose();
            IOConnections.dockController.rawCommsDisplay = null;
            DetachPort(_port);
        }
        public void AttachPort(Port port)
        {
            _port = port;
            port.RxData += new Port.RXDataHandler(port_RxData);
        }
        public void DetachPort(Port port)
        {
            // A new delegate for the same instance method compares equal, so this removes the one
            // AttachPort added.
            port.RxData -= new Port.RXDataHandler(port_RxData);
        }

        void port_RxData(object sender, EventArgs e)
        {
            Port.RXEventArgs re = (Port.RXEventArgs)e;
            Action<string> handler = new Action<string>(AddInStr);
            lock (this.Dispatcher)
            {
                // BeginInvoke returns at once and runs AddInStr later on the UI thread at
                // Background priority. Encoding.ASCII turns any byte above 127 into '?'.
                this.Dispatcher.BeginInvoke(handler, System.Windows.Threading.DispatcherPriority.Background,
                           new object[] { Encoding.ASCII.GetString(re.buf) });
            }
        
        }

        public void AddInStr(string text)
        {
            // While paused, incoming text is dropped rather than buffered, so it is also missing
            // from the log file.
            if (Pause.IsChecked == true)
                return;


            TextDisplay.ScrollToEnd(); 
            // Keeps only the last 3000 characters before appending. With 3500 shown, trimLim is
            // 500 and Substring(500) leaves 3000, so the box can go past 3000 by the new chunk's
            // length.
            int trimLim = TextDisplay.Text.Length - 3000;
            if (trimLim > 0)
            {
                TextDisplay.Text = TextDisplay.Text.Substring(trimLim);
            }
            TextDisplay.AppendText(text);
            try
            {
                // A failed log write is ignored, so the display keeps updating.
                InWriter.Write(text);
            }
            catch(Exception ee)
            { }
            
            if (TextDisplay.IsFocused)
                TextDisplay.SelectionStart = TextDisplay.Text.Length-1;
            TextDisplay.ScrollToEnd();
            
        }
        public void AddOutStr(string text)
        {
            if (Pause.IsChecked == true)
                return;

            int trimLim = TextDisplayOut.Text.Length - 3000;
            if (trimLim > 0)
            {
                TextDisplayOut.Text = TextDisplayOut.Text.Substring(trimLim);
            }
            TextDisplayOut.AppendText(text);
            try
            {
                OutWriter.Write(text);
            }
            catch (Exception ee)
            { }
            if (TextDisplayOut.IsFocused)
                TextDisplayOut.SelectionStart = TextDisplayOut.Text.Length - 1;
            TextDisplayOut.ScrollToEnd();
        
        }

        /// <summary>
        /// Can be called from any thread: it hands the text to AddOutStr through the dispatcher,
        /// and drops it silently if queuing throws.
        /// </summary>
        public void AddOutStr_safe(string txt)
        {
            {
                try
                {
                    Action<string> handler = new Action<string>(AddOutStr);
                    lock (this.Dispatcher)
                    {
                        this.Dispatcher.BeginInvoke(handler, DispatcherPriority.Background, new object[] { txt });
                    }
                }
                catch
                { }
            }

        }
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            TextDisplay.Text = "";
            TextDisplayOut.Text = "";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            // Writes straight to dockPort and skips dockController.CmdOut, so no controller
            // framing such as ZDockControl's ATDU prefix is added. The echo is queued before the
            // write.
            AddOutStr_safe((CommandBox.Text + "\r\n"));
            IOConnections.dockPort.Write(CommandBox.Text + "\r\n");
        }

        private void CommandBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                SendButton_Click(sender, new RoutedEventArgs());
            }

        }

        /// <summary>
        /// Only relabels the button; AddInStr and AddOutStr read IsChecked themselves.
        /// </summary>
        private void Pause_Click(object sender, RoutedEventArgs e)
        {
            if (Pause.IsChecked.Value == true)
            {
                Pause.Content = "Resume";
                Pause.Foreground = Brushes.Red;
            }
            else
            {
                Pause.Content = "Pause";
                Pause.Foreground = Brushes.Green;
            }
        }

        private void PlayScriptButton_Click(object sender, RoutedEventArgs e)
        {
            // Requests a script only if one isn't already requested or running.
            if (IOConnections.dockController.opState != DockControl.OperationState.PlayScript &&
                IOConnections.dockController.opState != DockControl.OperationState.PlayScriptInProgress)
            {
                IOConnections.dockController.opState = DockControl.OperationState.PlayScript;
            }
        }

        private void SensorTestButton_Click(object sender, RoutedEventArgs e)
        {
            // Goes through CmdOut, so the controller's own framing applies, unlike
            // SendButton_Click.
            IOConnections.dockController.CmdOut("$B,0,SR\r\n");
        }

        private void CalReporttButton_Click(object sender, RoutedEventArgs e)
        {
            IOConnections.dockController.CmdOut("$B,0,CR\r\n");
        }

        private void MonitorModeButton_Click(object sender, RoutedEventArgs e)
        {
            // Works as a toggle: Sleep goes back to DetectTag, Disconnected and ReadConfig are
            // left alone, and any other state goes to Sleep.
            switch (IOConnections.dockController.opState)
            { 
                case DockControl.OperationState.Disconnected:
                    break;
                case DockControl.OperationState.Sleep:
                    IOConnections.dockController.opState = DockControl.OperationState.DetectTag;
                    break;
                case DockControl.OperationState.ReadConfig:
                    break;
                default:
                    IOConnections.dockController.opState = DockControl.OperationState.Sleep;
                    break;
            }
        }

        private void CommunicationButton_Click(object sender, RoutedEventArgs e)
        {
            IOConnections.dockController.opState = DockControl.OperationState.ConnectionTest;
        }
    }


}
