// Stand-in helper for the vendor's dialog layouts: builds the plain content the dialog stand-ins show.
using System.Windows;
using System.Windows.Controls;

namespace VMControls.WPF
{
    internal static class PlainDialog
    {
        // Sets title and size, and puts a text line (returned) plus an optional close button in a StackPanel.
        internal static StackPanel Build(Window window, string title, string text, bool closeButton, out TextBlock info)
        {
            window.Title = title;
            window.Width = 420;
            window.Height = 260;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            info = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
            panel.Children.Add(info);
            if (closeButton)
            {
                Button close = new Button { Content = "OK", Width = 80, HorizontalAlignment = HorizontalAlignment.Right };
                close.Click += (s, e) => window.Close();
                panel.Children.Add(close);
            }
            window.Content = panel;
            return panel;
        }

        // The text a tool dialog shows about the module it was handed.
        internal static string Describe(string purpose, object source)
        {
            VM.Core.VmModule module = source as VM.Core.VmModule;
            return module == null ? purpose + "\nNo module." : purpose + "\nModule: " + module.Name + " (ID " + module.ID + ")";
        }
    }
}
