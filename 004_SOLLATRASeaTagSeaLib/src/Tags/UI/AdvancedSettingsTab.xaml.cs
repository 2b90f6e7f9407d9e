/*
 * Shows a tag's Argos transmit settings (TX power, start and end voltage thresholds, duty cycle
 * and CESR) and raises tagConfigChanged whenever they change. UpdateSafe may be called from any
 * thread. It stores the sender as the current tag and queues Update on the UI dispatcher, and
 * Update copies that tag's config into the controls. Edits in the controls, the defaults button
 * and each Update all notify listeners through On_tagConfigChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SOLLATRA.SeaTag.SeaLib.Tags.UI
{
    /// <summary>
    /// Interaction logic for AdvancedSettingsTab.xaml
    /// </summary>
    public partial class AdvancedSettingsTab : UserControl
    {
        Mod tag;
        public delegate void UpdateExperimentalConfig(EventArgs e);
        private AdvancedSettingsTab.UpdateExperimentalConfig UpdateHandler;

        public event EventHandler tagConfigChanged;
        protected virtual void On_tagConfigChanged(EventArgs e)
        {
            if (tagConfigChanged != null)
                tagConfigChanged(this, e);
        }

        public AdvancedSettingsTab()
        {
            
            UpdateHandler = new AdvancedSettingsTab.UpdateExperimentalConfig(Update);
            InitializeComponent();
        }

        /// <summary>
        /// If sender is not a Mod, tag becomes null and the queued Update throws when it reads
        /// tagConfig. tag is shared state, so a second call before dispatch changes which tag the
        /// first queued Update reads.
        /// </summary>
        public void UpdateSafe(Object sender, EventArgs e)
        {
            tag = sender as Mod;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, UpdateHandler, e);
        }

        private void Update(EventArgs e)
        {
            Mod.ModConfig modConfig = tag.tagConfig;

            this.TxPowerTxt.Text = modConfig.TXPower.ToString();
            this.TxStartVTxt.Text = modConfig.AVTXs.ToString();
            this.TxEndVTxt.Text = modConfig.AVTXe.ToString();
            this.AVTXDText.Text = modConfig.AVTXd.ToString();

            ((ComboBoxItem)this.CESRComboBox.Items[3]).Visibility = Visibility.Collapsed;

            // Items 0, 1 and 2 stand for the fixed values 400, 200 and 390. Item 3 is made visible
            // only for any other value. For example, 250 selects index 3 and shows it, while 200
            // selects index 1 and item 3 stays collapsed.
            switch (modConfig.CESR)
            {
                case 200:
                    this.CESRComboBox.SelectedIndex = 1;
                    break;
                case 390:
                    this.CESRComboBox.SelectedIndex = 2;
                    break;
                case 400:
                    this.CESRComboBox.SelectedIndex = 0;
                    break;
                default:
                    this.CESRComboBox.SelectedIndex = 3;
                    ((ComboBoxItem)this.CESRComboBox.Items[3]).Visibility = Visibility.Visible;
                    break;
            }


            // Raised after the controls are filled, so loading a tag's config also counts as a
            // change for listeners.
            UI_Changed(this, new EventArgs());
        }

        /// <summary>
        /// Index 0 is the item that Update maps to a CESR of 400.
        /// </summary>
        private void DefaultsButton_Click(object sender, RoutedEventArgs e)
        {
            this.TxPowerTxt.Text = "245";
            this.TxStartVTxt.Text = "3550";
            this.TxEndVTxt.Text = "3300";
            this.AVTXDText.Text = "300";
            this.CESRComboBox.SelectedIndex = 0;
            UI_Changed(this, new EventArgs());
        }

        /// <summary>
        /// There are two overloads so one handler can serve both plain EventArgs events and
        /// TextChanged events. Both ignore their arguments and raise the event with
        /// EventArgs.Empty.
        /// </summary>
        private void UI_Changed(object sender, System.EventArgs e)
        {
            On_tagConfigChanged(EventArgs.Empty);
        }

        private void UI_Changed(object sender, TextChangedEventArgs e)
        {
            On_tagConfigChanged(EventArgs.Empty);
        }
    }
}
