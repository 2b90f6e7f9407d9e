/*
 * Shows the dock controller's operation state in a status bar made of a label, a progress bar and
 * a cancel button. The label's text and background color name the state. State changes arrive
 * through Update, either called directly on the UI thread or through UpdateSafe, which queues the
 * same work on the dispatcher. Separately, a 250 ms timer keeps rechecking the controller's
 * current state and sets only whether the progress bar spins, so it can override what Update
 * chose. Progress values are read from IOConnections.dockController when a state calls for them.
 */
using System;
using System.Data;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SOLLATRA.SeaTag.SeaLib.Docks;

namespace SeaDock
{
    /// <summary>
    /// Interaction logic for SeaTagStatusBar.xaml
    /// </summary>
    public partial class SeaTagStatusBar : UserControl
    {
        /// <summary>
        /// Matches the signature of the event-args overload of Update, so the stored delegate lets
        /// UpdateSafe hand that overload to the dispatcher.
        /// </summary>
        private delegate void UpdateStatus(object sender, opStateChangedEventArgs e);
        private UpdateStatus UpdateStatusHandler;

        public SeaTagStatusBar()
        {
            // The timer starts before InitializeComponent, but each tick only queues work on this
            // control's dispatcher. That queue cannot run until this constructor, running on the
            // UI thread, returns, so StatusProgress exists by the time the work runs.
            Timer statusBarTimer = new Timer();
            statusBarTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            statusBarTimer.Interval = 250;
            statusBarTimer.Start();
            UpdateStatusHandler = new UpdateStatus(Update);
            InitializeComponent();
        }

