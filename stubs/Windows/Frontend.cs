// Stand-in for the vendor's front-end runtime: data shapes handed to it and a plain front-end window
// that offers the tool table the program hands it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Frontend.Base;
using VM.Core;
using VMControls.WPF;

namespace Frontend.Base.Interface
{
    public interface IDataSourceHost
    {
    }
}

namespace Frontend.Base
{
    public class ToolFunctionSourceModle
    {
        public string strPubAddress { get; set; }

        public List<FunctionInfo> FunctionInfos { get; set; }
    }

    public class FunctionInfo
    {
        public string FilterName { get; set; }

        public string Type { get; set; }

        public object Value { get; set; }
    }

    public class SolutionFileInfo
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }
    }
}

namespace FrontendUI.WPF
{
    public enum DisplayModeEnum
    {
        Normal,
        Run
    }

    public class FrontendWindow : Window
    {
        private readonly TextBlock _info;
        private readonly StackPanel _tools = new StackPanel();
        private readonly TextBlock _answer = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private DisplayModeEnum _displayMode;
        private VmSolution _solution;

        public FrontendWindow()
        {
            StackPanel panel = PlainDialog.Build(this, "Front end", "", false, out _info);
            panel.Children.Add(new ScrollViewer { Content = _tools, Height = 300 });
            panel.Children.Add(_answer);
            Width = 640;
            Height = 440;
            Closed += (s, e) => IsClosed = true;
            ReLoad();
        }

        internal bool IsClosed { get; private set; }

        public DisplayModeEnum DisplayMode
        {
            get { return _displayMode; }
            set { _displayMode = value; ReLoad(); }
        }

        public VmSolution Solution
        {
            get { return _solution; }
            set { _solution = value; ReLoad(); }
        }

        // Shows the current mode and solution and the tool table again.
        public void ReLoad()
        {
            _info.Text = "Front end of the solution, mode " + _displayMode
                + "\nSolution: " + (_solution == null ? "none" : _solution.SolutionPath);
            ShowTools();
        }

        // The tool table the program handed over: a button for each entry that takes nothing, the
        // recent solutions with Open and Remove, save, the global variable picker and the login user.
        private void ShowTools()
        {
            _tools.Children.Clear();
            List<FunctionInfo> infos = (FrontendWindowInstanceHelper.ToolFunctionSources ?? new List<ToolFunctionSourceModle>())
                .SelectMany(m => m.FunctionInfos ?? new List<FunctionInfo>()).ToList();
            WrapPanel buttons = new WrapPanel();
            _tools.Children.Add(buttons);
            foreach (FunctionInfo info in infos)
            {
                object[] values = info.Value as object[] ?? (info.Value as IEnumerable<ICommand>)?.ToArray() ?? new[] { info.Value };
                for (int i = 0; i < values.Length; i++)
                {
                    Action run = AsAction(info.FilterName, values[i]);
                    if (run != null)
                    {
                        AddButton(buttons, info.FilterName + (values.Length > 1 ? " " + (i + 1) : ""), run);
                    }
                }
            }

            object[] solutionActions = Value(infos, "solutionActions") as object[] ?? new object[0];
            Func<string, bool> open = solutionActions.OfType<Func<string, bool>>().FirstOrDefault();
            Action<string> remove = solutionActions.OfType<Action<string>>().FirstOrDefault();
            if (Value(infos, "getrecentlysolution") is Func<List<SolutionFileInfo>> recent)
            {
                foreach (SolutionFileInfo file in recent())
                {
                    StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
                    row.Children.Add(new TextBlock { Text = file.FileName, ToolTip = file.FilePath, Width = 240 });
                    if (open != null)
                    {
                        AddButton(row, "Open", () => Answer("Open " + file.FileName, open(file.FilePath)));
                    }
                    if (remove != null)
                    {
                        AddButton(row, "Remove", () => { remove(file.FilePath); ReLoad(); });
                    }
                    _tools.Children.Add(row);
                }
            }

            if (Value(infos, "savesolution") is Func<string, int> save)
            {
                AddButton(_tools, "savesolution", () => Answer("savesolution", save(VmSolution.Instance.SolutionPath)));
            }
            if (Value(infos, "globalvariableselectdlg") is Func<string, string> select)
            {
                StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
                TextBox type = new TextBox { Width = 120 };
                row.Children.Add(type);
                AddButton(row, "globalvariableselectdlg", () => Answer("globalvariableselectdlg", select(type.Text)));
                _tools.Children.Add(row);
            }
            if (Value(infos, "getloginuser") is Func<int> loginUser)
            {
                _tools.Children.Add(new TextBlock { Text = "getloginuser: " + loginUser() });
            }
        }

        private static object Value(List<FunctionInfo> infos, string filterName)
        {
            return infos.FirstOrDefault(f => f.FilterName == filterName)?.Value;
        }

        // An entry that takes nothing as an action; null for any other entry.
        private Action AsAction(string name, object value)
        {
            switch (value)
            {
                case Action action:
                    return action;
                case ICommand command:
                    return () => command.Execute(null);
                case Func<bool?> func:
                    return () => Answer(name, func());
                default:
                    return null;
            }
        }

        private void Answer(string what, object answer)
        {
            _answer.Text = what + ": " + answer;
        }

        private static void AddButton(Panel panel, string text, Action click)
        {
            Button button = new Button { Content = text, Margin = new Thickness(0, 2, 4, 2), Padding = new Thickness(6, 0, 6, 0) };
            button.Click += (s, e) => click();
            panel.Children.Add(button);
        }
    }

    public static class FrontendWindowInstanceHelper
    {
        public static Window _mainWindow;

        private static FrontendWindow _frontendWindow;

        public static List<ToolFunctionSourceModle> ToolFunctionSources { get; set; }

        public static FrontendWindow GetInstance()
        {
            Init();
            if (_frontendWindow == null)
            {
                _frontendWindow = new FrontendWindow();
            }
            return _frontendWindow;
        }

        public static FrontendWindow GetFrontendWindow()
        {
            Init();
            return _frontendWindow;
        }

        // A closed window cannot be shown again, so it is dropped.
        public static void Init()
        {
            if (_frontendWindow != null && _frontendWindow.IsClosed)
            {
                _frontendWindow = null;
            }
        }
    }
}
