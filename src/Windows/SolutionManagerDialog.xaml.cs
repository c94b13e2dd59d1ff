/*
 * Fills the dialog's resources with translated texts when it is built, so the window shows them in
 * the current language.
 */
using System.Windows;
using Apps.Localization;

namespace VisionMasterMain.AppMainWindow
{
    /// <summary>
    /// Shows the solution list (DataContext: SolutionItemsData); OK closes with DialogResult true.
    /// </summary>
    public partial class SolutionManagerDialog : Window
    {
        private static readonly string[] TextKeys = { "方案管理", "确定" };

        public SolutionManagerDialog()
        {
            InitializeComponent();
            // Each translation is stored under its own key, so the text for "确定" is found under
            // "确定".
            foreach (string key in TextKeys)
            {
                Resources[key] = AppLocalizationService.GetLang(key);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
