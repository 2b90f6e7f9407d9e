/*
 * Builds one demo window that wires several display controls to each other. The first button flips
 * an LED, two buttons clear each other when clicked, and a grid bound to a 50-row table can be
 * scrolled to row 30. Another button starts a wait, and a floater window is placed and attached
 * once the form is on screen. Main runs the form as the application's message loop.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace SOLLATRA.Display.Example
{
    /// <summary>
    /// Puts the SOLLATRA.Display controls on one form.
    /// </summary>
    public class ExampleForm : Form
    {
        /// <summary>
        /// Windows Forms needs its UI thread in a single-threaded apartment for features such as
        /// the clipboard and common dialogs.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new ExampleForm());
        }

        public ExampleForm()
        {
            Text = "SOLLATRA.Display";
            ClientSize = new Size(420, 300);

            LED_ColoredRound led = new LED_ColoredRound { Location = new Point(70, 10), Size = new Size(40, 40) };
            BlueButton toggle = new BlueButton(true) { Location = new Point(10, 10), Size = new Size(40, 40) };
            // Each click inverts led.On, so repeated clicks alternate the LED.
            toggle.Click += delegate { led.On = !led.On; };

            BlueButton radioA = new BlueButton(false, true) { Location = new Point(130, 10), Size = new Size(40, 40) };
            BlueButton radioB = new BlueButton(false, true) { Location = new Point(180, 10), Size = new Size(40, 40) };
            // Each button clears only the other one, so they act as a pair; the clicked button's
            // own state is left to BlueButton.
            radioA.Click += delegate { radioB.SetRadioState(false); };
            radioB.Click += delegate { radioA.SetRadioState(false); };

            DataTable rows = new DataTable("Rows");
            rows.Columns.Add("Row", typeof(int));
            // Rows 0 through 49 are added, so the row 30 that the scroll button asks for exists.
            for (int i = 0; i < 50; i++)
                rows.Rows.Add(i);
            ScrollableDataGrid grid = new ScrollableDataGrid { Location = new Point(10, 60), Size = new Size(200, 230), DataSource = rows };

            Button scroll = new Button { Text = "Row 30", Location = new Point(230, 60), Size = new Size(90, 30) };
            scroll.Click += delegate { grid.ScrollToRow(30); };

            Button wait = new Button { Text = "Wait", Location = new Point(230, 100), Size = new Size(90, 30) };
            wait.Click += delegate { new GenericWait("Waiting for the tag").Start(5, 100); };

            // The floater is not added here; it is a separate top-level form.
            Controls.AddRange(new Control[] { toggle, led, radioA, radioB, grid, scroll, wait });

            TranslucentFloater floater = new TranslucentFloater { Text = "Floater", Size = new Size(150, 80), StartPosition = FormStartPosition.Manual };
            // Right and Bottom are read in Shown, after the form has been placed. For example, the
            // 150×80 floater spans from Right-100 to Right+50 across and from Bottom-100 to
            // Bottom-20 down, overlapping the form's lower-right corner.
            Shown += delegate
            {
                floater.Location = new Point(Right - 100, Bottom - 100);
                floater.Attach(this);
                floater.Show();
            };
        }
    }
}
