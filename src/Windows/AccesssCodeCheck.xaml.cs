using System.Windows;
using Apps.Localization;
using VM.Controls;

namespace VisionMasterMain
{
    /// <summary>
    /// Asks for the administrator code when the role chosen for the auto-start has no code set.
    /// </summary>
    public partial class AccesssCodeCheck : Window
    {
        public string AccessAdministatorCode { get; set; } = "";

        public AccesssCodeCheck()
        {
            InitializeComponent();
            Title = AppLocalizationService.GetLang("管理员");
            codeLabel.Text = AppLocalizationService.GetLang("管理员密码");
            okButton.Content = AppLocalizationService.GetLang("确定");
            cancelButton.Content = AppLocalizationService.GetLang("取消");
        }

        public void ShowInfoTips()
        {
            tipsText.Text = AppLocalizationService.GetLang("自启动的用户未设置密码，请输入管理员密码。");
            tipsText.Visibility = Visibility.Visible;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // An administrator code that was never set is matched by an empty entry.
            if (codeBox.Password != (AccessAdministatorCode ?? ""))
            {
                HikMessageBox.Show(AppLocalizationService.GetLang("密码错误"), MessageIcons.Error);
                return;
            }
            DialogResult = true;
        }
    }
}
