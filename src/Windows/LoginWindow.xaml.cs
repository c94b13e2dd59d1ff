using System.Windows;
using Apps.Localization;
using VM.Controls;
using VM.User;

namespace VisionMasterMain
{
    /// <summary>
    /// Logs a role in with its code.
    /// </summary>
    public partial class LoginWindow : Window
    {
        // The roles in the order the list shows them.
        private static readonly AccessUser[] Roles = { AccessUser.Administrator, AccessUser.Developer, AccessUser.Operator };

        public LoginWindow()
        {
            InitializeComponent();
            roleBox.ItemsSource = new[]
            {
                AppLocalizationService.GetLang("管理员"),
                AppLocalizationService.GetLang("技术员"),
                AppLocalizationService.GetLang("操作员")
            };
            int index = System.Array.IndexOf(Roles, CodeManager.GetInstance().GetLoginUser());
            roleBox.SelectedIndex = index < 0 ? 0 : index;
            roleLabel.Text = AppLocalizationService.GetLang("用户");
            codeLabel.Text = AppLocalizationService.GetLang("密码");
            okButton.Content = AppLocalizationService.GetLang("确定");
            cancelButton.Content = AppLocalizationService.GetLang("取消");
            SetUserStatus(false);
        }

        /// <summary>
        /// true: the login the front-end asks for; false: a change of user.
        /// </summary>
        public void SetUserStatus(bool loginFromFrontend)
        {
            Title = AppLocalizationService.GetLang(loginFromFrontend ? "用户登录" : "切换用户");
        }

        /// <summary>
        /// A role with a code set needs that code; a role without a code is let in.
        /// </summary>
        internal static bool IsCodeAccepted(AccessUser role, string entry)
        {
            bool isSet = false;
            string code = "";
            switch (role)
            {
                case AccessUser.Administrator:
                    CodeManager.GetInstance().GetAdminCode(ref isSet, ref code);
                    break;
                case AccessUser.Developer:
                    CodeManager.GetInstance().GetTechCode(ref isSet, ref code);
                    break;
                default:
                    CodeManager.GetInstance().GetOperatorCode(ref isSet, ref code);
                    break;
            }
            return !isSet || code == entry;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            AccessUser role = Roles[roleBox.SelectedIndex];
            if (!IsCodeAccepted(role, codeBox.Password))
            {
                HikMessageBox.Show(AppLocalizationService.GetLang("密码错误"), MessageIcons.Error);
                return;
            }
            AccessManagerHelper.SetLoginUser(role, true);
            DialogResult = true;
        }
    }
}
