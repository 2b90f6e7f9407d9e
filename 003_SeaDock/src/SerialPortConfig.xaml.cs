using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using SOLLATRA.Communication.Serial;
using System.Windows.Threading;
using SOLLATRA.SeaTag.SeaLib.Docks.UI;
using System.Windows.Media;
using System.Management;
using SOLLATRA.SeaTag.SeaLib.Docks;

namespace SeaDock
{
    /// <summary>
    /// Interaction logic for SerialPortConfig.xaml
    /// </summary>
    public partial class SerialPortConfig : UserControl
    {
        private Port port; //Port controlled by this control.
        DispatcherTimer checkPorts = new DispatcherTimer();
        public RawCommsDisplay rawDisplay;
        
        /// <summary>
        /// Background brush given to the raw window each time it is shown, so its colour identifies
        /// which dock it belongs to.
        /// </summary>
        public Brush _ColorDesignator;
        public delegate void refreshDelegate();
        public event EventHandler PortChanged;

        public SerialPortConfig()
        {
            InitializeComponent();

            checkPorts.Tick += new EventHandler(Refresh);
            // The tick fires every 5 seconds.
            checkPorts.Interval = new TimeSpan(0, 0, 5);
            checkPorts.Start();
            RefreshList();
        }

        public void Refresh(object sender, EventArgs e)
        {
            // The rebuild is queued at ApplicationIdle priority, so it runs after pending input
            // and rendering instead of inside the tick.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new refreshDelegate(RefreshList));
        }

        /// <summary>
        /// Rebuilds all the radio buttons from scratch, with Closed always first. Each button's
        /// Content is the name that PortSelection_click hands to UpdatePort.
        /// </summary>
        public void RefreshList()
        {
            //Clear the list
            Ports.Children.Clear();

            //Add the closed option
            RadioButton closed = new RadioButton();
            closed.FontFamily = new FontFamily("Arial");
            closed.FontWeight = FontWeights.Bold;
            closed.ToolTip = "Closed";
            closed.Content = "Closed";
            closed.Click += PortSelection_click;
            Ports.Children.Add(closed);

            //Add in ports installed on the computer
            string[] simpleNames = SerialPort.GetPortNames();

            //Get ports with a connected device
            List<NameData> extendedName = new List<NameData>();
            // WMI query for Plug and Play devices of one fixed device class. Only names containing
            // "COM" are kept.
            string query = "SELECT Name FROM Win32_PnPEntity WHERE ClassGUID = '{4D36E978-E325-11CE-BFC1-08002BE10318}'";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection moc = searcher.Get();
            foreach (ManagementObject mo in moc)
            {
                NameData thisFName = new NameData();
                //Add in the new name
                thisFName.friendlyName = mo["Name"].ToString();
                if (thisFName.friendlyName.Contains("COM"))
                {
                    extendedName.Add(thisFName);
                }
            }

            //Connect the extended names with simple names.
            foreach (string s in simpleNames)
            {
                // Each name from SerialPort.GetPortNames is matched, in its brackets, against the
                // device names, so COM1 does not match "(COM10)". A port with no match is still
                // listed, with "Not Available" as its tooltip.
                if (s.Contains("COM"))
                {
                    bool foundMatch = false;
                    //Look for a known name that matches
                    foreach (NameData d in extendedName)
                    {
                        if (d.friendlyName.Contains("(" + s + ")"))
                        {
                            d.simpleName = s;
                            foundMatch = true;
                        }
                    }

                    //Add in the port that couldn't find a match.
                    if (!foundMatch)
                    {
                        NameData thisFName = new NameData();
                        thisFName.simpleName = s;
                        thisFName.friendlyName = "Not Available";
                        extendedName.Add(thisFName);
                    }
                }
            }

            //Make the buttons
            foreach (NameData n in extendedName)
            {
                // Devices that matched no port name keep a null simpleName. Their buttons have no
                // content and are disabled.
                RadioButton btn = new RadioButton();
                btn.FontFamily = new FontFamily("Arial");
                btn.FontWeight = FontWeights.Bold;
                btn.ToolTip = n.friendlyName;
                btn.Content = n.simpleName;
                btn.Click += PortSelection_click;
                Ports.Children.Add(btn);
                
                //Disable all of the items that are used by other programs
                if (n.simpleName == null || (n.simpleName != DockConfig.data.DockCommPort && !Port.Check(IOConnections.PortnameToID(n.simpleName))))
                {
                    btn.IsEnabled = false;
                }
            }

            //Connect the switch to the actual port
            bool foundPort = false;
            foreach (RadioButton p in Ports.Children)
            {
                if (p.Content != null && p.Content.ToString() == DockConfig.data.DockCommPort)
                {
                    p.IsChecked = true;
                    foundPort = true;
                }
            }
            // If the configured port is no longer listed, the controller goes to Disconnected and
            // the dock port is closed. Any failure to close is ignored.
            if(!foundPort)
            {
                IOConnections.dockController.opState = DockControl.OperationState.Disconnected;
                try { IOConnections.dockPort.Close(); } //attempt to close the dock port if it's anything else.
                catch { }
            }
        }

