// Stand-in for the vendor's global script editor, its password check and the calibration guide: plain windows.
using System;
using System.Windows;
using System.Windows.Controls;
using VMControls.WPF;

namespace GlobalScriptUI
{
    // Run settings of the global script.
    public class ShellRunParam
    {
        public bool IsPasswordEnabled { get; set; }

        public string Password { get; set; } = "";
    }

    public class MainWindow : Window
    {
        private readonly TextBox _script;

        public MainWindow()
        {
            TextBlock info;
            StackPanel panel = PlainDialog.Build(this, "Global script", "Global script text:", false, out info);
            _script = new TextBox { AcceptsReturn = true, Height = 120, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            panel.Children.Add(_script);
            Button run = new Button { Content = "Run", Width = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            run.Click += (s, e) => ExcuteEvent?.Invoke();
            panel.Children.Add(run);
            // The program keeps one script window and shows it again: a close only hides it.
            Closing += (s, e) =>
            {
                e.Cancel = true;
                Hide();
            };
        }

        public event Action ExcuteEvent;

        public ShellRunParam ObjShellRun { get; set; } = new ShellRunParam();

        // 0 means the script parameters were read; nothing can fail here.
        public int GetShellParamer()
        {
            return 0;
        }

        public void UpdateShellContent(string script)
        {
            _script.Text = script;
        }
    }
}

namespace PasswordWindowUI
{
    public class PasswordCheckWindow : Window
    {
        public PasswordCheckWindow()
        {
            TextBlock info;
            StackPanel panel = PlainDialog.Build(this, "Password", "Enter the global script password:", false, out info);
            PasswordBox box = new PasswordBox();
            panel.Children.Add(box);
            Button ok = new Button { Content = "OK", Width = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            ok.Click += (s, e) =>
            {
                IsPasswordOK = box.Password == OriginalPassword;
                Close();
            };
            panel.Children.Add(ok);
        }

        public string OriginalPassword { get; set; }

        public bool IsPasswordOK { get; private set; }
    }
}

namespace VM.CalibGuide
{
    public class TypeSelectWindow : Window
    {
        public TypeSelectWindow()
        {
            TextBlock info;
            PlainDialog.Build(this, "Calibration guide", "Choose the type of calibration to set up.", true, out info);
        }
    }
}
