using System.Windows;
using Apps.Localization;

namespace VisionMasterMain
{
    /// <summary>
    /// Asks whether to lock the work area.
    /// </summary>
    public partial class LockDlg : Window
    {
        /// <summary>
        /// True when the user chose not to be asked again.
        /// </summary>
        public bool IsNotifyLock { get; set; }

        public LockDlg(bool isNotifyLock)
        {
            IsNotifyLock = isNotifyLock;
            InitializeComponent();
            DataContext = this;
            Title = AppLocalizationService.GetLang("提示");
            questionText.Text = AppLocalizationService.GetLang("是否锁定工作区？");
            notifyBox.Content = AppLocalizationService.GetLang("不再提示");
            okButton.Content = AppLocalizationService.GetLang("确定");
            cancelButton.Content = AppLocalizationService.GetLang("取消");
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
