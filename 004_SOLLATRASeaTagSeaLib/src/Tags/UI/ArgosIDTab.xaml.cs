/*
 * Edits the list of Argos transmitters in a grid and keeps ArgosConfig.data.Radios in step with
 * it. The constructor copies Radios into a private list, subscribes to each transmitter's
 * PropertyChanged, and wraps the list in the default collection view that the XAML binds to. Adds
 * and removes on that view are copied into Radios, and each add, each removal and each property
 * edit calls On_radiosChanged. The lock button enables or disables the grid and saves the choice
 * through DockConfig.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SOLLATRA.SeaTag.SeaLib.Docks;

namespace SOLLATRA.SeaTag.SeaLib.Tags.UI
{
    /// <summary>
    /// Interaction logic for ArgosIDTab.xaml
    /// </summary>
    public partial class ArgosIDTab : UserControl
    {
        /// <summary>
        /// This list is separate from Radios, and the two stay equal only through
        /// TransmittersChanged.
        /// </summary>
        public List<Transmitter> _transmitters;

        public ICollectionView Transmitters { get; private set; }

        public ArgosIDTab()
        {
            _transmitters = new List<Transmitter>();
            foreach (Transmitter transmitter in ArgosConfig.data.Radios)
            {
                _transmitters.Add(transmitter);
                transmitter.PropertyChanged += new PropertyChangedEventHandler(ArgosIDTab_PropertyChanged);
            }
            // Raised once after loading, even though Radios itself has not changed.
            ArgosConfig.data.On_radiosChanged(new EventArgs());

            Transmitters = CollectionViewSource.GetDefaultView(_transmitters);
            Transmitters.CollectionChanged += new NotifyCollectionChangedEventHandler(TransmittersChanged);
            // DataContext is set before InitializeComponent so the XAML bindings to Transmitters
            // resolve against this control.
            this.DataContext = this;

            InitializeComponent();

            // Restores the lock state saved in DockConfig, so the grid opens locked or unlocked to
            // match it.
            if (DockConfig.data.ArgosTableLocked)
            {
                ArgosIDData.IsEnabled = false;
                LockButton.Content = "Unlock Table";
            }
            else
            {
                ArgosIDData.IsEnabled = true;
                LockButton.Content = "Lock Table";
            }
        }

        public void TransmittersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Transmitter is created only to get its exact type for the check below.
            Type transmitterType = new Transmitter().GetType();

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the first new item's type is compared. If it matches, every new item is
                // copied into Radios; items of a derived type fail the exact-type test and are not
                // copied.
                if (e.NewItems != null && e.NewItems[0].GetType() == transmitterType)
                {
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        ArgosConfig.data.Radios.Add((Transmitter)e.NewItems[i]);
                        // The notification fires once per item, so adding three rows raises it
                        // three times. Each new row is also subscribed so its later edits are
                        // reported.
                        ArgosConfig.data.On_radiosChanged(new EventArgs());
                        ((Transmitter)e.NewItems[i]).PropertyChanged += new PropertyChangedEventHandler(ArgosIDTab_PropertyChanged);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                try
                {
                    // Each removed row is taken out of Radios and triggers its own notification.
                    foreach (Transmitter transmitter in e.OldItems)
                    {
                        ArgosConfig.data.Radios.Remove(transmitter);
                        ArgosConfig.data.On_radiosChanged(new EventArgs());
                    }
                }
                catch
                {
                }
            }
        }

        private void ArgosIDTab_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ArgosConfig.data.On_radiosChanged(new EventArgs());
        }

        private void DockData_Error(object sender, ValidationErrorEventArgs e)
        {
        }

        /// <summary>
        /// The grid's current enabled state decides which way the lock toggles. Both branches
        /// update the button text and call DockConfig.Save.
        /// </summary>
        private void LockButton_Click(object sender, RoutedEventArgs e)
        {
            if (ArgosIDData.IsEnabled)
            {
                DockConfig.data.ArgosTableLocked = true;
                ArgosIDData.IsEnabled = false;
                LockButton.Content = "Unlock Table";
                DockConfig.Save();
            }
            else
            {
                DockConfig.data.ArgosTableLocked = false;
                ArgosIDData.IsEnabled = true;
                LockButton.Content = "Lock Table";
                DockConfig.Save();
            }
        }
    }
}
