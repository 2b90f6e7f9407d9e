/*
 * A round button that draws its own face from two images, blue when raised and blue_flat when
 * pressed, with an icon on top that subclasses draw through DrawIcon. Mouse enter and leave events
 * set inBtn, and the click handler flips or sets state. Each change calls Invalidate so that
 * OnPaint redraws from these flags.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SOLLATRA.Display.General;

namespace SOLLATRA.Display {
	public class BlueButton : Button {

		protected bool inBtn;
		protected bool state;
		protected bool checkLike;
		protected bool radioLike;

		public Brush BrushPress;
		public Brush BrushRelease;
		protected bool flip;

		/// <summary>
		/// Every constructor calls this first, so the default brushes and the hover handlers are in
		/// place before any mode flags are set.
		/// </summary>
		private void Init() {
			BrushPress = Brushes.Cyan;
			BrushRelease = Brushes.Black;
			this.MouseLeave += new System.EventHandler(this.MouseLeave_handle);
			this.MouseEnter += new System.EventHandler(this.MouseEnter_handle);

			// User painting with double buffering lets OnPaint draw the whole face without
			// flicker, because the base Button painting is skipped.
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			this.UpdateStyles();
			// Have the control paint itself when sized
			this.ResizeRedraw = true;
		}

		public BlueButton() {
			Init();
		}

		public BlueButton(bool isCheckLike) {
			Init();
			checkLike = isCheckLike;
			if (checkLike) {
				this.Click += new System.EventHandler(this.Click_handle);
			}
		}

		public BlueButton(bool isCheckLike, bool isRadioLike) {
			Init();
			checkLike = isCheckLike;
			radioLike = isRadioLike;
			// A radio-like button needs the click handler even when it is not check-like.
			if (checkLike || isRadioLike) {
				this.Click += new System.EventHandler(this.Click_handle);
			}
		}

		protected void doDrawIcon(Graphics g, Brush brush) {
                if (flip) {
                    Matrix saveMat = new Matrix();
                    // With flip set, the icon is rotated by 180 degrees about the centre. For a
                    // 40x40 button the centre is (20, 20).
                    saveMat.RotateAt(180, new PointF(Width / 2, Height / 2));
                    g.Transform = saveMat;
                }

                DrawIcon(g, brush);
            }

		protected override void OnPaint(PaintEventArgs e) {
            e.Graphics.Clear(Color.Black);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // The pressed face is shown while the left mouse button is held over the control, or
            // while state is latched on by a click or by SetRadioState.
            if ((inBtn && (MouseButtons == MouseButtons.Left)) || state) {
                e.Graphics.DrawImage(Resource.blue_flat, 0, 0, Width, Height);
                doDrawIcon(e.Graphics, BrushPress);
            } else {
                e.Graphics.DrawImage(Resource.blue, 0, 0, Width, Height);
                doDrawIcon(e.Graphics, BrushRelease);
                if (inBtn) {
                    // On hover over a raised button, a white fill with alpha 64 out of 255
                    // lightens the face.
                    SolidBrush  newbrush = new SolidBrush(Color.FromArgb(64, 255, 255, 255));
                    e.Graphics.FillRectangle(newbrush, 0, 0, Width, Height);
                }
            }
		}

		private void MouseEnter_handle(object sender, EventArgs e) {
			inBtn = true;
			Invalidate();
		}

		private void MouseLeave_handle(object sender, EventArgs e) {
			inBtn = false;
			Invalidate();
		}
		
		/// <summary>
		/// In radio mode a click only turns state on, so only SetRadioState can turn it off. In
		/// check mode each click toggles state.
		/// </summary>
		private void Click_handle(object sender, EventArgs e) {
            if (radioLike) {
				if (!state) {
					this.state = true;
				}
                Invalidate();
            } else {
				this.state = !this.state;
                Invalidate();
            }
		}
		
        public virtual void SetRadioState(bool s) {
            this.state = s;
            Invalidate();
        }

        /// <summary>
        /// Subclasses override this to draw the icon with the given brush, which is BrushPress or
        /// BrushRelease.
        /// </summary>
        public virtual void DrawIcon(Graphics g, Brush brush) { }

		protected override void OnResize(EventArgs e) {
			GraphicsPath p = new GraphicsPath();
			// The ellipse-shaped Region clips both drawing and mouse hits to the round shape. It
			// is rebuilt on each resize.
			p.AddEllipse(new Rectangle(0, 0, Width, Height));
			this.Region = new Region(p);
			base.OnResize(e);
		}

	}
}
