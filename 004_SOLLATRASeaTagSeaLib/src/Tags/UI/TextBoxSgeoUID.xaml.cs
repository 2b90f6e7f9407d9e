/*
 * Restricts a WPF text box to digits from the main key row or the numeric keypad, building a
 * number no greater than 65535. Any other key is swallowed on KeyDown, and accepted digits are
 * appended by this code rather than by the box itself.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace SOLLATRA.SeaTag.SeaLib.Tags.UI
{
    public partial class TextBoxSgeoUID : TextBox
    {
        public TextBoxSgeoUID()
        {
            InitializeComponent();
            this.KeyDown += new KeyEventHandler(HandleKeyPress);
        }

        private void HandleKeyPress(object sender, KeyEventArgs e)
        {
            // Key values 34–43 are D0–D9, and 74–83 are NumPad0–NumPad9.
            if (((int)e.Key < 34 || (int)e.Key > 43) && ((int)e.Key < 74 || (int)e.Key > 83))
            {
                e.Handled = true;
                return;
            }

            // Any selection clears the whole text, not just the selected part.
            if (this.SelectedText != "")
            {
                this.Text = "";
            }
            var keyConvert = new KeyConverter();
            string keyStr = keyConvert.ConvertToString (e.Key);
            if (keyStr.Contains("NumPad"))
            {
                keyStr = keyStr[keyStr.Length - 1].ToString();
            }
            // For example, text "6553" plus "6" gives 65536, so that digit is dropped.
            if (int.Parse(this.Text + keyStr) > 65535)
            {
                e.Handled = true;
                return;
            }
            if (int.Parse(this.Text + keyStr) < 0)
            {
                e.Handled = true;
                return;
            }
            e.Handled = true;
            // The digit always goes at the end, whatever the caret position was.
            this.Text += keyStr;
            this.CaretIndex = this.Text.Length;
        }
    }
}
