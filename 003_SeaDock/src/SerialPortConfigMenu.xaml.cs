/*
 * Lists the machine's serial ports as radio buttons in a WPF menu and rebuilds that list whenever
 * the set of port names changes. A five-second DispatcherTimer queues RefreshList at idle
 * priority. RefreshList pairs the names from SerialPort.GetPortNames with device names from a WMI
 * query and checks the button for DockConfig's dock port, marking the dock disconnected when no
 * button matches it. Clicking a button passes the chosen name to IOConnections.UpdatePort and
 * raises PortChanged. SetPort stores the Port once, and ShowRaw_Click attaches that Port to a raw
 * data window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SOLLATRA.Communication.Serial;
using System.Collections.Generic;
using System.Management;
using SOLLATRA.SeaTag.SeaLib.Docks;
using SOLLATRA.SeaTag.SeaLib.Docks.UI;

namespace SeaDock
{
    public partial class SerialPortConfigMenu : System.Windows.Controls.MenuItem
    {
        #region Variables
        private Port port;
        private DispatcherTimer checkPorts = new DispatcherTimer();
        /// <summary>
        /// Port names seen at the last rebuild. RefreshList returns early when the new names match
        /// these element by element in the same order, so the same names in a different order still
        /// cause a rebuild.
        /// </summary>
        string[] ports = { "" };
        public RawCommsDisplay rawDisplay;
        public Brush _ColorDesignator;
        #endregion

        #region Constructor
        public SerialPortConfigMenu()
        {
            InitializeComponent();
            checkPorts.Tick += Refresh;
            checkPorts.Interval = new System.TimeSpan(0, 0, 5);
            checkPorts.Start();
            RefreshList();
        }
        #endregion

        public delegate void refreshDelegate();
        public void Refresh(object sender, System.EventArgs e)
        {
            // The timer tick only queues the rebuild, and ApplicationIdle priority delays it until
            // the dispatcher has no higher-priority work.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new refreshDelegate(this.RefreshList));
        }
        public void RefreshList()
        {

            string[] currentPorts = System.IO.Ports.SerialPort.GetPortNames();
            //compare arrays
            try
            {
                bool sameArray = true;
                if (ports.Length == currentPorts.Length)
                {
                    for (int x = 0; x < ports.Length; x++)
                    {
                        if (ports[x] != currentPorts[x]) { sameArray = false; }
                    }
                    if (sameArray) { return; }
                }
            }
            catch
            {
            }


            if (ports.Equals(currentPorts)) { return; }

            ports = currentPorts;
            // The list is cleared and the "Closed" entry is always added first, so it sits above
            // every port.
            Ports.Items.Clear();
            RadioButton r = new RadioButton();
            r.FontFamily = new FontFamily("Arial");
            r.FontWeight = FontWeights.Bold;
            r.ToolTip = "Closed";
            r.Content = "Closed";
            r.Click += PortSelection_click;
            Ports.Items.Add(r);

            List<NameData> dataList = new List<NameData>();


            RadioButton rPort;
            // Reads the names of Plug and Play devices in one device class; only names containing
            // "COM" are kept as candidates.
            var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_PnPEntity WHERE ClassGUID = '{4D36E978-E325-11CE-BFC1-08002BE10318}'");
            ManagementObjectCollection collection = searcher.Get();

            foreach (ManagementObject obj in collection)
            {
                NameData data = new NameData();
                data.friendlyName = obj["Name"].ToString();
                if (data.friendlyName.Contains("COM"))
                {
                    dataList.Add(data);
                }
            }

            // Ports with no matching device name get "Not Available" as their tooltip. Device
            // entries that match no port keep a null simpleName, and their buttons are disabled. A
            // port name is matched in its brackets, so COM1 does not match "(COM10)".
            foreach (string s in currentPorts)
            {
                if (s.Contains("COM"))
                {
                    bool matched = false;
                    foreach (NameData data in dataList)
                    {
                        if (data.friendlyName.Contains("(" + s + ")"))
                        {
                            data.simpleName = s;
                            matched = true;
                        }
                    }
                    if (!matched)
                    {
                        NameData data = new NameData();
                        data.simpleName = s;
                        data.friendlyName = "Not Available";
                        dataList.Add(data);
                    }
                }
            }

            //refresh
            foreach (NameData data in dataList)
            {
                rPort = new RadioButton();
                rPort.FontFamily = new FontFamily("Arial");
                rPort.FontWeight = FontWeights.Bold;
                rPort.ToolTip = data.friendlyName;
                rPort.Content = data.simpleName;
                rPort.Click += PortSelection_click;
                Ports.Items.Add(rPort);
                
                try
                {
                    // A button is disabled when it has no port name, or when its port is not the
                    // configured dock port and Port.Check on the port's ID returns false. Any
                    // exception here also disables it. For example, if COM3 is the configured dock
                    // port, its button stays enabled even when the check fails.
                    if (rPort.Content == null || (((string)rPort.Content) != DockConfig.data.DockCommPort && !Port.Check(IOConnections.PortnameToID((string) rPort.Content)))) {
                        rPort.IsEnabled = false; }
                } catch { rPort.IsEnabled = false; }
            }
            
            bool foundActive = false;
            foreach (RadioButton radioButton in Ports.Items) {
                try
                {
                    // The "Closed" button is compared too, so a configured port of "Closed" checks
                    // it. A button with null content throws here, and the catch skips it.
                    if (radioButton.Content.ToString() == DockConfig.data.DockCommPort)
                    {
                        radioButton.IsChecked = true;
                        foundActive = true;
                    }
                }
                catch { }
            }

            // No button matches the configured port, so the dock is set to Disconnected and its
            // port is closed, ignoring any error from Close.
            if (!foundActive)
            {
                IOConnections.dockController.opState = DockControl.OperationState.Disconnected;
                try
                {
                    IOConnections.dockPort.Close();
                }
                catch { }
            }
        }
        private void PortSelection_click(object sender, System.Windows.RoutedEventArgs e)
        {
            RadioButton r = (RadioButton)sender;
          
            // The stored port is passed, which stays null until SetPort runs. A returned state of
            // unknown leaves the controller's state unchanged.
            DockControl.OperationState state = IOConnections.UpdatePort(port, r.Content.ToString(), 0);
            if (state != DockControl.OperationState.unknown)
            {
                IOConnections.dockController.opState = state;
            }

            // The event's sender is the selected port name string, not this menu.
            if (PortChanged != null) { PortChanged(r.Content.ToString(), new System.EventArgs()); }

        }
        public void SetPort(Port p)
        {
            // Only the first call takes effect, and later Ports are ignored. With an id of 4 the
            // name is "COM4"; that button is enabled and checked only if Open returns true.
            if (port != null) { return; }
            port = p;
            string portName = "COM" + port.id;
            foreach (RadioButton r in Ports.Items)
            {
                if (r.Content != null && r.Content.ToString() == portName)
                {
                    //open port
                    if (p.Open())
                    {
                        r.IsEnabled = true;
                        r.IsChecked = true;
                    }
                    
                }

            }
        }


        /// <summary>
        /// Disables the button for PortName and enables every other button, including "Closed".
        /// Passing "Closed" changes nothing.
        /// </summary>
        public void DisablePortSelector(string PortName)
        {
            if(PortName == "Closed") return;
            
            foreach (RadioButton r in Ports.Items)
            {
                if (r.Content != null && r.Content.ToString() == PortName)
                {
                    if (PortName != "Closed")
                    {
                        r.IsEnabled = false;
                    }

                }
                else
                {
                    r.IsEnabled = true;
                }
            }
        }
        #region Raw Display Window
        public void ShowRaw_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // One window is reused while it is open. Its Closed handler clears the field, so the
            // next click creates a new window attached to the current port. The background is
            // reapplied on every click.
            if (rawDisplay == null)
            {
                rawDisplay = new RawCommsDisplay();
                rawDisplay.Title = "Dock Port Raw Data";
                rawDisplay.Closed += rawDisplay_Closed;
                rawDisplay.AttachPort(port);
            }
            rawDisplay.Background = ColorDesignator;
            rawDisplay.Show();
            rawDisplay.Activate();
        }
        private void rawDisplay_Closed(object sender, System.EventArgs e)
        {
            rawDisplay = null;
        }
        #endregion

        #region Color change support
        public Brush ColorDesignator { get { return _ColorDesignator; } set { _ColorDesignator = value; } }
        #endregion

        private void Ports_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Rebuilds immediately instead of waiting for the timer.
            RefreshList();
        }

        #region class NameData
        /// <summary>
        /// simpleName holds the COM name, or null for a device that matched no port. friendlyName
        /// holds the device name, or "Not Available" for a port with no matching device.
        /// </summary>
        class NameData
        {
            public string simpleName;
            public string friendlyName;
        }
        #endregion

        public event System.EventHandler PortChanged;

    }
}
