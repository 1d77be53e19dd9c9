/*
 * Shows a localized list of supported hardware: fixed device names and firmware versions are
 * joined with language-table headings and suffixes into one text block, and the single button
 * closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CALRILIO
{
    /// <summary>
    /// Interaction logic for SupportedHardware.xaml
    /// </summary>
    public partial class SupportedHardware : Window
    {
        public SupportedHardware()
        {
            InitializeComponent();

            this.Title = Globals.LANGUAGE_TABLE[157];
            Label0.Content = Globals.LANGUAGE_TABLE[158];

            // Each bullet line pairs a literal model name and firmware version with table entry
            // 181; entries 184, 185 and 186 head the groups, each preceded by a blank line.
            TextBlock0.Text = "■ lite blue " + Globals.LANGUAGE_TABLE[139] + " bright blue v5.0.2 " + Globals.LANGUAGE_TABLE[181] + "\n" +
                              "\n" + Globals.LANGUAGE_TABLE[184] + "\n" +
                              "■ VRCNX-A series v7.17 " + Globals.LANGUAGE_TABLE[181] + "\n" +
                              "■ VRCNX-M series v6.88 " + Globals.LANGUAGE_TABLE[181] + "\n" +
                              "\n" + Globals.LANGUAGE_TABLE[185] + "\n" +
                              "■ VSRC-A Single Door Controller v7.17 " + Globals.LANGUAGE_TABLE[181] + "\n" +
                              "■ VSRC-A Dual Reader Controller v7.17 " + Globals.LANGUAGE_TABLE[181] + "\n" +
                              "■ VSRC-M Dual Reader Controller v6.88 " + Globals.LANGUAGE_TABLE[181] + "\n" +
                              "\n" + Globals.LANGUAGE_TABLE[186] + "\n" +
                              "■ NRI G2 (A-series) v7.17 " + Globals.LANGUAGE_TABLE[181];

            // The close button reuses table entry 41, the same entry SaveDevCfgPrompt uses for its
            // cancel button.
            Button0.Content = Globals.LANGUAGE_TABLE[41];
        }

        #region Events
        private void Button0_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
