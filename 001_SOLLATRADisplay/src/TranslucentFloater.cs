using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

/*
 * Forms that float on top of other forms and fade themselves, so the form
 * below stays visible. Useful for showing menus on top of an existing screen,
 * without making the original one not visible.
 *
 * Once you 'Attach' a form to a screen, the attached form becomes translucent while it
 * overlaps that screen and the mouse cursor is not over it.  Once the mouse is over the
 * attached (transparent) form, it goes opaque.
 */

namespace SOLLATRA.Display {
	public class TranslucentFloater : System.Windows.Forms.Form { 
		private System.Windows.Forms.Form backParent; //the form we float over
		/// <summary>
		/// Read only when a floater is constructed. Changing GlobalTransparentOpacity later leaves
		/// existing floaters unchanged.
		/// </summary>
		static double globalTransparentOpacity = 0.8; //80% opacity by default
		double transparentOpacity; 

		[DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern bool RedrawWindow(int hWnd, int lprcUpdate, int hrgnUpdate, [MarshalAs(UnmanagedType.U4)] int flags);

		public TranslucentFloater() {
			TransparentOpacity = globalTransparentOpacity;
		}

		public TranslucentFloater(System.Windows.Forms.Form p) {
			TransparentOpacity = globalTransparentOpacity;
			Attach(p);
		}

		public void Attach(System.Windows.Forms.Form p) {
			// Attaching the same form again returns early, so its handlers are not added twice.
			if (backParent == p) { //same parent as before, no need to do anything
				return;
			}

			backParent = p; //remember who we are backing

			// As owner, p keeps this form above it and minimizes it along with it.
			this.Owner = p;

			this.Move += new System.EventHandler(MakeTranslucentHandler);
			this.Resize += new System.EventHandler(MakeTranslucentHandler);
			// Activation forces full opacity directly rather than going through the bounds test.
			Activated += new System.EventHandler(EnterHandler);
			Deactivate += new System.EventHandler(MakeTranslucentHandler);
			backParent.Move += new System.EventHandler(MakeTranslucentHandler);
			backParent.Resize += new System.EventHandler(MakeTranslucentHandler);

			// Only a form with a main menu gets the collapse redraw.
			if (backParent.Menu != null) {
				backParent.Menu.Collapse += new System.EventHandler(FullRedraw);
			}

			MakeTranslucent(); //recalculate ourselves
		}

		public void Detach() {
			// Only the owner's handlers are removed, so the owner stops calling into this form.
			if (backParent != null) {
				backParent.Move -= new System.EventHandler(MakeTranslucentHandler);
				backParent.Resize -= new System.EventHandler(MakeTranslucentHandler);

				if (backParent.Menu != null) {
					backParent.Menu.Collapse -= new System.EventHandler(FullRedraw);
				}
				backParent = null;
			}
		}

		private void FullRedraw(object sender, System.EventArgs e) {
			/* 
			 * There seem to be a synchronization problem when the menu collapses.
			 * We handle that by explicitly redrawing ourselves :-(
			 */
			foreach (Control c in Controls) {
				c.Refresh();		
			}
			Refresh();
			RedrawWindow((int)Handle, 0, 0, 0x501);
		}

		private void MakeTranslucent() {
			Rectangle myRectangle = Bounds;
			// The cursor test comes first, so hovering makes the form opaque even with no owner.
			// Cursor.Position and Bounds of a top-level form are both screen coordinates.
			if (myRectangle.Contains(Cursor.Position)) { //mouse over me, so I should be opaque
				this.Opacity = 1;
				return;
			}
			if (backParent == null) { //no one is backing me up, so I am visible
				this.Opacity = 1;
				return;
			}

			Rectangle backRectangle = backParent.Bounds;

			// Any overlap with the owner's bounds, even a single pixel, makes the form
			// translucent.
			if (myRectangle.IntersectsWith(backRectangle)) {
				this.Opacity = TransparentOpacity;
			} else {
				this.Opacity = 1;
			}
		}

		private void MakeTranslucentHandler(object obj, System.EventArgs e) {
			MakeTranslucent();
		}

		private void EnterHandler(object obj, System.EventArgs e) {
			this.Opacity = 1;
		}

		public double TransparentOpacity {
			get {
				return transparentOpacity;
			}

			set {
				// The value is applied at once. The constructors set it before Attach, when
				// backParent is null, so the opacity starts at 1.
				transparentOpacity = value;
				MakeTranslucent();
			}
		}

		public static double GlobalTransparentOpacity {
			get {
				return globalTransparentOpacity;
			}

			set {
				globalTransparentOpacity = value;
			}
		}
			
        protected override void Dispose(bool disposing) {
            // Detach runs before base disposal so the owner no longer raises events into a
            // disposed form.
            Detach();
            base.Dispose(disposing);
        }
	}
}
