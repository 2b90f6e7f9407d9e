/*
 * Displays an About window labelled with the running assembly's version.
 */
using System;
using System.Windows;

namespace SOLLATRA.SeaTrack
{
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates this named label from markup.
            aboutMenuVersion.Content =
                GetType().Assembly.GetName().Version.ToString();
        }
    }
}
