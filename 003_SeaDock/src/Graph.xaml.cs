using System.Windows;
using System.Windows.Controls;

namespace SeaDock
{
    /// <summary>
    /// Interaction logic for Graph.xaml
    /// </summary>
    public partial class Graph : UserControl
    {
        public Graph()
        {
            // InitializeComponent builds the control from Graph.xaml; there is no other code here.
            InitializeComponent();
        }
    }
}
