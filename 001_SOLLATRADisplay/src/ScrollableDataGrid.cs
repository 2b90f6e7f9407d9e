/*
 * Exposes a way to move a DataGrid's vertical scroll position to row r.
 */
using System.Windows.Forms;

namespace SOLLATRA.Display {
	public class ScrollableDataGrid : System.Windows.Forms.DataGrid {
		public void ScrollToRow(int r) {
			GridVScrolled(this, new ScrollEventArgs(ScrollEventType.LargeIncrement, r));
		}
	}
}
