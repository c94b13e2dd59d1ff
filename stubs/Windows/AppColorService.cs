// Stand-in for the vendor's colour theme service: two small brush dictionaries merged into the application.
using System.Windows;
using System.Windows.Media;

namespace Apps.ColorFun
{
    public static class AppColorService
    {
        // Kept as object so that this class loads where WPF is missing.
        private static object _colorResourceDictionary;

        public static string CurColorDefine { get; set; }

        // Setting it replaces the previously merged dictionary in the application's resources.
        public static ResourceDictionary ColorResourceDictionary
        {
            get { return (ResourceDictionary)_colorResourceDictionary; }
            set
            {
                Application app = Application.Current;
                if (app != null)
                {
                    app.Dispatcher.Invoke(() =>
                    {
                        app.Resources.MergedDictionaries.Remove((ResourceDictionary)_colorResourceDictionary);
                        app.Resources.MergedDictionaries.Add(value);
                    });
                }
                _colorResourceDictionary = value;
            }
        }

        // "Dark" gives the dark brushes; any other name the light ones.
        public static ResourceDictionary GetResource(string name)
        {
            bool dark = name == "Dark";
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary["BackgroundBrush"] = Frozen(dark ? Color.FromRgb(0x2D, 0x2D, 0x30) : Colors.White);
            dictionary["ForegroundBrush"] = Frozen(dark ? Colors.White : Colors.Black);
            return dictionary;
        }

        private static SolidColorBrush Frozen(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
