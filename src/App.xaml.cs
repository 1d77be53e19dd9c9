using System.Windows;

namespace CALRILIO
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
        protected override void OnStartup(StartupEventArgs e)
        {
            // Called before base.OnStartup, which is what loads MainWindow through StartupUri.
            WpfSingleInstance.Make();
            // Always remember to pass call the base method.
            // Because if you don't then the StartupUri will
            // not be written to view anymore (MainWindow.xaml will not load automatically)
            base.OnStartup(e);
        }
    }
}
