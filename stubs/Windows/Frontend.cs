// Stand-in for the vendor's front-end runtime: data shapes handed to it and a plain front-end window.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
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
        private DisplayModeEnum _displayMode;
        private VmSolution _solution;

        public FrontendWindow()
        {
            PlainDialog.Build(this, "Front end", "", false, out _info);
            Width = 640;
            Height = 400;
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

        // Shows the current mode and solution again.
        public void ReLoad()
        {
            _info.Text = "Front end of the solution, mode " + _displayMode
                + "\nSolution: " + (_solution == null ? "none" : _solution.SolutionPath);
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
