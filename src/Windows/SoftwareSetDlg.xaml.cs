/*
 * Drives a four-page settings dialog. The constructor puts the localized texts into the window's
 * resources. When an administrator is logged in, it fills the three role code boxes; for anyone
 * else it collapses the code panel. It then checks the access page's button. Checking a page
 * button shows the page named by its Tag, and ChangePageIsChecked lets a caller reach the same
 * path by key. OK and Apply both ask the ApplyEventHander subscriber, and OK closes only on
 * success, while each role code goes to CodeManager through its own Set handler, apart from Apply.
 */
using System;
using System.Windows;
using Apps.Localization;
using VisionMaster.AppMainWindow;
using VM.User;

namespace VisionMasterMain.AppMainWindow
{
    /// <summary>
    /// The settings dialog with four pages: access codes, software, solution list and procedure run policy.
    /// The caller sets each page's DataContext.
    /// </summary>
    public partial class SoftwareSetDlg : Window
    {
        /// <summary>
        /// Each key is looked up once in the constructor and stored in Resources under the same
        /// name.
        /// </summary>
        private static readonly string[] TextKeys =
        {
            "系统设置", "确定", "应用", "取消", "权限设置", "软件设置", "方案设置", "流程运行设置", "管理员", "技术员", "操作员", "设置",
            "开机自启动", "延时时间", "优先前端", "前端独立运行时最大化", "后台运行", "自启动权限", "自动加载方案",
            "方案路径", "密码", "运行状态", "流程", "线程数"
        };

        public event Func<bool> ApplyEventHander;

        public SoftwareSetDlg()
        {
            InitializeComponent();
            foreach (string key in TextKeys)
            {
                Resources[key] = AppLocalizationService.GetLang(key);
            }

            // Only an administrator sets the roles' codes.
            if (CodeManager.GetInstance().GetLoginUser() == AccessUser.Administrator)
            {
                bool isSet = false;
                string code = "";
                CodeManager.GetInstance().GetAdminCode(ref isSet, ref code);
                adminCodeBox.Password = code;
                CodeManager.GetInstance().GetTechCode(ref isSet, ref code);
                techCodeBox.Password = code;
                CodeManager.GetInstance().GetOperatorCode(ref isSet, ref code);
                operatorCodeBox.Password = code;
            }
            else
            {
                codePanel.Visibility = Visibility.Collapsed;
            }
            // Setting IsChecked raises the button's Checked event when it was unchecked, so the
            // access page is shown through the same handler as a click.
            authButton.IsChecked = true;
        }

        /// <summary>
        /// A page that is none of the four, or null, leaves all four collapsed.
        /// </summary>
        public void ChangePage(FrameworkElement page)
        {
            foreach (FrameworkElement p in new FrameworkElement[] { accessPage, softwarepage, solpage, procedureRunPage })
            {
                p.Visibility = p == page ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// An unknown key is ignored, and an already checked button raises no Checked event, so in
        /// both cases the visible page stays as it is.
        /// </summary>
        public void ChangePageIsChecked(string item)
        {
            switch (item)
            {
                case "itemauth":
                    authButton.IsChecked = true;
                    break;
                case "itemvmset":
                    vmSetButton.IsChecked = true;
                    break;
                case "itemsolset":
                    solSetButton.IsChecked = true;
                    break;
                case "itemprocrunset":
                    procRunSetButton.IsChecked = true;
                    break;
            }
        }

        private void PageButton_Checked(object sender, RoutedEventArgs e)
        {
            // FindName gives null for a Tag naming no element, and ChangePage then hides every
            // page; a Tag that is not a string throws an invalid cast.
            ChangePage((FrameworkElement)FindName((string)((FrameworkElement)sender).Tag));
        }

        private bool Apply()
        {
            // No subscriber counts as success; with several subscribers, only the last one's
            // result decides.
            return ApplyEventHander == null || ApplyEventHander();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (Apply())
            {
                Close();
            }
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Apply();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SetAdminCode_Click(object sender, RoutedEventArgs e)
        {
            CodeManager.GetInstance().SetAdminCode(adminCodeBox.Password);
        }

        private void SetTechCode_Click(object sender, RoutedEventArgs e)
        {
            CodeManager.GetInstance().SetTechCode(techCodeBox.Password);
        }

        private void SetOperatorCode_Click(object sender, RoutedEventArgs e)
        {
            CodeManager.GetInstance().SetOperatorCode(operatorCodeBox.Password);
        }

        // A PasswordBox cannot be bound, so it takes the solution password each time it is shown.
        private void SolPasswordBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Setting Password raises PasswordChanged, which writes the same value back to the
            // data.
            if (solPasswordBox.IsVisible && softwarepage.DataContext is SoftWareData data)
            {
                solPasswordBox.Password = data.SolPassword;
            }
        }

        private void SolPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (softwarepage.DataContext is SoftWareData data)
            {
                data.SolPassword = solPasswordBox.Password;
            }
        }
    }
}
