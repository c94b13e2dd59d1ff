using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Apps.Localization;
using VisionMaster;
using VisionMaster.AppMainWindow;
using VM.User;

namespace VisionMasterMain
{
    /// <summary>
    /// The main window: the title menu from Data/Menu.xml, the role button, the work area and the
    /// progress mask.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static readonly DependencyProperty IsShowProgressMaskProperty =
            DependencyProperty.Register("IsShowProgressMask", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty MaskMessageProperty =
            DependencyProperty.Register("MaskMessage", typeof(string), typeof(MainWindow), new PropertyMetadata(""));

        public bool IsShowProgressMask
        {
            get { return (bool)GetValue(IsShowProgressMaskProperty); }
            set { SetValue(IsShowProgressMaskProperty, value); }
        }

        public string MaskMessage
        {
            get { return (string)GetValue(MaskMessageProperty); }
            set { SetValue(MaskMessageProperty, value); }
        }

        private TitleMenueItemData _menuRoot = new TitleMenueItemData();

        public MainWindow()
        {
            InitializeComponent();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Menu.xml");
            _menuRoot.loadXml(File.ReadAllBytes(path), false);
            // ChSet and EnSet raise this on the top node of the menu tree.
            _menuRoot.LangPropertyChanged += MenuRoot_LangPropertyChanged;
            LoadTexts();
            // AccessManager exists now (the role button's binding made it): report the user logged
            // in at start, so that the button shows that role.
            AccessManagerHelper.SetLoginUser(CodeManager.GetInstance().GetLoginUser(), true);
        }

        private void LoadTexts()
        {
            Title = AppLocalizationService.GetLang("Lang_AppName");
            // Setting the source again rebuilds the menu items, so their headers are read again.
            titleMenu.ItemsSource = null;
            titleMenu.ItemsSource = _menuRoot.Items;
        }

        private void MenuRoot_LangPropertyChanged(object sender, EventArgs e)
        {
            LoadTexts();
            // The role header is a text too.
            if (AccessManager.Instance.AccessButtonVisibility == Visibility.Visible)
            {
                AccessManager.Instance.SetAccessMenuItemVisible(true, CodeManager.GetInstance().GetLoginUser());
            }
        }

        private void MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // The event bubbles; only the menu that opened refreshes its dynamic children (the
            // recent solutions), so they are read again before they are shown.
            if (e.OriginalSource != sender)
            {
                return;
            }
            TitleMenueItemData data = ((MenuItem)sender).DataContext as TitleMenueItemData;
            if (data?.Items == null)
            {
                return;
            }
            foreach (object child in data.Items)
            {
                if (child is TitleMenueItemData item && !string.IsNullOrEmpty(item.DynamicGetItemsMethodName))
                {
                    item.RefreshRecentSolution();
                }
            }
        }
    }

    /// <summary>
    /// Shows a text key in the current language.
    /// </summary>
    public class LangTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = value as string;
            return string.IsNullOrEmpty(key) ? "" : AppLocalizationService.GetLang(key);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
