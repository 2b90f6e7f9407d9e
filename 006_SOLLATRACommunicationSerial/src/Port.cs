using System;
using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;
using System.Runtime.CompilerServices;

/// <summary>
/// SOLLATRA.Communication.Serial.Port. Implements a serial port for OpenSOLLATRA communication.
/// Uses System.IO.Ports.SerialPort.
/// </summary>
namespace SOLLATRA.Communication.Serial
{
    /// <summary>
    /// Port class that implements serial port for openSOLLATRA.
    /// </summary>
    public class Port
    {
        public SerialPort serialPort;
        private bool rxEventEnabled;
        private int portNumber;
        
        private void init()
        {
            serialPort = new SerialPort();
            // 8 data bits, no parity and 1 stop bit (8N1), set for every instance; the speed comes
            // from the constructor or speed.
            serialPort.DataBits = 8;
            serialPort.Parity = Parity.None;
            serialPort.StopBits = StopBits.One;
            rxEventEnabled = false;
        }

        public Port()
        {
            init();
        }

        public Port(int commPort, int baudRate)
        {
            init();
            // An int maps straight to the name, e.g. 3 gives COM3.
            serialPort.PortName = "COM" + commPort;
            serialPort.BaudRate = baudRate;
            portNumber = commPort;
        }

        public static bool Check (int port)
        {
            // Success means the port exists and no other process holds it; it is closed again at
            // once.
            SerialPort temp = new SerialPort ("COM"+port);
            
            try
            {
                temp.Open();
            }
            catch
            {
                // Any exception counts as unavailable, whether the port is missing, busy or
                // refused.
                return false;
            }
            temp.Close();
            return true;
        }
        
