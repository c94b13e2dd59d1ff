/*
 * Holds the software-settings values for a settings view and moves them between the application
 * config, the vision SDK's auto-load-solution record and the Windows Task Scheduler.
 * LoadSoftWareInfo fills the properties from config and the SDK, and InitAccess builds the roles
 * the logged-in user may pick for auto-launch. SaveSoftWareInfo writes everything back, then
 * re-creates the logon task and pushes the auto-load record to the SDK. The static
 * SetAutoLaunchAccess runs separately after startup and reads the same stored role value to log a
 * user in, prompting for the admin code or exiting when the needed role code is absent. Most
 * setters notify only on a real change; SolPath and SolPassword notify on every assignment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Apps.Data;
using Apps.Localization;
using Apps.UIHelper.Extern;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using TaskScheduler;
using VisionMasterMain;
using VM.Controls;
using VM.PlatformSDKCS;
using VM.User;
using VM.Utility;

namespace VisionMaster.AppMainWindow
{
    /// <summary>
    /// 软件设置数据
    /// </summary>
    public class SoftWareData : NotifyPropertyChangedBaseNode
    {
        /// <summary>
        /// Setting this also sets IsStopRunBack to the opposite value, keeping the two inverse.
        /// They also start inverse, with the backing field true and IsStopRunBack false.
        /// </summary>
        public bool IsRunBackground
        {
            get
            {
                return _IsRunBackground;
            }
            set
            {

                if (_IsRunBackground != value)
                {
                    _IsRunBackground = value;
                    IsStopRunBack = !value;
                    OnPropertyChanged("IsRunBackground");
                }
            }
        }

        /// <summary>
        /// Inside this class it is written only by the IsRunBackground setter, and it raises no
        /// change notification of its own.
        /// </summary>
        public bool IsStopRunBack { get; set; }

        private bool _IsRunBackground = true;
        /// <summary>
        /// 开机自启动
        /// </summary>
        public bool AutoStartEnable
        {
            get
            {
                return _autoStartEnable;
            }
            set
            {

                if (_autoStartEnable != value)
                {
                    _autoStartEnable = value;
                    OnPropertyChanged("AutoStartEnable");
                }
            }
        }
        bool _autoStartEnable = false;
        /// <summary>
        /// 优先前端
        /// </summary>
        public bool IsFronted
        {
            get
            {
                return _isFrontend;
            }
            set
            {

                if (_isFrontend != value)
                {
                    _isFrontend = value;
                    OnPropertyChanged("IsFronted");
                }
            }
        }
        public bool IsMaximizedWhenFrontendIndependently
        {
            get
            {
                return _isMaximizedWhenFrontendIndependently;
            }

            set
            {
                if (_isMaximizedWhenFrontendIndependently != value)
                {
                    _isMaximizedWhenFrontendIndependently = value;
                    OnPropertyChanged("IsMaximizedWhenFrontendIndependently");
                }
            }
        }

        bool _isFrontend = true;
        bool _isMaximizedWhenFrontendIndependently = false;
        /// <summary>
        /// 自动加载
        /// </summary>
        public bool IsAutoLoad
        {
            get
            {
                return _isAutoLoad;
            }
            set
            {

                if (_isAutoLoad != value)
                {
                    _isAutoLoad = value;
                    OnPropertyChanged("IsAutoLoad");
                }
            }
        }
        bool _isAutoLoad = false;

        DelegateCommand _PathSelectCommand = null;
        /// <summary>
        /// The command is created on the first get and the same instance is returned afterwards.
        /// </summary>
        public ICommand PathSelectCommand
        {
            get
            {
                if (_PathSelectCommand == null)
                    _PathSelectCommand = new DelegateCommand(PathSelectCmdExecute);
                return _PathSelectCommand;
            }
        }

        string _solPath = "";
        /// <summary>
        /// Written to config as AutoLoadPath and, in SetAutoLoadSol, packed into a 780-byte UTF-8
        /// buffer for the SDK.
        /// </summary>
        public string SolPath
        {
            get
            {
                return _solPath;
            }
            set
            {
                _solPath = value;
                OnPropertyChanged("SolPath");
            }
        }

        string _solPassword = "";
        /// <summary>
        /// Written to config as AutoLoadSolPassword and packed into a 32-byte UTF-8 buffer for the
        /// SDK in SetAutoLoadSol.
        /// </summary>
        public string SolPassword
        {
            get
            {
                return _solPassword;
            }
            set
            {
                _solPassword = value;
                OnPropertyChanged("SolPassword");
            }
        }

        /// <summary>
        /// The dialog is limited to .sol files and starts in the directory remembered under the INI
        /// key OpenSol. Confirming sets SolPath and, if the file exists, stores its directory back
        /// under the same key so the next browse starts there. Cancelling leaves SolPath unchanged.
        /// </summary>
        void PathSelectCmdExecute()
        {

            OpenFileDialog Dlg = new OpenFileDialog();
            Dlg.Filter = "Solution Files (*.sol)|*.sol";
            string openSol = ConfigurationHelper.INIGetStringValue("OpenSol");
            UIHelper.CheckInitDirectory(Dlg, openSol);
            if (Dlg.ShowDialog() == true)
            {
                SolPath = Dlg.FileName;
                if (File.Exists(SolPath))
                    ConfigurationHelper.INISetStringValue("OpenSol", Path.GetDirectoryName(SolPath));
            }
        }

        /// <summary>
        /// 0 单次   1  连续
        /// </summary>
        public int RunState
        {
            // Maps to the SDK execute status: 1 is sent as 2 and 0 as 0. When read back, only
            // status 2 becomes 1; any other status becomes 0.
            get { return _runState; }
            set
            {
                if (_runState != value)
                {
                    _runState = value;
                    OnPropertyChanged("RunState");
                }
            }
        }
        int _runState = 0;

        public int LoadAccessIndex
        {
            get { return _loadAccessIndex; }
            set
            {
                if (_loadAccessIndex != value)
                {
                    _loadAccessIndex = value;
                    OnPropertyChanged("LoadAccessIndex");
                }
            }
        }
        int _loadAccessIndex = 0;

        /// <summary>
        /// Seconds before launch after logon. It is truncated to int for the task trigger, so 2.7
        /// becomes 2 and yields "PT2S".
        /// </summary>
        public double DelayTime
        {
            get => _delayTime;
            set
            {
                if (_delayTime != value)
                {
                    _delayTime = value;
                    OnPropertyChanged("DelayTime");
                }
            }
        }
        double _delayTime = 0;

        /// <summary>
        /// Keys are untranslated role names and values are the strings stored under the config key
        /// AutoLaunchAccess. LoadSoftWareInfo and SetAutoLaunchAccess look up by value to get the
        /// key. SaveSoftWareInfo looks up by localized key to get the value.
        /// </summary>
        public static Dictionary<string, string> accessMap = new Dictionary<string, string>()
        {
            { "管理员","ef84e765e027ce1984c2be0aabaea66afb9e66eb" },
            { "操作员","0c7c09a07e129b8bb76dc7547589c875ced22804" },
            { "技术员","1c6e56e9e2c157e9650a92509aaf3ba7c4cf750b"}
        };
        private IList _accessItems;
        /// <summary>
        /// The getter lazily creates an empty List&lt;string&gt; so InitAccess can Clear and Add
        /// without a null check. That creation raises no change notification.
        /// </summary>
        public IList AccessItems
        {
            get
            {
                if (_accessItems == null)
                {
                    _accessItems = new List<string>();
                }
                return _accessItems;
            }
            set
            {
                if (value != _accessItems)
                {
                    _accessItems = value;
                    OnPropertyChanged("AccessItems");
                }
            }
        }

        /// <summary>
        /// Holds the localized role name as listed in AccessItems, not the accessMap key;
        /// SaveSoftWareInfo translates it back.
        /// </summary>
        public string SelectedAccessValue
        {
            get { return _selectedAccessValue; }
            set
            {
                if (_selectedAccessValue != value)
                {
                    _selectedAccessValue = value;
                    OnPropertyChanged("SelectedAccessValue");
                }
            }
        }
        string _selectedAccessValue = "";

        public bool FrontendVisible
        {
            get => _frontendVisible;
            set
            {
                if (_frontendVisible != value)
                {
                    _frontendVisible = value;
                    OnPropertyChanged("FrontendVisible");
                }
            }
        }
        bool _frontendVisible;

        /// <summary>
        /// Localized once at construction and rebuilt in LoadSoftWareInfo. The first entry is the
        /// non-continuous option, matching RunState 0.
        /// </summary>
        private List<string> runStateOptions = new List<string>()
        {
            AppLocalizationService.GetLang("非连续执行"),
            AppLocalizationService.GetLang("Lang_MutiRun")
        };
        public List<string> RunStateOptions => runStateOptions;


        /// <summary>
        /// 初始化权限
        /// </summary>
        public void InitAccess()
        {
            // The list is rebuilt from scratch on each call. An Admin gets Admin, plus Tech and
            // Operator only when those codes exist. A Tech gets Tech, plus Operator when that code
            // exists. Any other login leaves the list empty.
            AccessItems.Clear();
            AccessUser access = CodeManager.GetInstance().GetLoginUser();           
            if (access == AccessUser.Admin)
            {
                AccessItems.Add(AppLocalizationService.GetLang("管理员"));
                bool result = false;
                string code = "";
                CodeManager.GetInstance().GetTechCode(ref result, ref code);
                if (result)
                {
                    AccessItems.Add(AppLocalizationService.GetLang("技术员"));
                }
                // The flag is reset so a true left by GetTechCode cannot make the operator check
                // pass on its own.
                result = false;
                CodeManager.GetInstance().GetOperatorCode(ref result, ref code);
                if (result)
                {
                    AccessItems.Add(AppLocalizationService.GetLang("操作员"));
                }
            }
            else if (access == AccessUser.Tech)
            {
                AccessItems.Add(AppLocalizationService.GetLang("技术员"));
                bool result = false;
                string code = "";
                CodeManager.GetInstance().GetOperatorCode(ref result, ref code);
                if (result)
                {
                    AccessItems.Add(AppLocalizationService.GetLang("操作员"));
                }
            }
        }

        public void LoadSoftWareInfo()
        {          
            // AccessItems is rebuilt before SelectedAccessValue is set below, so the selection
            // refers to the current list.
            this.InitAccess();
            this.AutoStartEnable = Convert.ToBoolean(ConfigurationHelper.GetConfig("IsAutoLaunch"));
            this.DelayTime = Convert.ToDouble(ConfigurationHelper.GetConfig("AutoLaunchDelayTime"));
            this.IsFronted = Convert.ToBoolean(ConfigurationHelper.GetConfig("FrontendFirst"));
            // Unlike the Convert calls, bool.Parse throws on null and accepts only "True" or
            // "False", ignoring case.
            this.IsMaximizedWhenFrontendIndependently = bool.Parse(ConfigurationHelper.GetConfig("IsMaximizedWhenFrontendIndependently"));           

            string autoLaunchAccess = ConfigurationHelper.GetConfig("AutoLaunchAccess");
            if (!string.IsNullOrEmpty(autoLaunchAccess))
            {
                // If no accessMap value matches, FirstOrDefault returns a default pair whose Key
                // is null.
                this.SelectedAccessValue = AppLocalizationService.GetLang(accessMap.FirstOrDefault(q => q.Value == autoLaunchAccess).Key);
            }

            // IsAutoLoad, RunState, SolPassword and SolPath come from the SDK record here, not
            // from the config keys that SaveSoftWareInfo also writes.
            this.GetAutoLoadSolState();
            // Stored as "1" or "0"; any other integer reads as false, and a null value converts to
            // 0.
            this.IsRunBackground = Convert.ToInt32(ConfigurationHelper.GetConfig("IsRunBackground")) == 1;
            runStateOptions = new List<string>()
            {
                AppLocalizationService.GetLang("非连续执行"),
                AppLocalizationService.GetLang("Lang_MutiRun")
            };
        }

        /// <summary>
        /// 软件启动后开始设置登录权限
        /// </summary>
        public static void SetAutoLaunchAccess()
        {
            try
            {
                // Any exception in this block, including from the SDK query, is caught below and
                // only its message is logged. The login is then left unchanged.
                ImvsSdkDefine.IMVS_AUTO_LOAD_SOLUTION_INFO info = ServerSDKManager.serverSDKManager.mVmInterfaceManager.GetAutoLoadSolution().Value;
                bool isAuto = info.nIfAutoLoad == 1;
                string autoLaunchAccess = ConfigurationHelper.GetConfig("AutoLaunchAccess");
                string selectedAccess = accessMap.FirstOrDefault(q => q.Value == autoLaunchAccess).Key;
                // With no stored value, or one matching no accessMap entry, nothing changes.
                if (string.IsNullOrWhiteSpace(selectedAccess))
                    return;

                bool result = false;
                string code = "";
                // The stored role is applied only when the SDK's auto-load flag is 1.
                if (isAuto)
                {
                    // Proceeds only when the current login user differs from the enum's default
                    // value.
                    if (CodeManager.GetInstance().GetLoginUser() != default(AccessUser))
                    {
                        switch (selectedAccess)
                        {
                            // If an operator code exists, the user is logged in as Operator.
                            // Otherwise the admin code is fetched into the check dialog:
                            // confirming logs in as Admin, and cancelling ends the process with
                            // exit code 0.
                            case "操作员":
                                CodeManager.GetInstance().GetOperatorCode(ref result, ref code);
                                if (result)
                                {
                                    AccessManagerHelper.SetLoginUser(AccessUser.Operator, true);
                                }
                                else
                                {
                                    CodeManager.GetInstance().GetAdminCode(ref result, ref code);
                                    AccesssCodeCheck window = new AccesssCodeCheck
                                    {
                                        AccessAdministatorCode = code,
                                    };
                                    window.ShowInfoTips();
                                    if (window.ShowDialog() == true)
                                    {
                                        AccessManagerHelper.SetLoginUser(AccessUser.Admin, true);
                                    }
                                    else
                                    {
                                        //退出软件
                                        Environment.Exit(0);
                                    }
                                }
                                break;
                            // Admin is applied directly, with no code lookup or dialog.
                            case "管理员":
                                AccessManagerHelper.SetLoginUser(AccessUser.Admin, true);
                                break;
                            // Same flow as the operator case, but checking for a tech code before
                            // falling back to the admin-code dialog.
                            case "技术员":
                                CodeManager.GetInstance().GetTechCode(ref result, ref code);
                                if (result)
                                {
                                    AccessManagerHelper.SetLoginUser(AccessUser.Tech, true);
                                }
                                else
                                {
                                    CodeManager.GetInstance().GetAdminCode(ref result, ref code);
                                    AccesssCodeCheck window = new AccesssCodeCheck
                                    {
                                        AccessAdministatorCode = code,
                                    };
                                    window.ShowInfoTips();
                                    if (window.ShowDialog() == true)
                                    {
                                        AccessManagerHelper.SetLoginUser(AccessUser.Admin, true);
                                    }
                                    else
                                    {
                                        //退出软件
                                        Environment.Exit(0);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Apps.Log.LogHelper.Error("SetAutoLaunchAccess: " + ex.Message);
            }
        }


        /// <summary>
        /// 保存软件配置选项
        /// </summary>
        public void SaveSoftWareInfo()
        {
            // bool.ToString writes "True" or "False", which Convert.ToBoolean and bool.Parse read
            // back in LoadSoftWareInfo.
            ConfigurationHelper.SaveConfig("IsAutoLaunch", AutoStartEnable.ToString());
            ConfigurationHelper.SaveConfig("AutoLaunchDelayTime",DelayTime.ToString());
            ConfigurationHelper.SaveConfig("FrontendFirst", IsFronted.ToString());
            ConfigurationHelper.SaveConfig("IsMaximizedWhenFrontendIndependently", IsMaximizedWhenFrontendIndependently.ToString());
           
           
            ConfigurationHelper.SaveConfig("IsAutoLoadPath", IsAutoLoad.ToString());
            ConfigurationHelper.SaveConfig("AutoLoadPath", SolPath.ToString());
            ConfigurationHelper.SaveConfig("AutoLoadSolPassword", SolPassword.ToString());

            // This finds the entry whose localized key equals SelectedAccessValue. With no match,
            // Value is null and null is saved.
            string key = accessMap.FirstOrDefault(q => AppLocalizationService.GetLang(q.Key) == SelectedAccessValue).Value;
            ConfigurationHelper.SaveConfig("AutoLaunchAccess", key);
            // The run state is saved as localized text, not as the RunState number.
            ConfigurationHelper.SaveConfig("AutoLaunchRunState", RunState == 1 ?AppLocalizationService.GetLang("Lang_MutiRun"):AppLocalizationService.GetLang("非连续运行"));

            // The "1" or "0" form matches the Convert.ToInt32(...) == 1 check in LoadSoftWareInfo.
            ConfigurationHelper.SaveConfig("IsRunBackground", IsRunBackground ? "1" : "0");

            // The scheduled task and SDK record are updated only after all config writes.
            // Exceptions from SetAutoLoadSol are not caught here.
            this.SetAutoLaunch(AutoStartEnable, (int)DelayTime);
            this.SetAutoLoadSol();
        }

        /// <summary>
        /// The same name is used for deletion and registration, so each save leaves at most one
        /// task with this name in the root folder.
        /// </summary>
        private string AUTOSTARTTASK = "VisionMasterAutoStart";

        /// <summary>
        /// 获取是否自动加载解决方案及状态
        /// </summary>
        private int GetAutoLoadSolState()
        {

            // The SDK byte fields are decoded as UTF-8. The constant 0 return value is ignored by
            // LoadSoftWareInfo.
            ImvsSdkDefine.IMVS_AUTO_LOAD_SOLUTION_INFO info = ServerSDKManager.serverSDKManager.mVmInterfaceManager.GetAutoLoadSolution().Value;
            IsAutoLoad = info.nIfAutoLoad == 1;
            RefreshAccessVisible();
            RunState = (info.nExecuteStatus == 2 ? 1 : 0);
            this.SolPassword = StringUtil.UTF8GetString(info.strPassWord);
            this.SolPath = StringUtil.UTF8GetString(info.strSolutionPath);
            return 0;
        }
        private void RefreshAccessVisible()
        {
        }
        /// <summary>
        /// 设置自动加载解决方案
        /// </summary>
        private void SetAutoLoadSol()
        {
            // A fresh record is built from the current properties, so every field is sent to the
            // SDK and none keeps its previous SDK value.
            ImvsSdkDefine.IMVS_AUTO_LOAD_SOLUTION_INFO info = new ImvsSdkDefine.IMVS_AUTO_LOAD_SOLUTION_INFO();
            info.nIfAutoLoad = (uint)(IsAutoLoad ? 1 : 0);
            info.nExecuteStatus = (uint)(RunState == 1 ? 2 : 0);
            info.strPassWord = StringUtil.UTF8GetFixLenBytes(SolPassword, 32);
            info.strSolutionPath = StringUtil.UTF8GetFixLenBytes(SolPath, 780);
            ServerSDKManager.serverSDKManager.mVmInterfaceManager.SetAutoLoadSolution(info);
        }

        /// <summary>
        /// 设置开机自动启动
        /// </summary>
        /// <param name="bIsAutoLaunch"></param>
        /// <param name="nDelayTime"></param>
        private void SetAutoLaunch(bool? bIsAutoLaunch, int nDelayTime)
        {
            // Connect with all-null arguments uses the local machine and the current user's
            // credentials.
            TaskSchedulerClass scheduler = new TaskSchedulerClass();
            scheduler.Connect(null, null, null, null);
            ITaskFolder folder = scheduler.GetFolder(@"\");
            try
            {
                // This repeats until no task with the name remains in the root folder. A failure
                // shows a message box, but registration below still runs.
                while (folder.GetTasks(0).Cast<IRegisteredTask>().Any(p => p.Name == AUTOSTARTTASK))
                {
                    folder.DeleteTask(AUTOSTARTTASK, 0);
                }
            }
            catch (Exception ex)
            {
                HikMessageBox.Show(ex.Message, MessageIcons.Error);
            }
            // Only true registers a new task; false or null leave the old task deleted.
            if (bIsAutoLaunch == true)
            {
                TaskSchedulerClass scheduler1 = new TaskSchedulerClass();
                scheduler1.Connect(null, null, null, null);
                ITaskFolder folder1 = scheduler1.GetFolder(@"\");
                ITaskDefinition task = scheduler1.NewTask(0);
                task.RegistrationInfo.Author = "VisionMaster";
                task.RegistrationInfo.Description = AppLocalizationService.GetLang("Lang_Startuptask");
                ILogonTrigger logonTrigger = task.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON) as ILogonTrigger;
                // Builds an ISO 8601 duration, so 5 becomes "PT5S".
                logonTrigger.Delay = "PT" + nDelayTime.ToString() + "S";
                task.Principal.RunLevel = _TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;
                try
                {
                    IExecAction action = task.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC) as IExecAction;
                    // The task starts the current executable with the present working directory,
                    // as captured at save time.
                    action.Path = System.Windows.Forms.Application.ExecutablePath;
                    action.WorkingDirectory = Environment.CurrentDirectory;
                    // "PT0S" removes the run-time limit. The battery and idle conditions are
                    // cleared so the task starts regardless of power or idle state.
                    task.Settings.ExecutionTimeLimit = "PT0S";
                    task.Settings.DisallowStartIfOnBatteries = false;
                    task.Settings.RunOnlyIfIdle = false;
                    // TASK_CREATE registers a new definition. The interactive-token logon type
                    // runs it in the logged-on user's session. Registration errors are shown in a
                    // message box.
                    folder1.RegisterTaskDefinition(AUTOSTARTTASK, task,
                                            (int)_TASK_CREATION.TASK_CREATE, null, null, _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN, "");
                }
                catch (Exception ex)
                {
                    HikMessageBox.Show(ex.Message, MessageIcons.Error);
                }
            }
        }
    }
}
