/*
 * A round LED control that paints a gray image and then covers it with a translucent colour chosen
 * by On. ColorOn is used when On is true and ColorOff when it is false. An elliptical Region clips
 * the control to a circle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using SOLLATRA.Display.General;

namespace SOLLATRA.Display {
	public class LED_ColoredRound : System.Windows.Forms.UserControl {
		private System.Drawing.Color colorOn;
		private System.Drawing.Color colorOff;

		private bool state;

		public LED_ColoredRound() {
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			UpdateStyles();
			// Have the control paint itself when sized
			this.ResizeRedraw = true;

			// ColorOn is green at alpha 128 and ColorOff is black at alpha 100, so the gray image
			// shows through both.
			ColorOn = Color.FromArgb(0x80, 0x00, 0xff, 0x00);
			ColorOff = Color.FromArgb(0x64, 0x00, 0x00, 0x00);
		}

		protected override void OnPaint(PaintEventArgs e) {
			e.Graphics.Clear(Color.Black);
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			e.Graphics.DrawImage(Resource.gray, 0, 0, Width, Height);

			if (state) {
				e.Graphics.FillRectangle(new SolidBrush(ColorOn), 0, 0, Width, Height);
			} else {
				e.Graphics.FillRectangle(new SolidBrush(ColorOff), 0, 0, Width, Height);
			}
		}

		protected override void OnResize(EventArgs e) {
			GraphicsPath p = new GraphicsPath();
			p.AddEllipse(new Rectangle(0, 0, Width, Height));
			// The circular clip is rebuilt from the current size each time the control is resized.
			Region = new Region(p);
		}

		/// <summary>
		/// Setting either colour does not invalidate the control, so the new colour shows only at
		/// the next repaint.
		/// </summary>
		public Color ColorOn {
			get {
				return colorOn;
			}
			set {
				colorOn = value;
			}
		}

		public Color ColorOff {
			get {
				return colorOff;
			}
			set {
				colorOff = value;
			}
		}

		public bool On {
			get {
				return state;
			}
			set {
				state = value;
				Invalidate();
			}
		}

	}
}
