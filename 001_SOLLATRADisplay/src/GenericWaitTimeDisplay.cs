/*
 * A control that shows a millisecond time value as "mm:ss:cc" in a label and moves it by one timer
 * interval on each tick. Start sets the values in milliseconds and starts the timer. Each tick
 * lowers duration and moves timeVal toward endTime. When duration reaches zero or below, the timer
 * stops and doneCallback fires.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

/*
 * Support class that implemented a timerDone delegate.
 */

namespace SOLLATRA.Display {
	public class GenericWaitTimeDisplay : System.Windows.Forms.Control {
		private System.Windows.Forms.Label time;
		private System.Windows.Forms.Timer TimeOutTimer;
		public int timeVal = 0;
		public int endTime;
		public int duration = 0;
		private System.ComponentModel.IContainer components;

		// this is the Delegate/Event the class implements
		public delegate void DoneDelegate();
		public event DoneDelegate doneCallback;

		public GenericWaitTimeDisplay() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.SuspendLayout();
			// 
			// time
			// 
			this.time = new System.Windows.Forms.Label();
			this.time.BackColor = System.Drawing.Color.Black;
			this.time.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.time.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.time.Font = new System.Drawing.Font("Arial Black", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.time.ForeColor = System.Drawing.Color.Red;
			this.time.Name = "time";
			this.time.Size = new System.Drawing.Size(1, 1);
			this.time.TabIndex = 1;
			this.time.Text = "00:00:00";
			this.time.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.time.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.Controls.Add(this.time);
			this.ResumeLayout(false);
			
			this.TimeOutTimer = new System.Windows.Forms.Timer(this.components);
			this.TimeOutTimer.Tick += new System.EventHandler(this.TimeOutTimer_Tick);
		}

		/// <summary>
		/// Takes milliseconds and shows minutes, seconds and hundredths. For example, 65430 gives
		/// min 1, then 5430 left gives sec 5, then 430 left gives centisec 43, so the label reads
		/// "01:05:43".
		/// </summary>
		public void updateTime(int displayTime) {
			int remainingTime = displayTime;

			/* split milliseconds into units */
			int min = remainingTime / 1000 / 60;
			remainingTime -= min * 60 * 1000;
			int sec = remainingTime / 1000;
			remainingTime -= sec * 1000;
			int centisec = remainingTime / 10;

			time.Text = String.Format("{0:00}:{1:00}:{2:00}", min, sec, centisec);
		}

		public void Start(int duration_s, int interval_mS) {
			this.duration = this.timeVal = duration_s * 1000;
			// With endTime 0 and a positive timeVal, the tick handler counts down. For example,
			// Start(10, 100) goes from 10000 toward 0 over 100 ticks.
			this.endTime = 0;
			
			/* update time display */
			this.updateTime(this.timeVal);

			/* start timer */
			TimeOutTimer.Interval = interval_mS;
			TimeOutTimer.Start();
		}

		public void Start(int startTime_s, int endTime_s, int interval_mS) {
			/* convert parameters to milliseconds */
			this.duration = Math.Abs(endTime_s - startTime_s) * 1000;
			this.timeVal = startTime_s * 1000;
			this.endTime = endTime_s * 1000;
			
			/* update time display */
			this.updateTime(this.timeVal);

			/* start timer */
			TimeOutTimer.Interval = interval_mS;
			TimeOutTimer.Start();
		}

		public void Stop() {
			TimeOutTimer.Stop();
		}

		private void TimeOutTimer_Tick(object sender, System.EventArgs e) {
			/* update timer values */
			this.duration -= TimeOutTimer.Interval;
			// The direction is chosen on every tick. When timeVal equals endTime, the value counts
			// up.
			if (endTime < timeVal) {
				this.timeVal -= TimeOutTimer.Interval;
			} else {
				this.timeVal += TimeOutTimer.Interval;
			}

			/* update display */
			this.updateTime(timeVal);

			/* check if timer has expired */
			if (duration <= 0) {
				TimeOutTimer.Stop();
				if (doneCallback != null) {
					doneCallback(); // invoke the delegates
				}
			}
		}

		/*
		 * Clean up any resources being used.
		 */
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}
}
