using System.Windows;
using System.Windows.Controls;

namespace SeaDock
{
	/// <summary>
	/// Interaction logic for About.xaml
	/// </summary>

	public partial class About : System.Windows.Window
	{

		public About()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
            aboutMenuVersion.Content = GetType().Assembly.GetName().Version.ToString();
		}
	}
}