        /// <summary>
        /// Opens the port, if it is closed.
        /// </summary>
        /// <returns>True if port is open. May return false</returns>
        public bool Open()
        {
            // Calling Open on an already open SerialPort throws, so an open port returns true
            // early.
            if (serialPort.IsOpen)
                return true;
            try
            {
                serialPort.Open();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Enable DataReceived event handler. Close function does this if 
        /// enabled. Otherwise wait until this event ends, or hanging will result.
        /// </summary>
        public void EnableRxThread()
        {
            // The flag keeps the handler from being attached twice, which would read each batch
            // twice.
            if (rxEventEnabled == false)
            {
                serialPort.DataReceived += new SerialDataReceivedEventHandler(DataRxHandler);
                rxEventEnabled = true;
            }
        }

        /// <summary>
        /// Disable DataReceived event handler.
        /// </summary>
        public void DisableRxThread()
        {
            if (rxEventEnabled == true)
            {
                // A new delegate over the same method and target compares equal, so this removes
                // the one added in EnableRxThread.
                serialPort.DataReceived -= new SerialDataReceivedEventHandler(DataRxHandler);
                rxEventEnabled = false;
            }
        }

        /// <summary>
        /// Close port. May block!
        /// </summary>
        public void Close()
        {
            // Timeouts are saved because they are cut to 1 ms below so the discards and close
            // return quickly; they are put back after closing.
            int iWriteTO = serialPort.WriteTimeout;
            int iReadTO = serialPort.ReadTimeout;

            // Unhooked before closing so DataRxHandler sees rxEventEnabled false and leaves its
            // read loop.
            DisableRxThread();
            serialPort.WriteTimeout = 1;
            serialPort.ReadTimeout = 1;
            try 
            {
                serialPort.DiscardInBuffer(); 
                serialPort.DiscardOutBuffer(); 
            }
            catch { } // May have already been closed!
            serialPort.Close();
            serialPort.WriteTimeout = iWriteTO;  // Restore timeout settings
            serialPort.ReadTimeout = iReadTO;
        }

        /// <summary>
        /// write buffer. Blocking call.
        /// </summary>
        /// <param name="buf">byte array to write</param>
        /// <returns>Number of characters written</returns>
        public uint Write (byte [] buf)
        {
            try
            {
                serialPort.Write(buf, 0, buf.Length);
            }
            catch
            {
                return 0;
            }
            // Reports the full length on success and 0 on any exception, never a partial count.
            return (uint)buf.Length;
        }

        /// <summary>
        /// Write string to port
        /// </summary>
        /// <param name="buf">string to write</param>
        /// <returns>Number of characters writtent</returns>
        public uint Write (string buf)
        {
            try
            {
                // Counts chars, not encoded bytes; the port's Encoding decides how many bytes each
                // char becomes.
                serialPort.Write(buf.ToCharArray(), 0, buf.Length);
            }
            catch
            {
                return 0;
            }
            return (uint)buf.Length;
        }

        /// <summary>
        /// Wait until all bytes have been transmitted.
        /// </summary>
        public void WaitAllTx()
        {
            // Spins and yields until the driver's output buffer is empty; with flow control
            // holding output this may never return.
            for (; serialPort.BytesToWrite > 0; ) { Thread.Sleep(0); }
        }

        /// <summary>
        /// Port speed
        /// </summary>
        public int speed
        {
            set { serialPort.BaudRate = value; }
            get { return serialPort.BaudRate; }
        }

        /// <summary>
        /// Port number. If set, must call Open after
        /// </summary>
        public int id
        {
            set 
            {   
                portNumber = value;
                // Renaming is only accepted while the port is closed, so close it first, then call
                // Open.
                serialPort.PortName = "COM"+portNumber;
            }
            get { return this.portNumber;  }
        }

        /// <summary>
        /// Write timeout of the port
        /// </summary>
        public int WriteTimeout
        {
            set { serialPort.WriteTimeout = value; }
            get { return serialPort.WriteTimeout; }
        }

        /// <summary>
        /// Read timeout of the port
        /// </summary>
        public int ReadTimeout
        {
            set { serialPort.ReadTimeout = value; }
            get { return serialPort.ReadTimeout; }
        }


        /// <summary>
        /// Set Read and Write buffer size.
        /// </summary>
        /// <param name="inBuf">Must be greater than zero</param>
        /// <param name="outBuf"></param>
        /// <returns>False for failure</returns>
        public bool SetBuffers (uint inBuf, uint outBuf)
        {
            try
            {
                // The casts turn a uint above int.MaxValue into a negative int, which the setter
                // rejects, giving false.
                serialPort.ReadBufferSize = (int)inBuf;
                // If only this set fails, the read buffer size above has already changed.
                serialPort.WriteBufferSize = (int)outBuf;
            }
            catch 
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flush port
        /// </summary>
        /// <param name="rx">true to flush input buffer</param>
        /// <param name="tx">true to flush output buffer</param>
        /// <returns>Always true.</returns>
        public bool Flush (bool rx, bool tx)
        {
            // Discarding throws when the port is not open, so the stated true return does not
            // cover a closed port.
            if (rx)
                serialPort.DiscardInBuffer();
            if (tx)
                serialPort.DiscardOutBuffer();
            return true;
        }

        /// <summary>
        /// List of standard speeds.
        /// </summary>
        static public readonly int[] StdBaudRates = new int[]{300, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600};
        /// <summary>
        /// External Event Recieved. Send RXEventArgs structure
        /// </summary>
        public event RXDataHandler RxData
        {
            // Synchronized locks this instance, so concurrent add and remove on rxDataHandlers do
            // not lose a subscriber.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { rxDataHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { rxDataHandlers -= value; }
        }

        /// <summary>
        /// Delegate for RXData
        /// </summary>
        public delegate void RXDataHandler (object sender, System.EventArgs e);
        private RXDataHandler rxDataHandlers;

        /// <summary>
        /// Call back from System.IO.Ports.SerialPort to notify DataRecieved.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataRxHandler (object sender, SerialDataReceivedEventArgs e)
        {
            // With no subscriber the bytes are left unread in the input buffer, not consumed. The
            // subscribers are taken once, so an unsubscribe on another thread cannot null them here.
            RXDataHandler handler = rxDataHandlers;
            if (handler != null)
            {
                int iLen;
                int i;

                // The count is taken once, so bytes arriving during the loop wait for the next
                // DataReceived call.
                iLen = serialPort.BytesToRead;
                byte[] bRx = new byte[iLen];
                for (i = 0; i < iLen; i++)
                {   // Keep reading if port is open && no TimeOut Exception
                    // Rechecked per byte so DisableRxThread, which Close calls first, stops a
                    // running handler from reading on.
                    if (!rxEventEnabled)
                        return;
                    try
                    {
                        bRx[i] = (byte)serialPort.ReadByte();
                    }
                    catch (TimeoutException)
                    {   // Just drop out! Close port if we timeout!
                        return;
                    }
                    catch (InvalidOperationException)
                    {   // Closed by Close between the flag check and the read
                        return;
                    }
                }
                RXEventArgs rx = new RXEventArgs(bRx);
                // Raised on the thread that System.IO.Ports uses for DataReceived, not on the
                // thread that opened the port.
                handler(this, rx);  // External event ready - Invoke
            }
        }

        /// <summary>
        /// Event Arguments passed in delegate: RXDataHandler
        /// </summary>
        public class RXEventArgs : System.EventArgs
        {
            public byte [] buf;

            public RXEventArgs (byte[] buffer)
            {
                buf = buffer;
            }
        }
        /// <summary>
        /// Test structure for Serial Port
        /// </summary>
        public class Test
        {

            static int rx_index;
            /// <summary>
            /// For debugging - called during port_in.RXData delegate. Prints ALL bytes received
            /// with index, character and hex characters
            /// </summary>
            static void port_in_RxData (object sender, System.EventArgs e)
            {
                // The cast assumes every event comes from Port with RXEventArgs.
                RXEventArgs rx = (RXEventArgs) e; 

                for (int i = 0; i < rx.buf.Length; i++)
                {
                    System.Console.WriteLine(rx_index.ToString() + " " + (char)rx.buf[i] + " : " + rx.buf[i].ToString("x"));
                    rx_index++;
                }
            }

            [MTAThread]
            static void Main()
            {
                Port port_out;

                System.Console.WriteLine("Testing Communication.Serial.Port class");
                int i;
                
                // Simple enumeration: get ports 0 to 254 then print valid data
                for (i=0; i < 255; i++)
                {
                    port_out = new Port(i, 115200);

                    if (port_out.Open () == true)
                        System.Console.WriteLine ("Port " + i + " Ok");

                    // Close is safe on a port that failed to open, since the discard errors are
                    // caught.
                    port_out.Close();  // Close anyway
                }
            }
        }
    }
}
