// Stand-in for the vendor's guide, help and function-registry helpers: sample dialog, help files, named actions.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Apps.UIHelper.Extern;
using Microsoft.Win32;

namespace VisionMasterMain.Global
{
    public static class GuideHelper
    {
        // The flag only says samples are wanted; the dialog always starts in the Samples folder.
        public static void OpenSolution(bool isSample, out string path)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Solution Files (*.sol)|*.sol";
            UIHelper.CheckInitDirectory(dlg, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Samples"));
            path = dlg.ShowDialog() == true ? dlg.FileName : "";
        }

        // Opens the help page, or the documents folder when isHelp is false.
        public static void GetHelp(bool isHelp = true)
        {
            string doc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Doc");
            string target = isHelp ? Path.Combine(doc, "Help.html") : doc;
            try
            {
                Process.Start(target);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Cannot open " + target + ": " + ex.Message);
            }
        }
    }

    public static class FunctionManager
    {
        private static readonly Dictionary<string, Action> _functions = new Dictionary<string, Action>();

        // A second registration under the same name replaces the first.
        public static void Register(string name, Action action)
        {
            _functions[name] = action;
        }

        public static void Execute(string name)
        {
            Action action;
            if (_functions.TryGetValue(name, out action))
            {
                action();
            }
        }
    }

    public static class FunctionCameraManager
    {
        public static void Execute(string name)
        {
            FunctionManager.Execute(name);
        }
    }
}
