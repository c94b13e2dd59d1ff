/*
 * Fills the window's title, name, version and button texts from the localization service. The
 * version shown is the executing assembly's version number.
 */
using System.Reflection;
using System.Windows;
using Apps.Localization;

namespace VisionMasterMain
{
    /// <summary>
    /// Shows the program's name and version.
    /// </summary>
    public partial class AboutMessageBox : Window
    {
        public AboutMessageBox()
        {
            InitializeComponent();
            Title = AppLocalizationService.GetLang("版本信息");
            nameText.Text = AppLocalizationService.GetLang("Lang_AppName");
            versionText.Text = AppLocalizationService.GetLang("版本") + ": " + Assembly.GetExecutingAssembly().GetName().Version;
            okButton.Content = AppLocalizationService.GetLang("确定");
        }
    }
}
