/*
 * A fixed modal dialog that shows a message above a GenericWaitTimeDisplay countdown. Start starts
 * the display's timer and then blocks in ShowDialog. The dialog closes when the display raises
 * doneCallback or when the user clicks "Don't Wait".
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SOLLATRA.Display {
	public class GenericWait : Form {
		private System.Windows.Forms.Label MsgLabel;
		private GenericWaitTimeDisplay time;
		private System.Windows.Forms.Button DontWait;

		private void init() {
			InitializeComponent();

			/* register for the event of notification that the time has expired */
			time.doneCallback += new GenericWaitTimeDisplay.DoneDelegate(TimerDone);
		}

		public GenericWait(string msg) {
			init();
			MsgLabel.Text = msg;
		}

		public GenericWait() {
			init();
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				/* unregister for the event of notification that the time has expired */
				time.doneCallback -= new GenericWaitTimeDisplay.DoneDelegate(TimerDone);
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(GenericWait));
			this.DontWait = new System.Windows.Forms.Button();
			this.MsgLabel = new System.Windows.Forms.Label();
			this.time = new SOLLATRA.Display.GenericWaitTimeDisplay();
			this.SuspendLayout();
			// 
			// DontWait
			// 
			this.DontWait.Location = new System.Drawing.Point(144, 64);
			this.DontWait.Name = "DontWait";
			this.DontWait.Size = new System.Drawing.Size(72, 32);
			this.DontWait.TabIndex = 0;
			this.DontWait.Text = "Don\'t Wait";
			this.DontWait.Click += new System.EventHandler(this.DontWait_Click);
			// 
			// MsgLabel
			// 
			this.MsgLabel.Location = new System.Drawing.Point(8, 64);
			this.MsgLabel.Name = "MsgLabel";
			this.MsgLabel.Size = new System.Drawing.Size(128, 32);
			this.MsgLabel.TabIndex = 1;
			this.MsgLabel.Text = "Please Wait";
			// 
			// time
			// 
			this.time.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.time.Location = new System.Drawing.Point(8, 8);
			this.time.Name = "time";
			this.time.Size = new System.Drawing.Size(210, 50);
			this.time.TabIndex = 0;
			// 
			// GenericWait
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(226, 104);
			this.Controls.Add(this.time);
			this.Controls.Add(this.MsgLabel);
			this.Controls.Add(this.DontWait);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "GenericWait";
			this.Text = "Please Wait";
			this.ResumeLayout(false);
		}

		private void updateTimeDisplay(int displayTime) {
			/* update time display (central part of this window) */
			time.updateTime(displayTime);
		}

		private void TimerDone() {
			/* kill this window */
			this.Close();
		}
		
		private void DontWait_Click(object sender, System.EventArgs e) {
			/* kill the timer as the user clicked the "Don't Wait" button */
			time.Stop();
			this.Close();
		}

		public void Start(int startTime, int endTime, int interval_mS) {
			// The timer is started before ShowDialog, because ShowDialog does not return until the
			// dialog closes. Its ticks run in the dialog's message loop.
			time.Start(startTime, endTime, interval_mS);
			this.CenterToScreen();
			this.ShowDialog();
		}

		public void Start(int duration_s, int interval_mS) {
			time.Start(duration_s, interval_mS);
			this.CenterToScreen();
			this.ShowDialog();
		}
	}
}