        private class NameData
        {
            public string simpleName;   //Equivalent to the name given internally
            public string friendlyName; //Equivalent to what's placed in Windows Device Manager
        }

        private void PortSelection_click(object sender, RoutedEventArgs e)
        {
            RadioButton thisButton = (RadioButton)sender;
            // Any result other than CommPortOpen is pushed to the controller. CommPortOpen leaves
            // the controller's state unchanged.
            DockControl.OperationState state = IOConnections.UpdatePort(port, thisButton.Content.ToString(), 0);
            if (state != DockControl.OperationState.unknown)
                IOConnections.dockController.opState = state;

            // Listeners get the selected name as sender, for example "COM3" or "Closed", not this
            // control.
            if (PortChanged != null)
                PortChanged(thisButton.Content.ToString(), new EventArgs());
        }

        /// <summary>
        /// Binds the control to its port only once; later calls return at once. For p.id 4 it looks
        /// for the button "COM4", and checks it only if opening the port succeeds.
        /// </summary>
        public void SetPort(Port p)
        {
            if (port != null) //Set port can only be called once
                return;
            port = p;

            string portName = "COM" + p.id;

            //Check off which port should be connected
            foreach (RadioButton button in Ports.Children)
            {
                if (button.Content != null && button.Content.ToString() == portName)
                {
                    if (p.Open())
                    {
                        button.IsEnabled = true;
                        button.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Disables the button with the given name and enables all the others. "Closed" leaves
        /// every button as it is.
        /// </summary>
        public void DisablePortSelector(string PortName)
        {
            if (PortName == "Closed")
                return;

            //Ensure the config matches our port
            foreach (RadioButton button in Ports.Children)
            {
                if (button.Content != null && button.Content.ToString() == PortName)
                {
                    if (PortName != "Closed")
                        button.IsEnabled = false;
                }
                else
                {
                    button.IsEnabled = true;
                }
            }
        }


        //Raw Dialog Functions
        private void ShowRaw_Click(object sender, RoutedEventArgs e)
        {
            //If the raw viewer isn't open, create it
            if (rawDisplay == null)
            {   
                // One raw window per control, reused while it is open. rawDisplay_Closed clears
                // the reference, so the next click creates a new window.
                rawDisplay = new RawCommsDisplay();
                rawDisplay.Title = PortName.Content.ToString() + " Raw";
                rawDisplay.Closed += new EventHandler(rawDisplay_Closed);
                rawDisplay.AttachPort(port);
            }

            //Colorize the window to identify which dock is being used.
            rawDisplay.Background = ColorDesignator;

            //Display the window
            rawDisplay.Show();
        }

        void rawDisplay_Closed(object sender, EventArgs e)
        {
            rawDisplay = null;
        }


        //Setting Accessors
        public String PortNameStr
        {
            get { return PortName.Content.ToString(); }
            set { PortName.Content = value; }
        }
        public Brush ColorDesignator
        {
            get { return _ColorDesignator; }
            set { _ColorDesignator = value; }
        }
    }
}
