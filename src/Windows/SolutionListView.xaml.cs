using System.Windows;
using System.Windows.Controls;
using Apps.Localization;
using VisionMaster.AppMainWindow;

namespace VisionMasterMain.AppMainWindow
{
    /// <summary>
    /// The list of solutions switched by command (DataContext: SolutionItemsData).
    /// </summary>
    public partial class SolutionListView : UserControl
    {
        private static readonly string[] TextKeys =
        {
            "序号", "方案路径", "密码", "显示密码", "通信字符串", "启用", "删除", "添加", "自动保存方案", "结果回调"
        };

        public SolutionListView()
        {
            InitializeComponent();
            foreach (string key in TextKeys)
            {
                Resources[key] = AppLocalizationService.GetLang(key);
            }
        }

        // A PasswordBox cannot be bound, so it takes the item's password each time it is shown.
        private void SolCodeBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = (PasswordBox)sender;
            if (box.IsVisible && box.DataContext is SolItem item)
            {
                box.Password = item.SolPassword;
            }
        }

        private void SolCodeBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = (PasswordBox)sender;
            if (box.DataContext is SolItem item)
            {
                item.SolPassword = box.Password;
            }
        }
    }
}
