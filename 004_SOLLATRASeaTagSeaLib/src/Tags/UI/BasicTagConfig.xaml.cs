using System.Windows;
using System.Windows.Controls;

namespace SOLLATRA.SeaTag.SeaLib.Tags.UI
{
    /// <summary>
    /// Interaction logic for BasicTagConfig.xaml
    /// </summary>
    public partial class BasicTagConfig : UserControl
    {
        /// <summary>
        /// Constructor for the basic (common) tag configuration GUI control.
        /// It controls things like sampling rate, etc. 
        /// </summary>
        public BasicTagConfig()
        {
            // Builds the XAML controls, including the UID and sampling rate text boxes read by
            // Tag.UpdateBasicConfig.
            InitializeComponent();
        }
    }
}
