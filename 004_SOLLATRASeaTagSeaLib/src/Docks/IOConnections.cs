/*
 * Owns the one serial link to the docking station and routes the bytes it receives. The static
 * constructor builds the port from the saved config, hooks Dock_RxData, creates the shared
 * Protocol and DockControl, then tries to open the port. OpenPort, Disconnect and UpdatePort later
 * open, close or retarget the link, and set dockController.opState to DetectTag on success or
 * Disconnected otherwise. Each received chunk goes to a Protocol parser picked from opState and
 * dockType; parsed commands go to dockController.CommandHandler, and CommError and LastCommTime
 * record the outcome.
 */
using System;
using System.Runtime.CompilerServices;
using SOLLATRA.Communication.Serial;
using SOLLATRA.SeaTag.SeaLib.Docks;
using System.Windows.Forms;
using SOLLATRA.SeaTag.SeaLib.Docks.UI;
using System.Windows.Threading;



namespace SOLLATRA.SeaTag.SeaLib.Docks
{
    public static class IOConnections
    {
        public static Protocol protocol;
        public static SOLLATRA.Communication.Serial.Port dockPort;

        private static bool portOpened;
        public static DockControl dockController;
        public static DateTime LastCommTime;
        private static bool _commError;
        private static bool _commErrorCanSet = true;

        static IOConnections()
        {
            portOpened = false;
            dockPort = new SOLLATRA.Communication.Serial.Port();
            // A name that doesn't parse, or a port that Port.Check rejects, leaves id 0. OpenPort
            // treats that as "no port" and sets Disconnected without an error box.
            int id = PortnameToID(DockConfig.data.DockCommPort);
            if (!SOLLATRA.Communication.Serial.Port.Check(id))
            {
                id = 0;
            }

            dockPort.speed = DockConfig.data.DockBaudRate; //dock port on eng box has a low baud rate
            dockPort.id = id;
            dockPort.RxData += new Port.RXDataHandler(Dock_RxData);
            protocol = new Protocol();
            // dockController must exist before OpenPort, which writes its opState on every path.
            dockController = new DockControl();
            OpenPort();
        }

        public static void OpenPort()
        {
            if (dockPort.id == 0)
            {
                portOpened = false;
                dockController.opState = DockControl.OperationState.Disconnected;
                return;
            }

            if (!dockPort.Open())
            {
                MessageBox.Show("Error: Could not open Docking Station comm port: COM" + dockPort.id);
                dockController.opState = DockControl.OperationState.Disconnected;
                portOpened = false;
                return;
            }

            portOpened = true;
            dockPort.EnableRxThread();
            dockController.opState = DockControl.OperationState.DetectTag;

        }

        public static void Disconnect()
        {
            // Close errors are swallowed, so the state below is always reset to Disconnected.
            try
            {
                dockPort.DisableRxThread();
                dockPort.Close();

            }
            catch { }
            dockController.opState = DockControl.OperationState.Disconnected;
            portOpened = false;
        }



        /// <summary>
        /// Closes port, optionally changes its speed (BaudRate 0 keeps it) and its id (a null
        /// PortName keeps it), then reopens it. Returns DetectTag if it opened and unknown if Open
        /// failed. Returns Disconnected if closing threw or PortName is "Closed"; those two early
        /// returns set DockCommPort to "Closed" without calling DockConfig.Save. The saved name is
        /// built from dockPort.id, so id 4 is saved as "COM4".
        /// </summary>
        public static DockControl.OperationState UpdatePort(SOLLATRA.Communication.Serial.Port port, string PortName, int BaudRate)
        {
            DockControl.OperationState state = DockControl.OperationState.unknown;
            try
            {
                port.Close();
                if (BaudRate != 0)
                    port.speed = BaudRate;
            }
            catch
            {
                DockConfig.data.DockCommPort = "Closed";
                state = DockControl.OperationState.Disconnected;
                return state;
            }
            portOpened = false;
            if (PortName != null)
            {
                port.id = PortnameToID(PortName);
            }
            if (PortName == "Closed")
            {
                DockConfig.data.DockCommPort = "Closed";
                state = DockControl.OperationState.Disconnected;
                return state;
            }
            if (port.Open())
            {
                portOpened = true;
                port.EnableRxThread();

                state = DockControl.OperationState.DetectTag;
            }

            if (dockPort.id > 0)
                DockConfig.data.DockCommPort = "COM" + dockPort.id;
            else
                DockConfig.data.DockCommPort = "Closed";
            DockConfig.Save();

            return state;
        }

        //convert port name to port IDC
        public static int PortnameToID(string portname)
        {
            int portid = 0;
            try
            {
                // Trim strips C, O and M from both ends and is case-sensitive, so "COM12" gives
                // 12. "Closed" leaves "losed" and "COM" leaves "", both FormatException, so both
                // give 0. Only FormatException is caught; a null name or a number too large for
                // int still throws.
                portid = Int32.Parse(portname.Trim('C', 'O', 'M'));

            }
            catch (FormatException)
            { }
            return portid;
        }

        /// <summary>
        /// Reading sets _commErrorCanSet back to true, and the setter stores only while that flag
        /// is true.
        /// </summary>
        public static bool CommError
        {
            set
            {
                if (_commErrorCanSet == true)
                {
                    _commError = value;
                }
            }
            get
            {
                bool returnval = _commError;
                _commErrorCanSet = true;
                return returnval;
            }
        }

        public static bool IsOpen()
        {
            return portOpened;
        }

        //main receive event handler; 
        private static void Dock_RxData(object sender, EventArgs e)
        {
            Port.RXEventArgs args = (Port.RXEventArgs)e;
            // These four bootloader and firmware-upload states use the boot parser whatever the
            // dock type; otherwise ZDOCK docks use ParseSerialNet and every other type uses Parse.
            if (dockController.opState == DockControl.OperationState.DetectTagBootLoader ||
                 dockController.opState == DockControl.OperationState.IdleBootLoader ||
                 dockController.opState == DockControl.OperationState.UploadTagFirmware ||
                 dockController.opState == DockControl.OperationState.UploadFirmwareInProcess)
            {
                CommError = protocol.ParseBoot(args.buf,
                                         new Action<ProtocolCmd>(dockController.CommandHandler));
            }
            else
            {

                switch(IOConnections.dockController.dockType)
                {
                    case DockControl.DockTypes.ZDOCK:
                        CommError = protocol.ParseSerialNet(args.buf,
                                     new Action<ProtocolCmd>(dockController.CommandHandler));
                        break;
                    default:
                        CommError = protocol.Parse(args.buf,
                                                 new Action<ProtocolCmd>(dockController.CommandHandler));
                        break;
                }
               
            }
            // Stamped after every chunk, whether or not the parse reported an error.
            LastCommTime = DateTime.Now;
        }
        /// <summary>
        /// Stops only the controller and leaves the serial port as it is; Disconnect is what closes
        /// the port.
        /// </summary>
        public static void Close()
        {
            dockController.Stop();
        }
    }
}
