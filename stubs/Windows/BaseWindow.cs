// Stand-in for the vendor's window base and screen helper: a plain Window and the primary work area.
using System.Windows;

namespace VMControls.WPF
{
    public class BaseWindow : Window
    {
        // Kept only as a value: the standard window frame has no separate minimise button to hide.
        public Visibility MinButtonVisibility { get; set; } = Visibility.Visible;
    }

    public class WpfScreen
    {
        public Rect WorkingArea { get; private set; }

        // Every window is taken to be on the primary screen.
        public static WpfScreen GetScreenFrom(Window window)
        {
            return new WpfScreen { WorkingArea = SystemParameters.WorkArea };
        }
    }
}
