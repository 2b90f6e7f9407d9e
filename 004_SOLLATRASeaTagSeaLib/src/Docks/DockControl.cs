/*
 * Drives a docking station on a shared serial port, and the tag seated in it, as a state machine
 * whose opState setter carries out each state's entry action. Replies reach CommandHandler, which
 * records heartbeats and the tag ID and signals one AutoResetEvent per command name. WaitCmd and
 * the two CmdOut_handshake methods block on those events after writing through CmdOut, and every
 * write locks the port. DispatcherTimers poll for the tag, resend connect requests and drop back
 * to detection when replies stop. BackgroundWorkers run config reads and writes, downloads,
 * erasing, release tests, scripts and firmware uploads, and their completion handlers choose the
 * next state. A normal session goes from DetectTag to ConnectToTag once a heartbeat shows enough
 * capacitor voltage, then to Connected on the first other reply, where the model is read and the
 * tag object replaced, then through ReadConfig to Idle.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Threading;
using System.ComponentModel;
using SOLLATRA.Communication.Serial;
using SOLLATRA.SeaTag.SeaLib.Tags;
using System.IO;
using System.Windows.Threading;
using SOLLATRA.SeaTag.SeaLib.Docks.UI;

namespace SOLLATRA.SeaTag.SeaLib.Docks
{
    /// <summary>
    /// Several handlers read or drive the instance held in IOConnections.dockController rather than
    /// this, so the class assumes that field refers to the same controller.
    /// </summary>
    public class DockControl
    {
        #region Delegates
        public delegate void dockControlDelegate();
        #endregion

        /// <summary>
        /// Assigning a value through opState may start work: the setter's switch acts on DetectTag,
        /// Sleep, Charging, ConnectToTag, Connected, Idle, ReadConfig, WriteConfig, Erase,
        /// Download, ReleaseTest, PlayScript, UploadDockFirmware, UploadTagFirmware and
        /// ConnectionTest, while the remaining values are only recorded.
        /// </summary>
        public enum OperationState
        {
            Disconnected,
            Sleep,
            Charging,
            DetectTagBootLoader,
            IdleBootLoader,
            DetectTag,
            ConnectToTag,
            Connected,
            Idle,
            Download,
            DownloadInProcess,
            UploadTagFirmware,
            UploadDockFirmware,
            UploadFirmwareInProcess,
            Erase,
            WriteConfig,
            ReadConfig,
            ReleaseTest,
            PlayScript,
            PlayScriptInProgress,
            LoadArgosLog,
            LoadArgosLogInProgress,
            ConnectionTest,
            unknown
        }
        /// <summary>
        /// ZDOCK is the one value compared in this class; commands sent to it are wrapped in an
        /// ATDU frame by CmdOut and the handshake methods.
        /// </summary>
        public enum DockTypes { SDOCK1 = 1, SDOCK2 = 2, ZDOCK=3 };

        public bool factoryMode = false;
        /// <summary>
        /// Read and cleared by readConfigWorkerCompleted: when true, the next completed config read
        /// is judged by tag.verifyConfig, which leads either to saving the config or to a retry
        /// prompt.
        /// </summary>
        public bool verifyingConfig = false;
        /// <summary>
        /// Shared by download and firmware upload, set from worker progress reports and read by
        /// dlProgressChanged and ulProgressChanged subscribers. DLWorkerCompleted treats a value of
        /// 90 or more as a finished download.
        /// </summary>
        public int progress = 0;
        /// <summary>
        /// Path picked in the script or firmware file dialog; the worker started right after it
        /// reads this field, so it has to be set before RunWorkerAsync is called.
        /// </summary>
        public string fileName;


        
        private int _connectProgress = 0;
        public int uploadSize = 0;    
        private DockTypes _dockType = DockTypes.SDOCK1;
        private OperationState _opState;

        public int dockID = 0;
        /// <summary>
        /// Port and protocol are the shared objects from IOConnections; every write in this class
        /// locks port so commands from the UI thread and from workers are not interleaved.
        /// </summary>
        public Protocol protocol;
        public Port port;
        /// <summary>
        /// Replaced by a model-specific subclass in the Connected state, keeping only ID and model,
        /// so code that holds the previous object keeps the generic one.
        /// </summary>
        public Tag tag = new Tag();
        /// <summary>
        /// One AutoResetEvent per Protocol.Command, keyed by the command's name string;
        /// CommandHandler sets the one whose key matches an incoming reply and WaitCmd blocks on
        /// it.
        /// </summary>
        private Dictionary<string, AutoResetEvent> cmdReceptionEvents;
        /// <summary>
        /// Replaced by every incoming command, heartbeats included, so code reading it after
        /// WaitCmd sees whatever arrived last, which may be later than the reply it waited for.
        /// </summary>
        public ProtocolCmd LastCmdReceived;

        /// <summary>
        /// While not null, each outgoing command is echoed to this display; doDownload closes it
        /// before a download starts.
        /// </summary>
        public RawCommsDisplay rawCommsDisplay = null;

        public event EventHandler<opStateChangedEventArgs> connectProgressChanged;
        public event EventHandler<opStateChangedEventArgs> opStateChanged;
        public event EventHandler<opStateChangedEventArgs> dlProgressChanged;
        public event EventHandler<opStateChangedEventArgs> ulProgressChanged;
        public event EventHandler<tagChangedEventArgs> tagChanged;
        public event EventHandler<EventArgs> dockChanged;

        /// <summary>
        /// DLWorker, eraseWorker and releaseTestWorker are created anew by the methods that start
        /// them; the config, upload and script workers are built once in SetupWorkers and reused,
        /// which is why their starters check IsBusy.
        /// </summary>
        public BackgroundWorker DLWorker;
        public BackgroundWorker readConfigWorker;
        public BackgroundWorker writeConfigWorker;
        public BackgroundWorker eraseWorker;
        public BackgroundWorker uploadFirmwareWorker;
        public BackgroundWorker releaseTestWorker;
        public BackgroundWorker playScriptWorker;

        /// <summary>
        /// Holds a time of day without a date; doIdleBootLoader measures from it, and a completed
        /// firmware upload sets it 17 s in the future.
        /// </summary>
        public TimeSpan lastDetectTime = DateTime.Now.TimeOfDay;
        public DispatcherTimer idleTimer = new DispatcherTimer();
        /// <summary>
        /// DispatcherTimers raise Tick on the dispatcher of the thread that created them, here the
        /// thread that built this controller.
        /// </summary>
        DispatcherTimer connectTimer = new DispatcherTimer();
        DispatcherTimer timeoutTimer = new DispatcherTimer();
        DispatcherTimer sleepTimer = new DispatcherTimer();
        
        public const int STARTUPDELAY = 3000;
        /// <summary>
        /// Also used as the pause in milliseconds between lines of a played script.
        /// </summary>
        public const int DETECTIONDELAY = 500;
        public const int DOCKTIMEOUT = 30;
        /// <summary>
        /// In milliseconds, the default wait for a reply in the handshake and single-reply calls.
        /// </summary>
        public const int HANDSHAKETIMEOUT = 3000;
        public const int DLTIMEOUT = 10000;
        public const int PACKETSIZE = 16;
        /// <summary>
        /// Serves as a try count (pinging the tag bootloader up to 10 times), as 10 ms (the first
        /// connect timer interval) and as 10 s (later connect intervals and the doIdle detect
        /// period), depending on where it is used.
        /// </summary>
        public const int HANDSHAKERETRY = 10;
        /// <summary>
        /// The firmware upload aborts once more than this many consecutive line sends fail, that is
        /// on the sixth failure in a row.
        /// </summary>
        public const int FIRMWAREUPDATERETRIES = 5;
        /// <summary>
        /// In minutes: the sleep timer fires after 60 minutes spent in Idle.
        /// </summary>
        public const int SLEEPMODETIME = 60;

        /// <summary>
        /// Takes the shared port and protocol from IOConnections, builds the reply events before
        /// anything can wait on them, then hooks up the timers and workers.
        /// </summary>
        public DockControl()
        {
            port = IOConnections.dockPort;
            protocol = IOConnections.protocol;

            // initialize the events we could be waiting on for command confirmation
            int numCommads = Enum.GetValues(typeof(Protocol.Command)).Length;
            // Sized to the number of Protocol.Command values; each value then gets its own
            // unsignalled event under its name, so CommandHandler can look an event up directly
            // from a reply's command string.
            cmdReceptionEvents = new Dictionary<string, AutoResetEvent>(numCommads);
            foreach (Protocol.Command cmd in Enum.GetValues(typeof(Protocol.Command)))
            {
                cmdReceptionEvents[cmd.ToString()] = new AutoResetEvent(false);
            }
            // initialize timers
            InitTimers();
            // setup background workers
            SetupWorkers();
        }

        /// <summary>
        /// Raises dockChanged on every assignment, even when the value does not change.
        /// </summary>
        public DockTypes dockType
        {
            get
            {
                return _dockType;
            }
            set
            {
                _dockType = value;
                On_dockChanged(System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Assigning the current value raises nothing; any change raises connectProgressChanged
        /// with the current state as both old and new state.
        /// </summary>
        public int connectProgress
        {
            get
            {
                return _connectProgress;
            }
            set
            {
                if (_connectProgress == value)
                    return;
                _connectProgress = value;
                On_connectProgressChanged(new opStateChangedEventArgs(_opState, _opState));
            }
        }

        protected virtual void On_connectProgressChanged(opStateChangedEventArgs e)
        {
            if (connectProgressChanged != null)
                connectProgressChanged(this, e);
        }

        protected virtual void On_opStateChanged(opStateChangedEventArgs e)
        {
            if (opStateChanged != null)
                opStateChanged(this, e);
        }
        /// <summary>
        /// The event arguments carry the state of IOConnections.dockController, not of this
        /// instance, with the same value as old and new.
        /// </summary>
        protected virtual void On_dlProgressChanged(System.EventArgs e)
        {
            if (dlProgressChanged != null)
                dlProgressChanged(this, new opStateChangedEventArgs(IOConnections.dockController.opState, IOConnections.dockController.opState));
        }
        protected virtual void On_ulProgressChanged(System.EventArgs e)
        {
            if (ulProgressChanged != null)
                ulProgressChanged(this, new opStateChangedEventArgs(IOConnections.dockController.opState, IOConnections.dockController.opState));
        }
        protected virtual void On_tagChanged(tagChangedEventArgs t)
        {
            if (tagChanged != null)
                tagChanged(this, t);
        }
        protected virtual void On_dockChanged(System.EventArgs t)
        {
            if (dockChanged != null)
            {
                dockChanged(this, t);
            }
        }
        

        private void SetupWorkers()
        {
            // This first DLWorker gets no DoWork handler; doDownload builds a fresh DLWorker with
            // the partial or full download handler before each download.
            DLWorker = new BackgroundWorker();
            DLWorker.WorkerReportsProgress = true;
            DLWorker.WorkerSupportsCancellation = true;
            DLWorker.ProgressChanged += new ProgressChangedEventHandler(DLWorkerProgressChanged);
            DLWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DLWorkerCompleted);

            readConfigWorker = new BackgroundWorker();
            readConfigWorker.WorkerSupportsCancellation = true;
            readConfigWorker.DoWork += new DoWorkEventHandler(doReadConfig);
            readConfigWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(readConfigWorkerCompleted);

            writeConfigWorker = new BackgroundWorker();
            writeConfigWorker.WorkerSupportsCancellation = true;
            writeConfigWorker.DoWork += new DoWorkEventHandler(doWriteConfig);
            writeConfigWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(writeConfigWorkerCompleted);

            // doErase() replaces this worker with one running tag.doEraseW before it starts any
            // erase.
            eraseWorker = new BackgroundWorker();
            eraseWorker.DoWork += new DoWorkEventHandler(doErase);

            uploadFirmwareWorker = new BackgroundWorker();
            uploadFirmwareWorker.WorkerReportsProgress = true;
            uploadFirmwareWorker.WorkerSupportsCancellation = true;
            uploadFirmwareWorker.DoWork += new DoWorkEventHandler(doUploadFirmware);
            uploadFirmwareWorker.ProgressChanged += new ProgressChangedEventHandler(uploadFirmwareWorkerProgressChanged);
            uploadFirmwareWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(uploadFirmwareWorkerCompleted);

            playScriptWorker = new BackgroundWorker();
            playScriptWorker.WorkerReportsProgress = true;
            playScriptWorker.WorkerSupportsCancellation = true;
            playScriptWorker.DoWork += new DoWorkEventHandler(doPlayScript);
            playScriptWorker.ProgressChanged += new ProgressChangedEventHandler(playScriptWorkerProgressChanged);
            playScriptWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(playScriptWorkerCompleted);
        }

        /// <summary>
        /// Only the sleep timer runs in normal operation without being started by a state change;
        /// all four timers are started by the opState setter and stop themselves in their tick
        /// handlers once the state no longer fits.
        /// </summary>
        private void InitTimers()
        {
            timeoutTimer.Tick += new EventHandler(checkTimeout);

            connectTimer.Tick += new EventHandler(doConnect);
            // TimeSpan(0,0,0,0,10) is 10 ms; the Charging state and strong heartbeats later change
            // it to 10 s, and nothing shown sets it back.
            connectTimer.Interval = new TimeSpan(0, 0, 0, 0, HANDSHAKERETRY);

            idleTimer.Tick += new EventHandler(doIdle);
            // doIdle runs every 3 s.
            idleTimer.Interval = new TimeSpan(0, 0, 3);

            // TimeSpan(0, 60, 0) is 60 minutes.
            sleepTimer.Interval = new TimeSpan(0, SLEEPMODETIME, 0);
            sleepTimer.Tick += new EventHandler(doSleepMode);
        }

        /// <summary>
        /// Assigning the current value does nothing, so a state's entry action does not run again;
        /// for example, setting ReadConfig while already in ReadConfig starts no second read.
        /// </summary>
        public OperationState opState
        {
            get
            {
                return _opState;
            }
            set
            {
                if (_opState == value)
                    return;
                // Subscribers are notified before the field changes, so during the event opState
                // still returns the old state; the new one is only in the event arguments.
                On_opStateChanged(new opStateChangedEventArgs(_opState, value));
               _opState = value;

                // The sleep countdown stops whenever the controller leaves Idle for any state
                // other than Sleep, so the 60 minutes count from the latest entry into Idle.
                if (_opState != OperationState.Sleep && sleepTimer.IsEnabled)
                    sleepTimer.Stop();

                switch (_opState)
                {

                    // Turbo is switched off by a request sent before the port is reopened at
                    // DockConfig.data.DockBaudRate, so the request goes out at the rate the port
                    // was running at, and the tag object's flag is cleared last.
                    case OperationState.DetectTag:
                        // if the port is in turbo mode, set its baudrate back to the 
                        // normal value and turn turbo mode off
                        if (tag.Turbo.Enabled)
                        {
                            doTurboMode(false);
                            IOConnections.UpdatePort(port, port.id.ToString(), DockConfig.data.DockBaudRate);
                            tag.Turbo.Enabled = false;
                        }

                        // The connect timer keeps whatever interval was last set: 10 ms from
                        // InitTimers, or 10 s after Charging or a strong heartbeat changed it.
                        if (!connectTimer.IsEnabled)
                            connectTimer.Start();
                        break;

                    #region Sleep
                    // Entering Sleep sends MONITOR twice. While asleep, CommandHandler stores each
                    // reply and returns, and cancel() is a way back to DetectTag.
                    case OperationState.Sleep:
                        doMonitor();
                        doMonitor();
                        break;
                    #endregion

                    #region Charging
                    // A low-voltage heartbeat leads here. A connect request goes out at once, the
                    // connect timer resends every 10 s, and timeoutTimer drops back to detection
                    // when both heartbeats and replies stop.
                    case OperationState.Charging:
                        doConnectToTag();
                        connectTimer.Interval = new TimeSpan(0, 0, HANDSHAKERETRY);
                        if (!connectTimer.IsEnabled)
                            connectTimer.Start();
                        if(!timeoutTimer.IsEnabled)
                            timeoutTimer.Start();
                        break;

                    #endregion

                    #region ConnectToTag
                    // connectProgress starts at 20 and rises with heartbeats in CommandHandler.
                    // Each Thread.Sleep blocks the thread that assigned the state, so this entry
                    // holds its caller for about 600 ms.
                    case OperationState.ConnectToTag:
                        connectProgress = 20;
                        System.Threading.Thread.Sleep(300);
                        doConnectToTag();
                        System.Threading.Thread.Sleep(300);
                        doConnectToTag();
                        if (!connectTimer.IsEnabled)
                            connectTimer.Start();
                        break;
                    #endregion

                    #region Connected
                    case OperationState.Connected:
                        // get the device model
                        tag.Model = "";
                        doGetModel();

                        // return to tag detection if tag type is not recognized
                        if (tag._Model == Tag.TagModel.NA)
                        {
                            opState = OperationState.DetectTag;
                            break;
                        }

                        // now create an instance of the correct type of tag
                        int tagId = this.tag.ID;
                        Tag.TagModel tagModel = this.tag._Model;

                        // Models are grouped three ways: GEO and GEO_B get Geo, the SMOD variants
                        // and MOD_PERC1 get Mod, and the SGEO2 variants get GeoPSAT. Any other
                        // model returns to DetectTag and leaves this setter at once.
                        switch (this.tag._Model)
                        {
                            case Tag.TagModel.GEO:
                                this.tag = new Geo();
                                break;
                            case Tag.TagModel.GEO_B:
                                this.tag = new Geo();
                                break;
                            case Tag.TagModel.SMOD:
                                this.tag = new Mod();
                                break;
                            case Tag.TagModel.SMOD_B:
                                this.tag = new Mod();
                                break;
                            case Tag.TagModel.SMOD_C:
                                this.tag = new Mod();
                                break;
							case Tag.TagModel.SGEO2:
                                this.tag = new GeoPSAT();
                                break;
                            case Tag.TagModel.SGEO2B:
                                this.tag = new GeoPSAT();
                                break;
                            case Tag.TagModel.SGEO2_TT:
                                this.tag = new GeoPSAT();
                                break;
                            case Tag.TagModel.MOD_PERC1:
                                this.tag = new Mod();
                                break;
                            default:
                                opState = OperationState.DetectTag;
                                return;
                        }
                        if (tagModel == Tag.TagModel.SGEO2_TT)
                            tagModel = Tag.TagModel.SGEO2; // hide the turbo-capable identification from the user, its the same SGEO2 to them
                        // Assigned after construction so the saved values replace whatever the new
                        // subclass starts with; tagChanged then lets subscribers switch to the new
                        // object.
                        this.tag._Model = tagModel;
                        this.tag.ID = tagId;
                        this.tag.LastDetected = System.DateTime.Now;
                        On_tagChanged(new tagChangedEventArgs(this.tag));

                        
                        // now read the tag config in the background
                        opState = OperationState.ReadConfig;
                        break;
                    #endregion

                    #region Idle
                    // The sleep timer is not started for SMOD tags, so those never fall asleep
                    // through it; for other models, 60 minutes in Idle lead to Sleep.
                    case OperationState.Idle:
                        if (!idleTimer.IsEnabled)
                            idleTimer.Start();
                        if(!sleepTimer.IsEnabled && tag._Model != Tag.TagModel.SMOD)
                            sleepTimer.Start();
                        break;
                    #endregion

                    #region ReadConfig
                    // ReadConfig and WriteConfig start their reused workers only if idle, so the
                    // state can change while an earlier run is still going.
                    case OperationState.ReadConfig:
                        doReadConfig();
                        break;
                    #endregion

                    #region WriteConfig
                    case OperationState.WriteConfig:
                        doWriteConfig();
                        break;
                    #endregion

                    #region Erase
                    case OperationState.Erase:
                        doErase();
                        break;
                    #endregion

                    #region Download
                    // The download path may open dialogs and returns to ReadConfig when the tag
                    // reports no packets.
                    case OperationState.Download:
                        doDownload();
                        break;
                    #endregion

                    #region ReleaseTest
                    case OperationState.ReleaseTest:
                        doReleaseTest();
                        break;
                    #endregion

                    #region playScript
                    case OperationState.PlayScript:
                        doPlayScript();
                        break;
                    #endregion
                    #region UploadDockFirmware
                    case OperationState.UploadDockFirmware:
                        doUploadDockFirmware();
                        break;
                    #endregion
                    #region UploadTagFirmware
                    case OperationState.UploadTagFirmware:
                        doUploadTagFirmware();
                        break;
                    #endregion
                    #region ConnectionTest
                    case OperationState.ConnectionTest:
                        doNoiseTest();
                        break;
                        #endregion
                }
            }
        }

        /// <summary>
        /// Wired as an event handler. It leaves Sleep for DetectTag, or otherwise cancels a running
        /// download or, failing that, a running config read; when none of these apply it does
        /// nothing.
        /// </summary>
        public void cancel(object sender, EventArgs e)
        {
            if (IOConnections.dockController.opState == OperationState.Sleep)
                IOConnections.dockController.opState = DockControl.OperationState.DetectTag;
            else if (DLWorker.IsBusy)
                DLWorker.CancelAsync();
            else if (readConfigWorker.IsBusy)
                readConfigWorker.CancelAsync();
        }

        /// <summary>
        /// Sends MONITOR when port.Open() returns true; any exception from the write is swallowed
        /// so stopping does not throw.
        /// </summary>
        public void Stop()
        {
            if (port.Open())
            {
                try
                {
                    CmdOut("$B,0,MONITOR\r\n");
                }
                catch { }
            }
        }
        /// <summary>
        /// This checks if there has been no communication with the tag for 30 seconds.
        /// If it detects a timeout it returns to tag detection.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkTimeout(object sender, EventArgs e)
        {
            // Outside ConnectToTag and Charging the timer stops itself and checks nothing.
            if (_opState != OperationState.ConnectToTag && _opState != OperationState.Charging)
            {
                timeoutTimer.Stop();
                return;
            }
            // Both clocks must be stale: a heartbeat within 30 s, or any other reply within 30 s,
            // keeps the controller in its current state.
            TimeSpan dif = DateTime.Now - tag.Heart.LastHeartBeat;
            if (dif.TotalSeconds > 30)
                if ((DateTime.Now - tag.LastDetected).TotalSeconds > 30)
                {   
                    timeoutTimer.Stop();
                    opState = OperationState.DetectTag;
                }
        }

        public void doReboot(){
            CmdOut(protocol.cmd_RB(tag.ID.ToString()));
        }

        public void doMonitor()
        {
            CmdOut("$B,0,MONITOR\r\n");
        }

        public void doConnectToTag()
        {
            CmdOut("$B,0,CONNECT\r\n");
        }

        /// <summary>
        /// Pauses the state machine, asks the user to start, then reads the RF threshold and a
        /// noise test from the tag and shows a rating. The previous state is re-entered at the end,
        /// which runs its entry action again; for example, returning to Idle restarts the idle
        /// timer.
        /// </summary>
        public bool doNoiseTest()
        {
            OperationState oldOpState = opState;
            // Stops the timer matching the state, so it cannot send detect or connect requests
            // during the long waits below.
            switch (oldOpState)
            {
                case OperationState.Charging:
                case OperationState.DetectTag:
                case OperationState.ConnectToTag:
                    connectTimer.Stop();
                    break;
                case OperationState.Idle:
                    idleTimer.Stop();
                    break;
            }
            // The setter takes no action for unknown, and doConnect, doIdle and checkTimeout stop
            // their timers on their next tick because this state is outside the ones each allows.
            opState = OperationState.unknown;

            int rfThreshold = 0;
            bool success = false;
            
            StringBuilder sb = new StringBuilder();
            sb.Append("Instructions:\n");
            sb.Append("1. Insert tag to be tested.\n");
            sb.Append("2. Press OK.\n");
            sb.Append("3. Repeat Test 3 times, write down results\n");
            sb.Append("4. Check results to ensure gathered data is consistent.\n");
            sb.Append("Please be patient. Interface will pause for 30 seconds while the test runs.");

            MessageBoxResult response = MessageBox.Show(sb.ToString(), "Start Tag Communication Test", MessageBoxButton.OKCancel);
            if (response == MessageBoxResult.OK)
            {
                // The RT reply's second comma-separated field is read as the threshold; the wait
                // is 1 s.
                CmdOut("$10000,0,GT,RFTHOLD\r\n");
                if (WaitCmd(Protocol.Command.RT, 1000))
                {
                    if(!int.TryParse(LastCmdReceived.Data.Split(new char[]{','})[1], out rfThreshold))
                        success = true;
                }
                else
                    success = true;
                // The noise test runs when the threshold reply arrived and its second field
                // parsed; a missing reply or an unparsable field sets the flag and leads to the
                // error box instead.
                if (!success)
                {
                    CmdOut("$10000,0,NT\r\n");
                    // Waits up to 25 s for the NTR reply; when it does not come, no result dialog
                    // is shown.
                    if (WaitCmd(Protocol.Command.NTR, 25000))
                    {
                        // Fields 0, 1 and 2 are read as min, average and max; an unparsable field
                        // leaves its value at 0, as TryParse does on failure.
                        string[] results = LastCmdReceived.Data.Split(new char[] { ',' });
                        success &= !int.TryParse(results[0], out int min);
                        success &= !int.TryParse(results[1], out int avg);
                        success &= !int.TryParse(results[2], out int max);
                        if (!success) 
                        {
                            // check noise
                            string noise;
                            // Noise is rated from the average against the threshold. With a
                            // threshold of 100, an average of 40 is LOW, 70 is MEDIUM and 100 or
                            // more is HIGH.
                            if (avg < rfThreshold / 2)
                                noise = "LOW";
                            else if (avg < rfThreshold)
                                noise = "MEDIUM";
                            else
                                noise = "HIGH";

                            // check signal strength
                            string strength = "";
                            // Signal is rated from the maximum. With a threshold of 100, a max of
                            // 90 is WEAK/NONE, 150 is CAUTION and 200 or more is STRONG.
                            if (max < rfThreshold)
                                strength = "WEAK/NONE";
                            else if (max < rfThreshold * 2)
                                strength = "CAUTION";
                            else
                                strength = "STRONG";

                            // Get the recommendation
                            // decide which message to display to the end user
                            string thirdLine = ""; // prepopulate to satisfy compilier
                            string finalAction = "";

                            System.Text.StringBuilder m = new System.Text.StringBuilder();
                            m.Append("Communication Test Results:\n");
                            m.AppendFormat("Dock Interference: {0}\n", noise);
                            // With HIGH noise the signal rating is left out of the message, and
                            // the advice only asks to move the dock.
                            if (noise != "HIGH")
                            {
                                m.AppendFormat("Tag Signal Strength: {0}\n", strength);
                                switch (strength)
                                {
                                    case "CAUTION":
                                        thirdLine = "Rotate Tag 90 degrees and try again";
                                        break;
                                    case "WEAK/NONE":
                                        thirdLine = "Tag may be in deep sleep.\n Put tag in light-charging station for 30 min, then try again.\n";
                                        break;
                                }
                            }
                            switch (noise)
                            {
                                case "MEDIUM":
                                case "HIGH":
                                    finalAction = "Move dock away from electronics and try again.";
                                    break;
                            }
                            m.AppendFormat("Min: {0} Avg: {1} Max: {2}\n RF Threshold: {3}\n", min, avg, max, rfThreshold);
                            // The all-clear text appears only for LOW noise with a STRONG signal;
                            // every other mix prints the collected advice, which may be blank for
                            // LOW noise with a WEAK/NONE signal only when thirdLine is set.
                            if (noise == "LOW" && strength == "STRONG")
                            {
                                m.Append("\nSuggested Action: None (Everything is OK)");
                            }
                            else
                            {
                                m.AppendFormat("\nSuggested Action: {0} {1}\n", finalAction, thirdLine);
                            }
                            System.Windows.Forms.MessageBox.Show(m.ToString(), "Signal Test");
                        }
                    }
                    else
                        success = true;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Noise Test Error Occured");
                }
            }
            // restore the previous state
            if (oldOpState != OperationState.ConnectionTest)
                opState = oldOpState;
            else
                opState = OperationState.DetectTag;
            return false;
        }
        
        /// <summary>
        /// Starts from an unsupported, disabled mode with baud 0, text format and one packet per
        /// transmission. A TS reply within 3 s marks it supported and fills it from fields ON/OFF,
        /// baud rate, packets per transmission and format number; an unparsable number becomes 0.
        /// </summary>
        public Tag.TurboMode doTurboMode(bool on)
        {
            Tag.TurboMode mode = new Tag.TurboMode();
            mode.BaudRate = 0;
            mode.DataFormat = Tag.TurboModeDataFormat.Text;
            mode.Enabled = false;
            mode.Supported = false;
            mode.PacketsPerTx = 1;
            int dataFormat = 0;

            CmdOut(protocol.cmd_TurboMode(tag.ID.ToString(), on));
            if (WaitCmd(Protocol.Command.TS, 3000))
            {
                mode.Supported = true;
                string[] splitCmd = LastCmdReceived.Data.Split(new char[] { ',' });
                string tempResult = splitCmd[0];
                mode.Enabled = tempResult == "ON";
                int.TryParse(splitCmd[1], out mode.BaudRate);
                int.TryParse(splitCmd[2], out mode.PacketsPerTx);
                int.TryParse(splitCmd[3], out dataFormat);
                mode.DataFormat = (Tag.TurboModeDataFormat)dataFormat;
            }
            return mode;
        }
        
        /// <summary>
        /// A single ping with 3 s for an ACK decides between the bootloader idle state and normal
        /// detection; success restarts the 30 s clock used by doIdleBootLoader.
        /// </summary>
        public void doDetectTagBootLoader()
        {
            if (CmdOut_handshake(protocol.cmd_Ping(), 1, 3000))
            {
                opState = OperationState.IdleBootLoader;
                lastDetectTime = System.DateTime.Now.TimeOfDay;
            }
            else
                opState = OperationState.DetectTag;
        }

        /// <summary>
        /// Tick handler of the sleep timer.
        /// </summary>
        public void doSleepMode(object sender, EventArgs e)
        {
            opState = OperationState.Sleep;
        }


        /// <summary>
        /// Each tick sends a detect request and a connect request through the shared controller.
        /// The timer stops itself once any non-heartbeat reply has come within the last 6 s, or
        /// when the state is not one of the three connecting states.
        /// </summary>
        public void doConnect(object sender, EventArgs e)
        {
            if (_opState != OperationState.ConnectToTag && _opState != OperationState.Charging && _opState != OperationState.DetectTag)
            {
                connectTimer.Stop();
                return;
            }
            
            IOConnections.dockController.CmdOut(protocol.cmd_Detect());
            IOConnections.dockController.CmdOut("$B,0,CONNECT\r\n");
            if(DateTime.Now.Subtract(IOConnections.dockController.tag.LastDetected).TotalSeconds < 6)
                connectTimer.Stop();
        }

        /// <summary>
        /// Runs every 3 s while in Idle, Download, WriteConfig, UploadTagFirmware or PlayScript,
        /// and stops itself in any other state.
        /// </summary>
        public void doIdle(object sender, EventArgs e)
        {
            if (_opState != OperationState.Idle && _opState != OperationState.Download && _opState != OperationState.WriteConfig && 
                _opState != OperationState.UploadTagFirmware && _opState != OperationState.PlayScript)
            {
                idleTimer.Stop();
                return;
            }
            // A detect request goes out only after 10 s without a reply, so a busy exchange
            // generates no extra traffic.
            if (DateTime.Now > tag.LastDetected + new TimeSpan(0,0,HANDSHAKERETRY))
                CmdOut(protocol.cmd_Detect());
            // After 20 s without any non-heartbeat reply the controller returns to detection,
            // except during UploadTagFirmware, where the tag may be silent for longer.
            if (DateTime.Now.Subtract(tag.LastDetected).TotalSeconds > 20 && _opState != OperationState.UploadTagFirmware)
            {
                opState = OperationState.DetectTag;
                if (idleTimer.IsEnabled) idleTimer.Stop();
                
            }
        }

        /// <summary>
        /// Compares seconds since midnight. With lastDetectTime set 17 s ahead after an upload, the
        /// next ping comes about 47 s after the reset.
        /// </summary>
        public void doIdleBootLoader()
        {
            double timeSinceLastDetected = 0;
            TimeSpan n = DateTime.Now.TimeOfDay;
            timeSinceLastDetected = n.TotalSeconds - lastDetectTime.TotalSeconds;

            if (timeSinceLastDetected > 30)
                doDetectTagBootLoader();
        }

        /// <summary>
        /// A new worker is built on each call and runs the current tag object's release test; no
        /// completion handler is attached, so the state is not changed here when it ends.
        /// </summary>
        public void doReleaseTest()
        {
            releaseTestWorker = new BackgroundWorker();
            releaseTestWorker.DoWork += new DoWorkEventHandler(tag.doReleaseTestW);
            releaseTestWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Builds a new worker on each call so the erase runs on the current tag object's handler,
        /// off the calling thread.
        /// </summary>
        public void doErase()
        {
            // now has background worker to do this to give background cancellation functionality
            eraseWorker = new BackgroundWorker();
            eraseWorker.DoWork += new DoWorkEventHandler(tag.doEraseW);
            eraseWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Sends the erase request, waits 10 s, then asks for the log size; a size of 0 counts as
        /// erased. The state goes to ReadConfig before the result box is shown.
        /// </summary>
        public void doErase(object sender, EventArgs e)
        {
            int eraseResult = -1;
            // One try with 3 s for an OK; its result is not checked, since the log-size query
            // below decides success.
            CmdOut_handshake(tag, protocol.cmd_AD(tag.ID.ToString(), Protocol.DataField.E), 1, 3000);
            DateTime start = DateTime.Now;
            // Spins for 10 s from the erase request before asking for the log size.
            do
            {
                TimeSpan dif = DateTime.Now - start;
                if (dif.TotalSeconds >= 10)
                    break;
            } while (true);

            try
            {
                // Both buffers are flushed first so leftover bytes from the erase do not mix with
                // the reply to the size query.
                port.Flush(true, true);
                CmdOut(protocol.cmd_Get(tag.ID.ToString(), Protocol.DataField.LOGSIZE));
            }
            catch { }
            if (WaitCmd(Protocol.Command.RT, HANDSHAKETIMEOUT))
            {
                char[] ch = new char[] { ',' };
                string temp = LastCmdReceived.Data.Substring(LastCmdReceived.Data.IndexOf(','));
                string[] splitCmd = LastCmdReceived.Data.Split(ch);
                try
                {
                    // The second comma-separated field of the RT reply is the size. eraseResult
                    // stays -1 when no reply comes within 3 s or the field does not parse, and
                    // both count as a failure.
                    eraseResult = int.Parse(splitCmd[1]);
                }
                catch { }
            }
            opState = OperationState.ReadConfig;
            if (eraseResult != 0)
                System.Windows.Forms.MessageBox.Show("Failed to erase tag.");
            else
                System.Windows.Forms.MessageBox.Show("Tag successfully erased.");
        }

        #region Background Processes
        /// <summary>
        /// Copies the worker's percentage into progress before raising dlProgressChanged, so
        /// subscribers read the value from this controller.
        /// </summary>
        public void DLWorkerProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            progress = e.ProgressPercentage;
            dlProgressChanged(this, new opStateChangedEventArgs(IOConnections.dockController.opState, IOConnections.dockController.opState));
        }

        /// <summary>
        /// Idle is entered first, which starts the idle and sleep timers; the branches below then
        /// move on, and each resets progress and notifies subscribers.
        /// </summary>
        public void DLWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            opState = OperationState.Idle;
            // The percentage is checked before cancellation, so a download cancelled at 90% or
            // more is still processed as a success.
            if (progress >= 90)
            {
                if (tag.processLog())
                    MessageBox.Show("Download succeeded.");
                else
                    MessageBox.Show("Failed to process log.");
                progress = 0;
                dlProgressChanged(this, new opStateChangedEventArgs(IOConnections.dockController.opState, IOConnections.dockController.opState));
                // Entering Connected reads the model again, rebuilds the tag object and rereads
                // the config.
                opState = OperationState.Connected;
            }
            else if (e.Cancelled)
            {
                progress = 0;
                dlProgressChanged(this, new opStateChangedEventArgs(IOConnections.dockController.opState, IOConnections.dockController.opState));
                MessageBox.Show("Download canceled.");
                opState = OperationState.Connected;
            }
            else
            {
                progress = 0;
                dlProgressChanged(this, new opStateChangedEventArgs(IOConnections.dockController.opState, IOConnections.dockController.opState));
                // Yes enters Download again, starting a new download; No returns to detection.
                if (MessageBox.Show("Download failed. Retry?", "Download Failed", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    opState = OperationState.Download;
                else
                    opState = OperationState.DetectTag;
            }

            // The log writer stays open only when a retry download was started; any exception
            // while closing, such as no log being open, is ignored.
            try
            {
                if (tag.log.logWriter.CanWrite && opState != OperationState.Download)
                    tag.log.logWriter.Close();
            }
            catch { }
        }

        /// <summary>
        /// Checks for an empty tag, lets tag.doDownload(this) decide whether to go ahead, then
        /// starts a new worker running the partial or full download. When tag.doDownload returns
        /// false, nothing more happens here and the state stays Download.
        /// </summary>
        private void doDownload()
        {
            // close the raw comms display if it's open, it needs to be since dock control doesn't trigger events while downloading
            if (rawCommsDisplay != null)
            {
                rawCommsDisplay.Close();
                rawCommsDisplay = null;
            }
            // An empty tag is only refused when partial download is off, since a partial download
            // does not rely on the expected packet count.
            if(tag.basicConfig.ExpectedPacketCount == 0 && !tag._PartialDLOptions.Enabled)
            {
                System.Windows.MessageBox.Show("Cannot complete download, tag is empty", "Empty Tag");
                // re-read the tag config
                opState = OperationState.ReadConfig;
                return;
            }
            if (tag.doDownload(this))
            {
                DLWorker = new BackgroundWorker();
                if (tag._PartialDLOptions.Enabled)
                    DLWorker.DoWork += new DoWorkEventHandler(tag.doDownloadPartialW);
                else
                    DLWorker.DoWork += new DoWorkEventHandler(tag.doDownloadW);
                DLWorker.ProgressChanged += new ProgressChangedEventHandler(DLWorkerProgressChanged);
                DLWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DLWorkerCompleted);
                DLWorker.WorkerSupportsCancellation = true;
                DLWorker.WorkerReportsProgress = true;
                if (!DLWorker.IsBusy)
                {
                    DLWorker.RunWorkerAsync();
                }
                else
                {
                    opState = OperationState.Idle;
                    MessageBox.Show("Couldn't start log download because another download thread hasn't finished yet.");
                }
            }
        }

        /// <summary>
        /// Cancelling the dialog returns to Idle; otherwise the shared script worker starts only if
        /// idle, and a busy worker sends the state back to Idle without playing anything.
        /// </summary>
        public void doPlayScript()
        {
            System.Windows.Forms.OpenFileDialog openFD = new System.Windows.Forms.OpenFileDialog();
            openFD.Title = "Select script file to play";
            openFD.Filter = "Text files (*.txt)|*.txt";
            fileName = "";
            System.Windows.Forms.DialogResult result = openFD.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.Cancel)
            {
                opState = OperationState.Idle;
                return;
            }
            fileName = openFD.FileName;
            if (!playScriptWorker.IsBusy)
            {
                playScriptWorker.RunWorkerAsync();
                opState = OperationState.PlayScriptInProgress;
                return;
            }
            opState = OperationState.Idle;
        }

        /// <summary>
        /// Sends each line of the chosen file with CRLF added, waiting 500 ms between lines; a
        /// failure to open or read the file sets Idle, and the completion handler sets Idle again.
        /// </summary>
        public void doPlayScript(object sender, EventArgs e)
        {
            try
            {
                StreamReader file = new StreamReader(fileName);
                while (!file.EndOfStream)
                {
                    CmdOut(file.ReadLine() + "\r\n");
                    System.Threading.Thread.Sleep(DETECTIONDELAY);

                }
                file.Close();

            }
            catch
            {
                opState = OperationState.Idle;
            }
        }
        private void playScriptWorkerProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
        }
        private void playScriptWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            opState = OperationState.Idle;
        }


        /// <summary>
        /// Shared by tag and dock uploads. The state becomes UploadFirmwareInProcess right after
        /// the worker starts, which makes the tag handshake accept ACK instead of OK during the
        /// upload.
        /// </summary>
        public void doUploadTagFirmware()
        {
            System.Windows.Forms.OpenFileDialog openFD = new System.Windows.Forms.OpenFileDialog();
            openFD.Title = "Select firmware file";
            openFD.Filter = "firmware files (*.s19)|*.s19";
            fileName = "";
            System.Windows.Forms.DialogResult result = openFD.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.Cancel)
            {
                opState = OperationState.Idle;
                return;
            }
            fileName = openFD.FileName;
            if (!uploadFirmwareWorker.IsBusy)
            {
                uploadFirmwareWorker.RunWorkerAsync();
                opState = OperationState.UploadFirmwareInProcess;
                return;
            }
            opState = OperationState.Idle;
        }

        /// <summary>
        /// Reboots the tag into its loader, erases it and sends the file line by line, waiting for
        /// an acknowledgement of each line before the next and resending failed lines.
        /// </summary>
        public void doUploadFirmware(object sender, EventArgs e)
        {
            int retryCnt = 0;
            StreamReader reader = new StreamReader(fileName);
            BackgroundWorker worker = sender as BackgroundWorker;

            // The reboot handshake gets two tries and, in the upload states, counts an ACK as the
            // reply; the ping then gets up to 10 tries of 6 s each, so up to 60 s, before the
            // upload gives up.
            doConnectToTag();
            CmdOut_handshake(tag, protocol.cmd_RB(tag.ID.ToString()), 2, HANDSHAKETIMEOUT);
            CmdOut("z\r\n");
            CmdOut("z\r\n");
            CmdOut("z\r\n");
            CmdOut("z\r\n");
            CmdOut("z\r\n");
            CmdOut("z\r\n");
            CmdOut("z\r\n");
            CmdOut("z\r\n");
            CmdOut("z\r\n");
            CmdOut("z\r\n");
            if (!CmdOut_handshake(protocol.cmd_Ping(), HANDSHAKERETRY, 6000))
            {
                opState = OperationState.DetectTag;
                MessageBox.Show("Failed to find a tag.");
                reader.Close();
                return;
            }
            string content = reader.ReadToEnd();
            reader.Close();
            // The file is split on '\n' only; the loop below drops the last character of each
            // line, such as a trailing carriage return. An empty line makes Substring throw and is
            // skipped unchanged.
            string[] lines = content.Split(new char[] { '\n' });
            if (lines.Length == 0)
                uploadSize = lines.Length;
            for (int i = 0; i < lines.Length; i++)
                try{
                    lines[i] = lines[i].Substring(0, lines[i].Length - 1);
                }
                catch
                {
                    continue;
                }
            {

                // The erase gets one try and up to 15 s for its acknowledgement; no line is sent
                // if it fails.
                if (!CmdOut_handshake(protocol.cmd_Erase(), 1, 15000))
                {
                    opState = OperationState.DetectTag;
                    MessageBox.Show("Failed to erase the tag's memory.");
                    return;
                }
                {
                    for (int i = 1; i < lines.Length-2; i++)
                    {
                        progress = i;
                        worker.ReportProgress(((int)((double)i / (double)(lines.Length)*100)));

                        // A PAUSE reply, even one that arrived during the previous line, aborts
                        // the upload and asks for charging.
                        if (LastCmdReceived.Cmd == Protocol.Command.PAUSE.ToString())
                        {
                            worker.ReportProgress(0);
                            opState = OperationState.DetectTag;
                            MessageBox.Show("Please charge the tag and try uploading again.");
                            return;
                        }
                        // NAK or no acknowledgement counts as a failure, and i-- resends the same
                        // line; an ACK resets the failure count, so only consecutive failures add
                        // up.
                        if (CmdOut_handshake(tag, protocol.cmd_Load(lines[i]), 1, HANDSHAKETIMEOUT))
                        {
                            if (LastCmdReceived.Cmd == Protocol.Command.NAK.ToString())
                            {
                                retryCnt++;
                                i--;
                            }
                            else if (LastCmdReceived.Cmd == Protocol.Command.ACK.ToString())
                            {
                                retryCnt = 0;
                            }
                        }
                        else
                        {
                            retryCnt++;
                            i--;
                        }
                        // With FIRMWAREUPDATERETRIES at 5, the sixth failure in a row aborts, and
                        // the message reports 6 tries.
                        if (retryCnt > FIRMWAREUPDATERETRIES)
                        {
                            progress = 0;
                            worker.ReportProgress(0);
                            System.Threading.Thread.Sleep(HANDSHAKERETRY);
                            opState = OperationState.DetectTag;
                            MessageBox.Show("Failed to upload the firmware after " + retryCnt + " tries.");
                            return;
                        }
                    }
                }
                {
                    // A reset acknowledged within 3 s clears the tag ID and sets Idle;
                    // uploadFirmwareWorkerCompleted then moves the state to DetectTag either way.
                    if (CmdOut_handshake(tag, protocol.cmd_Reset(), 1, 3000))
                    {
                        tag.ID = 0;
                        opState = OperationState.Idle;
                        lastDetectTime = System.DateTime.Now.TimeOfDay.Add(new TimeSpan(0, 0, 17));
                    }
                    progress = 0;
                }
            }
        }

        public void doUploadDockFirmware()
        {
            MessageBox.Show("Please remove the tag from the dock before continuing. Failure to do so can cause your tag to turn into a dock.");
            // The dock's boot loader takes its firmware file the same way a tag's does, which is
            // why a tag left in the dock would be reprogrammed too.
            doUploadTagFirmware();
        }

        /// <summary>
        /// Same pattern as the download progress handler: the percentage is stored in progress
        /// before ulProgressChanged is raised.
        /// </summary>
        private void uploadFirmwareWorkerProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            progress = e.ProgressPercentage;
            ulProgressChanged(this, new opStateChangedEventArgs(IOConnections.dockController.opState, IOConnections.dockController.opState));
        }
        private void uploadFirmwareWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread, so the upload's last state change is made here. Completion
            // always reports 100%, whatever the outcome of the upload.
            opState = OperationState.DetectTag;
            progress = 100;
            ulProgressChanged(this, new opStateChangedEventArgs(IOConnections.dockController.opState, IOConnections.dockController.opState));
        }

        /// <summary>
        /// The shared worker runs tag.doReadConfig, which receives the worker and its DoWork
        /// arguments so cancel() can stop a read; a request while a read is running is dropped.
        /// </summary>
        public void doReadConfig()
        {
            if (!readConfigWorker.IsBusy)
                readConfigWorker.RunWorkerAsync();
        }

        private void doReadConfig(object sender, DoWorkEventArgs e)
        {
            tag.doReadConfig(this,(BackgroundWorker)sender, e);
        }

        /// <summary>
        /// A cancelled read returns to detection. Otherwise the state becomes Idle, and nothing
        /// more happens when tag.validConfigFlag is false.
        /// </summary>
        private void readConfigWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if(e.Cancelled)
            {
                opState = OperationState.DetectTag;
                return;
            }
            opState = OperationState.Idle;
            if (!tag.validConfigFlag)
                return;
            

            // This read follows a config write: verifyingConfig is cleared first so a later plain
            // read does not verify again, and a failed check offers to write again.
            if (verifyingConfig)
            {
                verifyingConfig = false;
                if (tag.verifyConfig(this))
                {
                    tag.saveConfig();
                    MessageBox.Show("Write config succeeded");
                }
                else
                {
                    if (MessageBox.Show("There was a problem writing the config, retry?", "Config write error", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        opState = OperationState.WriteConfig;
                }
            }
        }

        /// <summary>
        /// Asks for the model and waits up to 3 s for RT; the model is the reply's second
        /// comma-separated field, and a short reply leaves tag.Model empty.
        /// </summary>
        private void doGetModel()
        {
            CmdOut(protocol.cmd_Get(tag.ID.ToString(), Protocol.DataField.MODEL));
            if (WaitCmd(Protocol.Command.RT, HANDSHAKETIMEOUT))
            {
                string[] splitCmd = LastCmdReceived.Data.Split(new char[] { ',' });
                try
                {
                    tag.Model = splitCmd[1];
                }
                catch { }
            }
        }


        /// <summary>
        /// The shared worker calls tag.doWriteConfig(this); a request while a write is running is
        /// dropped.
        /// </summary>
        public void doWriteConfig()
        {
            if(!writeConfigWorker.IsBusy)
                writeConfigWorker.RunWorkerAsync();
        }


        private void doWriteConfig(object sender, DoWorkEventArgs e)
        {
            tag.doWriteConfig(this);
        }

        /// <summary>
        /// Decides what follows a config write from tag.validConfigFlag and tag.configWriteTries,
        /// and resets the counter once a write is finished one way or the other.
        /// </summary>
        private void writeConfigWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The first failure (tries 0) raises the counter to 1 and asks for WriteConfig again
            // without prompting; a failure with the counter at 1 resets it and asks the user
            // whether to retry or go back to reading the config.
            if (!tag.validConfigFlag && tag.configWriteTries == 0)
            {
                tag.configWriteTries++;
                opState = OperationState.WriteConfig;
                return;
            }

            if (!tag.validConfigFlag)
            {
                tag.configWriteTries = 0;
                if (MessageBox.Show("Tag did not respond to all commands.\r\n\r\n Check your connection to the tag and confirm your tag has the latest firmware.\r\n\r\n Retry write?", "Tag configuration warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    opState = OperationState.WriteConfig;
                else
                    opState = OperationState.ReadConfig;
                return;
            }
            else
                tag.configWriteTries = 0;
        }
        #endregion

        /// <summary>
        /// Returns true when the event for cmd is signalled within timeout_ms. An AutoResetEvent
        /// stays signalled until one wait consumes it, so a reply that arrived before this call
        /// satisfies the wait; the handshake methods reset their event before sending for this
        /// reason.
        /// </summary>
        public bool WaitCmd(Protocol.Command cmd, int timeout_ms)
        {
            bool success = false;

            // wait for the command to come back
            success = cmdReceptionEvents[cmd.ToString()].WaitOne(timeout_ms);

            return success;
        }

        /// <summary>
        /// For ZDOCK the command is framed as ATDU, its length and a carriage return:
        /// "$B,0,CONNECT\r\n" is 14 characters and goes out as "ATDU14\r$B,0,CONNECT\r\n".
        /// </summary>
        public virtual void CmdOut(string cmd)
        {
            if (_dockType == DockTypes.ZDOCK)
                cmd = "ATDU" + cmd.Length + '\r' + cmd;
            // The port lock keeps this write from interleaving with writes from workers and
            // timers.
            lock (port)
            {
                port.WriteTimeout = 1000;
                // A write that reports 0 bytes is taken as a lost connection: the state becomes
                // Disconnected, the configured port name is set to "Closed", the port is closed
                // and nothing is echoed.
                if (port.Write(cmd) == 0)
                {
                    opState = OperationState.Disconnected;
                    DockConfig.data.DockCommPort = "Closed";

                    try
                    {
                        port.Close();
                    }
                    catch { }
                    return;
                }
                port.WriteTimeout = -1;
            }

            if (rawCommsDisplay != null)
                rawCommsDisplay.AddOutStr_safe(cmd);
        }

        /// <summary>
        /// Sends cmd up to retryCnt times, waiting up to timeout ms for an ACK after each send; a
        /// retryCnt of 0 sends nothing and returns false. A 0-byte write closes the port and throws
        /// InvalidOperationException, so callers see an exception rather than false.
        /// </summary>
        public bool CmdOut_handshake(string cmd, int retryCnt, int timeout)
        {
            // Clears an ACK left over from earlier traffic so it cannot satisfy the first wait.
            cmdReceptionEvents[Protocol.Command.ACK.ToString()].Reset();

            bool ackReceived = false;
            // The command is resent until it is acknowledged or retryCnt tries are used. Each try
            // waits up to timeout milliseconds.
            // Framed for ZDOCK the same way as CmdOut, which ZDockControl frames for every command.
            if (_dockType == DockTypes.ZDOCK || this is ZDockControl)
                cmd = "ATDU" + cmd.Length + '\r' + cmd;
            while ((!ackReceived) && (retryCnt > 0))
            {
                lock (port)
                {
                    if (port.Write(cmd) == 0)
                    {
                        port.Close();
                        throw new InvalidOperationException();
                    }
                }
                if (rawCommsDisplay != null)
                    rawCommsDisplay.AddOutStr_safe(cmd);

                if (WaitCmd(Protocol.Command.ACK, timeout))
                {
                    ackReceived = true;
                }
                --retryCnt;
            }

            return ackReceived;
        }
        /// <summary>
        /// Works like the ACK overload but waits for OK, or for ACK while a tag firmware upload is
        /// running. It sets CommErrorFlag on the tag passed in, which may differ from this.tag, to
        /// true when every try failed.
        /// </summary>
        public bool CmdOut_handshake(Tag tag, string cmd, int retryCnt = 3, int timeout = HANDSHAKETIMEOUT)
        {
            // Only the OK event is reset; in the upload states the ACK event is waited on without
            // a reset, so an ACK already pending satisfies the first wait.
            cmdReceptionEvents[Protocol.Command.OK.ToString()].Reset();

            bool okReceived = false;
            if (_dockType == DockTypes.ZDOCK || this is ZDockControl)
                cmd = "ATDU" + cmd.Length + '\r' + cmd;
            while ((!okReceived) && (retryCnt > 0))
            {
                lock (port)
                {
                    if (port.Write(cmd) == 0)
                        throw new InvalidOperationException();
                }
                if (rawCommsDisplay != null)
                    rawCommsDisplay.AddOutStr_safe(cmd);

                if (opState != OperationState.UploadTagFirmware && opState != OperationState.UploadFirmwareInProcess)
                {
                    if (WaitCmd(Protocol.Command.OK, timeout))
                    {
                        okReceived = true;
                    }
                }
                else
                {
                    if (WaitCmd(Protocol.Command.ACK, timeout))
                    {
                        okReceived = true;
                    }
                }
                --retryCnt;
            }
            if (!okReceived)
                tag.CommErrorFlag = true;
            else
                tag.CommErrorFlag = false;

            return okReceived;
        }
        /// <summary>
        /// Handles one received command: heartbeats update the tag's heart data and may change the
        /// connect state, while any other known reply wakes its waiter, marks the tag as seen and
        /// moves detection or connecting to Connected.
        /// </summary>
        public void CommandHandler(ProtocolCmd cmd)
        {
            // store the most recently received command for anyone who needs to reference it
            LastCmdReceived = cmd.Clone();

            // While asleep, the command is still stored as LastCmdReceived but wakes no waiter and
            // changes no state.
            if (_opState == OperationState.Sleep)
                return;
            try
            {
                // Heartbeats return early, so they never signal a waiter or update LastDetected.
                if (cmd.Cmd == Protocol.Command.HB.ToString())
                {
                    Tag.HeartBeat newHeart;
                    string[] hBeat = cmd.Data.Split(new char[] { ',' });
                    newHeart.LastHeartBeat = DateTime.Now;
                    int mv = 0;
                    // The first field is the light state and the second the voltage in millivolts:
                    // "ON,3300" gives Light ON and 3.3 V; an unparsable voltage reads as 0 V.
                    int.TryParse(hBeat[1], out mv);
                    newHeart.CapacitorVoltage = (double)mv / 1000;
                    if(hBeat[0] == "ON")
                        newHeart.Light = Tag.HeartBeat.LightState.ON;
                    else if(hBeat[0] == "OFF")
                        newHeart.Light = Tag.HeartBeat.LightState.OFF;
                    else
                        newHeart.Light = Tag.HeartBeat.LightState.INVALID;

                    // Compared with the previous heartbeat: a gap over 40 s or an unchanged light
                    // resets connectProgress to 0, and a changed light adds 20, so alternating ON
                    // and OFF heartbeats climb 20, 40, 60 and so on.
                    if (_opState == OperationState.ConnectToTag)
                    {
                        if ((newHeart.LastHeartBeat - tag.Heart.LastHeartBeat).TotalSeconds > 40)
                        {
                            connectProgress = 0;
                        }
                        else if (newHeart.Light != tag.Heart.Light)
                        {
                            connectProgress += 20;
                        }
                        else
                            connectProgress = 0;
                    }

                    tag.Heart = newHeart;
                    if (_opState == OperationState.DetectTag ||
                        _opState == OperationState.Charging)
                    {
                        // The connect timer's interval becomes 10 s before the state changes, so
                        // the ConnectToTag entry starts it with that interval.
                        if (newHeart.CapacitorVoltage > Tag.minConnectVoltage)
                        {
                            connectTimer.Interval = new TimeSpan(0, 0, 0, HANDSHAKERETRY);
                            opState = OperationState.ConnectToTag;
                        }
                    }
                    // At or below minConnectVoltage (2.2 V), any awake state falls to Charging,
                    // including one that was just set to ConnectToTag.
                    if (newHeart.CapacitorVoltage <= Tag.minConnectVoltage)
                        opState = OperationState.Charging;
                    return;
                }

                // notify all communication sessions waiting for the received command
                cmdReceptionEvents[cmd.Cmd].Set();
                // Reached only when the reply's name is a key in cmdReceptionEvents; for an
                // unknown name the indexer above throws KeyNotFoundException, which is caught
                // below, so LastDetected stays unchanged.
                tag.LastDetected = System.DateTime.Now;
                // An ID reply sets the tag ID from its first field, or to 0 when that field does
                // not parse.
                if (cmd.Cmd == Protocol.Command.ID.ToString())
                {
                    string[] response = cmd.Data.Split(new char[] { ',' });
                    int temp = 0;
                    int.TryParse(response[0], out temp);
                    tag.ID = temp;
                }
                // Any known non-heartbeat reply while detecting or connecting enters Connected,
                // which starts the model query inside this handler.
                if (_opState == OperationState.ConnectToTag || _opState == OperationState.DetectTag)
                    opState = OperationState.Connected;
            }
            catch (Exception e)
            {
                // Errors from short replies or unknown command names are written to the console,
                // so a bad reply is dropped without stopping later ones.
                System.Console.WriteLine(e.Message);
            }
        }
    }
}
