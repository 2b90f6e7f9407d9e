/*
 * Shows a colored indicator whose fill the caller sets through SetColor; the control holds no
 * other state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SeaDock
{
    /// <summary>
    /// Interaction logic for StatusDisplayIndicatorWPF.xaml
    /// </summary>
    public partial class StatusDisplayIndicatorWPF : UserControl
    {
        public StatusDisplayIndicatorWPF()
        {
            InitializeComponent();
        }
        public void SetColor(Brush clr)
        {
            ButtonColor.Fill = clr;
        }
    }
}
