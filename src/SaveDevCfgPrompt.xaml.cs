/*
 * Asks whether to save the edited device settings. On OK it passes the change flags, server
 * method, TNS and physical address unchanged to a modal SaveChangesConfirmation, which does the
 * sending. The fields only carry the constructor arguments through to that window; nothing here
 * changes them.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALRILIO
{
    /// <summary>
    /// Interaction logic for SaveDevCfgPrompt.xaml
    /// </summary>
    public partial class SaveDevCfgPrompt : Window
    {
        private volatile int _intTns;
        private volatile string _physicalAddress;
        private volatile string _strTns;

        private volatile bool _generalTab;
        private volatile bool _networkTab;
        private volatile bool _datetimeChanged;
        private volatile bool _timezoneChanged;
        private volatile bool _showServerTab;
        private volatile int _serverChangeMeth;

        /// <summary>
        /// server is the server-change method and is passed on as is; the confirmation window sends
        /// server settings only for 1 or 2.
        /// </summary>
        public SaveDevCfgPrompt(bool general, bool network, bool dateTime, bool timezone, int server, int tns, string physicalAddress, bool showServerTab)
        {
            InitializeComponent();

            this.Title = Globals.LANGUAGE_TABLE[105];

            this.MainLabel.Content = Globals.LANGUAGE_TABLE[106];
            this.SaveOkButton.Content = Globals.LANGUAGE_TABLE[40];
            this.SaveCancelButton.Content = Globals.LANGUAGE_TABLE[41];


            this._physicalAddress = physicalAddress;
            this._intTns = tns;
            this._strTns = Globals.UpdateTns(this._intTns);

            this._generalTab = general;
            this._networkTab = network;
            this._datetimeChanged = dateTime;
            this._timezoneChanged = timezone;
            this._serverChangeMeth = server;
            this._showServerTab = showServerTab;
        }

        #region Event Handlers

        /// <summary>
        /// Opens the confirmation window as a modal dialog, which sends the changes at once. This
        /// prompt closes only after that dialog is dismissed, with a true result: the changes were sent.
        /// </summary>
        private void SaveOkButton_Click(object sender, RoutedEventArgs e)
        {
            SaveChangesConfirmation save = new SaveChangesConfirmation(_generalTab, _networkTab, _datetimeChanged, _timezoneChanged, _serverChangeMeth, _intTns, _physicalAddress, _showServerTab);
            save.Owner = this;
            save.ShowDialog();
            this.DialogResult = true;
        }

        /// <summary>
        /// Closes without setting DialogResult, so no confirmation window opens and nothing is
        /// sent.
        /// </summary>
        private void SaveCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