        /// <summary>
        /// Touches only the spinning flag; Value, colors and text stay as Update left them. Because
        /// it reruns every 250 ms, a state that Update shows as determinate will start spinning if
        /// it falls in the busy range of the enum, and a state Update set to spin will stop if it
        /// does not.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // The timer ticks on a pool thread, so the bar is set on the UI thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
            // This depends on the declaration order of OperationState: every state declared after
            // Connected counts as busy, except Idle.
            if(IOConnections.dockController.opState > DockControl.OperationState.Connected && IOConnections.dockController.opState != DockControl.OperationState.Idle)
                StatusProgress.IsIndeterminate = true;
            else
                StatusProgress.IsIndeterminate = false;
            }));
        }

        /// <summary>
        /// Sets the label text only; the background and progress bar keep their current look, and
        /// the next Update call replaces the text.
        /// </summary>
        public void SetState(string State)
        {
            StatusState.Content = State;
        }

        /// <summary>
        /// Touches controls directly, so it must run on the UI thread; callers on other threads use
        /// UpdateSafe instead.
        /// </summary>
        public void Update(Object sender, opStateChangedEventArgs e)
        {
            Update(e.newState);
        }

        /// <summary>
        /// Returns at once without waiting for the update. Calls queued at the same priority run in
        /// the order they were queued, so successive state changes are applied in arrival order.
        /// </summary>
        public void UpdateSafe(Object sender, opStateChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, UpdateStatusHandler, sender, e);
        }

        /// <summary>
        /// Each listed case restyles the bar for that state; a state with no case leaves the
        /// display exactly as it was.
        /// </summary>
        public void Update(DockControl.OperationState opState)
        {
            switch(opState)
            {
                case DockControl.OperationState.Disconnected:
                    StatusProgress.Value = 0;
                    StatusProgress.IsIndeterminate = false;
                    StatusState.Background = Brushes.Red;
                    StatusState.Content = "Disconnected";
                    CancelButton.IsEnabled = false;
                    break;
                case DockControl.OperationState.ConnectionTest:
                    StatusProgress.Value = 0;
                    StatusProgress.IsIndeterminate = true;
                    StatusState.Background = Brushes.Red;
                    StatusState.Content = "Connection Test";
                    CancelButton.IsEnabled = false;
                    break;
                case DockControl.OperationState.Sleep:
                    StatusProgress.Value = 0;
                    StatusProgress.IsIndeterminate = true;
                    StatusState.Background = Brushes.Red;
                    StatusState.Content = "Dock Sleep Mode";
                    CancelButton.IsEnabled = true;
                    break;
                case DockControl.OperationState.ConnectToTag:
                    // Connection progress is read once, when this state is applied; it is not
                    // refreshed until Update runs again.
                    StatusProgress.Value = IOConnections.dockController.connectProgress;
                    StatusProgress.IsIndeterminate = false;
                    StatusState.Background = Brushes.Yellow;
                    StatusState.Content = "Connecting";
                    CancelButton.IsEnabled = false;
                    break;
                case DockControl.OperationState.DetectTag:
                    StatusProgress.Value = 0;
                    StatusProgress.IsIndeterminate = true;
                    StatusState.Background = Brushes.Orange;
                    StatusState.Content = "Detecting";
                    CancelButton.IsEnabled = false;
                    break;
                case DockControl.OperationState.Charging:
                    StatusProgress.Value = 0;
                    StatusProgress.IsIndeterminate = true;
                    StatusState.Background = Brushes.GreenYellow;
                    StatusState.Content = "Charging";
                    CancelButton.IsEnabled = false;
                    break;
                // Idle is shown exactly like Connected, which fits the timer's rule that treats
                // Idle as not busy.
                case DockControl.OperationState.Idle:
                case DockControl.OperationState.Connected:
                    StatusProgress.Value = 0;
                    StatusProgress.IsIndeterminate = false;
                    StatusState.Background = Brushes.Green;
                    StatusState.Content = "Connected";
                    CancelButton.IsEnabled = false;
                    break;
                // This case does not set CancelButton, so it keeps whatever enabled state the
                // previous state gave it.
                case DockControl.OperationState.Erase:
                    StatusProgress.Value = 0;
                    StatusProgress.IsIndeterminate = true;
                    StatusState.Background = Brushes.Green;
                    StatusState.Content = "Erasing tag";
                    break;
                case DockControl.OperationState.Download:
                    StatusProgress.Value = 0;
                    StatusProgress.IsIndeterminate = false;
                    StatusState.Background = Brushes.Green;
                    StatusState.Content = "Downloading";
                    CancelButton.IsEnabled = true;
                    break;
                // Meant to be applied repeatedly during a download. It keeps the previous text,
                // copies the controller's progress into the bar and tooltip (a value of 42 gives
                // the tooltip "42%"), and swaps the label color on every call so the label blinks.
                case DockControl.OperationState.DownloadInProcess:
                    StatusProgress.Value = IOConnections.dockController.progress;
                    StatusProgress.ToolTip = StatusProgress.Value + "%";
                    // Compares against the shared Brushes.Green instance. Any other background,
                    // including ghost white or a color from another state, makes the next color
                    // green.
                    if(StatusState.Background == Brushes.Green)
                        StatusState.Background = Brushes.GhostWhite;
                    else
                    {
                        StatusState.Background = Brushes.Green;
                    }
                    break;
                case DockControl.OperationState.ReadConfig:
                    StatusState.Background = Brushes.Green;
                    StatusProgress.IsIndeterminate = true;
                    StatusState.Content = "Reading tag";
                    CancelButton.IsEnabled = true;
                    break;

                case DockControl.OperationState.WriteConfig:
                    StatusState.Background = Brushes.Green;
                    StatusProgress.IsIndeterminate = true;
                    StatusState.Content = "Writing options";
                    CancelButton.IsEnabled = false;
                    break;
                case DockControl.OperationState.UploadTagFirmware:
                    StatusState.Background = Brushes.Green;
                    StatusProgress.IsIndeterminate = true;
                    StatusState.Content = "Uploading Firmware";
                    CancelButton.IsEnabled = false;
                    break;
                // Same blink as a download in progress. The label keeps the previous text, which
                // is "Uploading Firmware" when the UploadTagFirmware state came before it.
                case DockControl.OperationState.UploadFirmwareInProcess:
                    StatusProgress.IsIndeterminate = false;
                    if(StatusState.Background == Brushes.Green)
                        StatusState.Background = Brushes.GhostWhite;
                    else
                    {
                        StatusState.Background = Brushes.Green;
                    }
                    StatusProgress.Value = IOConnections.dockController.progress;
                    break;
                case DockControl.OperationState.LoadArgosLog:
                    StatusState.Background = Brushes.Green;
                    StatusProgress.IsIndeterminate = true;
                    StatusState.Content = "Loading Argos Log";
                    CancelButton.IsEnabled = false;
                    break;
            }

        }
    }
}
