/*
 * Shows a fixed list of supported hardware, built from LANGUAGE_TABLE text and fixed product
 * names, under an optional logo banner. The checkbox saves a YES or NO choice to
 * ShowCompatibilityPrompt.ini under Globals.INSTALL_PATH, and the constructor argument decides
 * whether the checkbox is shown.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;


namespace CALRILIO
{
    /// <summary>
    /// Interaction logic for CompatibilityPrompt.xaml
    /// </summary>
    public partial class CompatibilityPrompt 
    {
        public CompatibilityPrompt(bool checkbox)
        {
            InitializeComponent();

            // Any failure loading the logo is ignored and the banner stays empty.
            try
            {
                var VI_Logo = new BitmapImage();
                VI_Logo.BeginInit();
                VI_Logo.UriSource = new Uri(Globals.INSTALL_PATH + @"Images\VI_Logo.jpg");
                VI_Logo.EndInit();

                VI_Banner.Source = VI_Logo;
            }
            catch
            {
            }

            Button0.Content = Globals.LANGUAGE_TABLE[40];

            TextBlock0.Text = Globals.LANGUAGE_TABLE[179] + "\n";
            TextBlock0.Text += Globals.LANGUAGE_TABLE[180];

            TextBlock1.Text = "\t■ lite blue " + Globals.LANGUAGE_TABLE[139] + " bright blue v5.0.3 " + Globals.LANGUAGE_TABLE[181];
            TextBlock1.Text += "\n\n\t" + Globals.LANGUAGE_TABLE[184];
            TextBlock1.Text += "\n\t■ VRCNX-A series v7.53 " + Globals.LANGUAGE_TABLE[181];
            TextBlock1.Text += "\n\t■ VRCNX-M series v7.11 " + Globals.LANGUAGE_TABLE[181];
            TextBlock1.Text += "\n\n\t" + Globals.LANGUAGE_TABLE[185];
            TextBlock1.Text += "\n\t■ VSRC-A Single Door Controller v7.53 " + Globals.LANGUAGE_TABLE[181];
            TextBlock1.Text += "\n\t■ VSRC-A Dual Reader Controller v7.53 " + Globals.LANGUAGE_TABLE[181];
            TextBlock1.Text += "\n\t■ VSRC-M Dual Reader Controller v7.11 " + Globals.LANGUAGE_TABLE[181];

            TextBlock1.Text += "\n\n\t" + Globals.LANGUAGE_TABLE[186];
            TextBlock1.Text += "\n\t■ NRI G2 (A-series) v7.53 " + Globals.LANGUAGE_TABLE[181] + "\n\n";

            TextBlock1.Text += Globals.LANGUAGE_TABLE[182] + "\n";
            TextBlock1.Text += Globals.LANGUAGE_TABLE[183];
            CheckBox0.Content = Globals.LANGUAGE_TABLE[87];
            Button0.Content = Globals.LANGUAGE_TABLE[40];

            // Hidden by opacity, so the checkbox keeps its place in the layout.
            if (!checkbox)
                CheckBox0.Opacity = 0;
         }

        /// <summary>
        /// Each click overwrites the whole file with the current state: "NO" when checked, "YES"
        /// otherwise, including when IsChecked is null.
        /// </summary>
        private void CheckBox0_Click(object sender, RoutedEventArgs e)
        {
            if (CheckBox0.IsChecked != null && (bool) CheckBox0.IsChecked)
            {
                var config = new StreamWriter(Globals.INSTALL_PATH + @"Initializations\ShowCompatibilityPrompt.ini");
                config.WriteLine("NO");
                config.Close();
            }
            else
            {
                var config = new StreamWriter(Globals.INSTALL_PATH + @"Initializations\ShowCompatibilityPrompt.ini");
                config.WriteLine("YES");
                config.Close();
            }

           
        }

        private void Button0_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
