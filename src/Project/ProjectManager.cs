using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Apps.Localization;
using Apps.UIHelper.Extern;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using VM.Utility;

namespace VisionMaster.Project
{
    /// <summary>
    /// One entry of the recent solution list.
    /// </summary>
    public class RecentSolution
    {
        public string FileName { get; set; }

        public string SolutionPath { get; set; }
    }

    /// <summary>
    /// New, open, save and save-as of the solution, and the list of recent solutions. The list is
    /// kept in the setting "RecentSolutions" as paths joined by '|', newest first.
    /// </summary>
    public class ProjectManager
    {
        private const string RecentSolutionsKey = "RecentSolutions";

        private static readonly ProjectManager instance = new ProjectManager();

        private readonly List<RecentSolution> _recentlySolutions;

        // Internal so that tests can make a fresh instance that reads the setting again.
        internal ProjectManager()
        {
            string saved = ConfigurationHelper.GetConfig(RecentSolutionsKey) ?? "";
            _recentlySolutions = saved.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(NewRecentSolution)
                .ToList();
        }

        public static ProjectManager GetInstance()
        {
            return instance;
        }

        public bool IsCreating { get; set; }

        public bool NeedShowSaveNotice
        {
            get { return Convert.ToBoolean(ConfigurationHelper.GetConfig("NeedShowSaveNotice")); }
        }

        public List<RecentSolution> RecentlySolutions
        {
            get { return _recentlySolutions; }
        }

        public void CreateNewSolution()
        {
            VmSolution.CreateSolution();
        }

        /// <summary>
        /// Asks for a .sol file, starting in the folder used last time, and loads it.
        /// </summary>
        public bool LoadSolution()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Solution Files (*.sol)|*.sol";
            UIHelper.CheckInitDirectory(openFileDialog, ConfigurationHelper.INIGetStringValue("OpenSol"));
            if (openFileDialog.ShowDialog() != true)
            {
                return false;
            }
            ConfigurationHelper.INISetStringValue("OpenSol", Path.GetDirectoryName(openFileDialog.FileName));
            return LoadSolution(openFileDialog.FileName);
        }

        /// <summary>
        /// Loads the solution file. The parameters after the path are what App passes when it
        /// opens a file from the command line; this engine has no use for them.
        /// </summary>
        public bool LoadSolution(string path, bool flag1 = false, object arg1 = null, object arg2 = null, bool flag2 = false, bool flag3 = false)
        {
            try
            {
                VmSolution.Load(path);
            }
            catch (VmException ex)
            {
                HikMessageBox.Show(AppLocalizationService.GetLang("打开方案失败"), ex.Message, MessageIcons.Error);
                return false;
            }
            AddRecentSolution(path);
            return true;
        }

        public bool SaveSolution()
        {
            return SaveSolution(null);
        }

        /// <summary>
        /// Saves to the solution's own path, or asks for one when it has none. After a successful
        /// save the given task is started.
        /// </summary>
        public bool SaveSolution(Task runAfterSave)
        {
            string path = VmSolution.Instance.SolutionPath;
            if (string.IsNullOrEmpty(path))
            {
                path = AskSavePath();
                if (path == null)
                {
                    return false;
                }
            }
            return SaveTo(path, runAfterSave);
        }

        public bool AnotherSaveSolution()
        {
            string path = AskSavePath();
            return path != null && SaveTo(path, null);
        }

        public static void RemoveRecentSolution(string path)
        {
            instance._recentlySolutions.RemoveAll(s => s.SolutionPath == path);
            instance.SaveRecentSolutions();
        }

        private bool SaveTo(string path, Task runAfterSave)
        {
            try
            {
                VmSolution.Instance.Save(path);
            }
            catch (VmException ex)
            {
                HikMessageBox.Show(AppLocalizationService.GetLang("保存方案失败"), ex.Message, MessageIcons.Error);
                return false;
            }
            AddRecentSolution(path);
            runAfterSave?.Start();
            return true;
        }

        // The dialog lives here alone, so the save itself runs where WPF is missing.
        private string AskSavePath()
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Solution Files (*.sol)|*.sol";
            return saveFileDialog.ShowDialog() == true ? saveFileDialog.FileName : null;
        }

        private void AddRecentSolution(string path)
        {
            _recentlySolutions.RemoveAll(s => s.SolutionPath == path);
            _recentlySolutions.Insert(0, NewRecentSolution(path));
            SaveRecentSolutions();
        }

        private void SaveRecentSolutions()
        {
            ConfigurationHelper.SaveConfig(RecentSolutionsKey, string.Join("|", _recentlySolutions.Select(s => s.SolutionPath)));
        }

        private static RecentSolution NewRecentSolution(string path)
        {
            return new RecentSolution { FileName = Path.GetFileName(path), SolutionPath = path };
        }
    }
}
