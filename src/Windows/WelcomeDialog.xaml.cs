using System.Windows;
using System.Windows.Input;
using Apps.Localization;

namespace VisionMasterMain
{
    /// <summary>
    /// The splash at start, and the welcome page from the menu.
    /// </summary>
    public partial class WelcomeDialog : Window
    {
        public WelcomeDialog()
        {
            InitializeComponent();
            nameText.Text = AppLocalizationService.GetLang("Lang_AppName");
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The splash runs on its own thread and App ends it; only the welcome page, shown on
            // the program's UI thread, closes on a click.
            if (Dispatcher == Application.Current?.Dispatcher)
            {
                Close();
            }
        }
    }
}
