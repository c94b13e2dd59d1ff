// Stand-in for the vendor's global tool dialogs: plain windows that show the module they were handed.
using System.Windows;
using System.Windows.Controls;
using VM.Core;

namespace VMControls.WPF.GlobalUI
{
    public class GlobalCommunication : Window
    {
        private readonly TextBlock _info;
        private object _decorateSource;
        private string _language = "";
        private bool _techOperate;

        public GlobalCommunication()
        {
            PlainDialog.Build(this, "Global communication", PlainDialog.Describe("Communication devices.", null), true, out _info);
            Closing += (s, e) => IsClosing = true;
        }

        // Set once the window starts closing; a closed window cannot be shown again.
        public bool IsClosing { get; private set; }

        public object DecorateSource
        {
            get { return _decorateSource; }
            set { _decorateSource = value; Refresh(); }
        }

        public void UpdateLanguage(string lang)
        {
            _language = lang;
            Refresh();
        }

        public void SetTechOperate(bool isTechOperate)
        {
            _techOperate = isTechOperate;
            Refresh();
        }

        private void Refresh()
        {
            _info.Text = PlainDialog.Describe("Communication devices.", _decorateSource)
                + "\nLanguage: " + _language + (_techOperate ? "\nRead-only for the technical operator." : "");
        }
    }

    public class GlobalVariableDialog : Window
    {
        private readonly TextBlock _info;
        private object _decorateSource;

        public GlobalVariableDialog()
        {
            PlainDialog.Build(this, "Global variables", PlainDialog.Describe("Global variables.", null), true, out _info);
        }

        public object DecorateSource
        {
            get { return _decorateSource; }
            set { _decorateSource = value; _info.Text = PlainDialog.Describe("Global variables.", value); }
        }
    }

    // The data behind the trigger dialog.
    public class GlobalTriggerConfig
    {
        public object DecorateSource { get; set; }
    }

    public class GloablTriggleConfigUI : Window
    {
        public GloablTriggleConfigUI()
        {
            TextBlock info;
            PlainDialog.Build(this, "Global trigger", PlainDialog.Describe("Global triggers.", null), true, out info);
            DataContextChanged += (s, e) => info.Text = PlainDialog.Describe("Global triggers.", (DataContext as GlobalTriggerConfig)?.DecorateSource);
        }
    }

    public class GlobalCameraDlg : Window
    {
        public GlobalCameraDlg()
        {
            TextBlock info;
            StackPanel panel = PlainDialog.Build(this, "Global cameras", "Camera modules:", true, out info);
            ListBox list = new ListBox { ItemsSource = GlobalCameraManager.Instance.ItemsA, DisplayMemberPath = nameof(VmModule.Name), Height = 120 };
            panel.Children.Insert(1, list);
        }
    }

    public class LightSourceDlg : Window
    {
        public LightSourceDlg()
        {
            TextBlock info;
            PlainDialog.Build(this, "Light sources", "Light source controllers.", true, out info);
            // The module ID is set after construction, so it is read when the window loads.
            Loaded += (s, e) => info.Text = "Light source controllers.\nModule ID " + LightSourceManager.Instance.ModuleID;
        }
    }

    public class OutputConfigWindow : Window
    {
        public OutputConfigWindow()
        {
            TextBlock info;
            PlainDialog.Build(this, "Output configuration", "Output configuration of the solution.", true, out info);
        }
    }
}
