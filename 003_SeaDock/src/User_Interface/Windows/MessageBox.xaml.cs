/*
 * Replaces the standard message box with a window showing a message, a title and a chosen set of
 * OK, Cancel, Yes and No buttons. OK and Yes set the dialog result to true, while No and Cancel
 * set it to false. Every button then closes the window, so a caller using ShowDialog reads the
 * choice from the return value.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SeaDock.User_Interface.Windows
{
    /// <summary>
    /// Interaction logic for MessageBox.xaml
    /// </summary>
    public partial class MessageBox : Window
    {
        public MessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unused buttons are hidden rather than collapsed, so they keep their layout space. Any
        /// value without its own case falls back to showing OK and Cancel.
        /// </summary>
        public MessageBox(string messageBoxText, string caption, MessageBoxButton button)
        {
            InitializeComponent();
            message.Text = messageBoxText;
            Title = caption;
            switch(button)
            {
                case MessageBoxButton.OKCancel:
                    OK_button.Visibility = Visibility.Visible;
                    Cancel_button.Visibility = Visibility.Visible;
                    Yes_button.Visibility = Visibility.Hidden;
                    No_button.Visibility = Visibility.Hidden;
                    break;
                case MessageBoxButton.OK:
                    OK_button.Visibility = Visibility.Visible;
                    Cancel_button.Visibility = Visibility.Hidden;
                    Yes_button.Visibility = Visibility.Hidden;
                    No_button.Visibility = Visibility.Hidden;
                    break;
                case MessageBoxButton.YesNo:
                    Yes_button.Visibility = Visibility.Visible;
                    No_button.Visibility = Visibility.Visible;
                    Cancel_button.Visibility = Visibility.Hidden;
                    OK_button.Visibility = Visibility.Hidden;
                    break;
                case MessageBoxButton.YesNoCancel:
                    Yes_button.Visibility = Visibility.Visible;
                    No_button.Visibility = Visibility.Visible;
                    Cancel_button.Visibility = Visibility.Visible;
                    OK_button.Visibility = Visibility.Hidden;
                    break;
                default:
                    OK_button.Visibility = Visibility.Visible;
                    Cancel_button.Visibility = Visibility.Visible;
                    Yes_button.Visibility = Visibility.Hidden;
                    No_button.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void OK_button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws when the window was opened with Show instead of
            // ShowDialog. The error is written to the console, and the window still closes.
            try
            {
                DialogResult = true;
            }
            catch(Exception ex)
            {
                Console.WriteLine("Exception:" + ex.Message);
            }
            Close();
        }

        private void Yes_button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// With YesNoCancel, No and Cancel both produce false, so the dialog result alone cannot
        /// tell them apart.
        /// </summary>
        private void No_button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Cancel_button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
            }
            catch(Exception ex)
            {
                Console.WriteLine("Exception:" + ex.Message);
            }
            Close();
        }
    }
}
