// Stand-in for the vendor's global variable picker: the user types the variable name.
using System.Windows;
using System.Windows.Controls;
using VMControls.WPF;

namespace Apps.XmlUI.ParamTab
{
    public class GlobalVariableSelectDlg : Window
    {
        private readonly TextBlock _info;
        private string[] _type;

        public GlobalVariableSelectDlg(bool flag)
        {
            StackPanel panel = PlainDialog.Build(this, "Select global variable", "", false, out _info);
            TextBox name = new TextBox();
            panel.Children.Add(name);
            Button ok = new Button { Content = "OK", Width = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            ok.Click += (s, e) =>
            {
                SelectedGlobalVar = name.Text;
                IsConfirm = true;
                Close();
            };
            panel.Children.Add(ok);
            Type = new string[0];
        }

        // The variable types that may be picked.
        public string[] Type
        {
            get { return _type; }
            set
            {
                _type = value;
                _info.Text = "Name of a global variable of type " + string.Join(", ", value) + ":";
            }
        }

        public bool IsConfirm { get; private set; }

        public string SelectedGlobalVar { get; private set; } = "";
    }
}
