using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SOLLATRA.SeaTag.SeaLib.Tags;

namespace SeaDock.User_Interface.Windows
{
    /// <summary>
    /// Interaction logic for PartialDownloadDialog.xaml
    /// </summary>
    public partial class PartialDownloadDialog : Window
    {
        /// <summary>
        /// checkValues fills this in. Read it only after ShowDialog has returned true.
        /// </summary>
        public Tag.PartialDownloadOptions options;
        public PartialDownloadDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cancel_Button event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // Set the dialog result to canceled and close the dialog
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// OK_Button handle event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // Set the dialog result to the internal result and close the dialog
            if(checkValues())
            {
                // This is reached only when all three fields have parsed as unsigned integers.
                DialogResult = true;
                Close();
            }
            else
            {
                // MessageBox here resolves to this namespace's window and not
                // System.Windows.MessageBox.
                MessageBox box = new MessageBox("There is a problem with your values, please change them or click cancel.",
                "Partial download settings error.",
                MessageBoxButton.OK);
                // Show is not modal, and this dialog stays open so the values can be corrected.
                box.Show();
            }
        }

        /// <summary>
        /// Checks values for validity and sets some members.
        /// </summary>
        private bool checkValues()
        {
            uint logStart = 0;
            uint logCount = 0;
            uint logInterval = 0;
            bool isValid = true;
            
            
            // &= does not short-circuit, so all three fields are always parsed. TryParse rejects
            // empty text, negative numbers and values above 4294967295, but accepts zero.
            isValid &= uint.TryParse(LogStart_TextBox.Text, out logStart);
            isValid &= uint.TryParse(LogCount_TextBox.Text, out logCount);
            isValid &= uint.TryParse(LogInterval_TextBox.Text, out logInterval);
            if(isValid)
            {
                options.Enabled = true;
                options.Start = logStart;
                options.Count = logCount;
                options.sampleInterval = logInterval;
                options.Supported = true;
            }
            else
            {
                // On failure only Enabled is cleared; Start, Count and sampleInterval keep their
                // previous values.
                options.Enabled = false;
            }

            return isValid;

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Return and Escape run the same checks and close path as the OK and Cancel buttons.
            if(e.Key == Key.Return)
                OK_Button_Click(this, new RoutedEventArgs());
            else if(e.Key == Key.Escape)
                Cancel_Button_Click(this, new RoutedEventArgs());
        }
    }
}
