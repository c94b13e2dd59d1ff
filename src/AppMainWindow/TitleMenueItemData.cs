/*
 * Backs the entries of the main window's title menu: each instance holds the display data for one
 * entry and, when clicked, runs the public parameterless method of this class named in methodName,
 * found by reflection. The same reflection route rebuilds submenu lists on demand
 * (dynamicGetItemsMethodName) and fills a lazily loaded object for custom item templates
 * (getCustomItemDataContextMethodName). The action methods create, open, save and import
 * solutions, open global configuration dialogs whose modules are built from their assemblies on
 * first use, switch language, drive undo and redo, and start single or continuous runs. The open
 * global dialogs live in static fields shared by every entry, so ResetResource can close them when
 * a new solution is created. GetToolFunctionSources publishes a set of these actions under named
 * entries, and it calls Init first to bind the shared run commands and login delegates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Apps.Data;
using Apps.ErrorCode;
using Apps.Localization;
using Apps.Log;
using Frontend.Base;
using Frontend.Base.Interface;
using FrontendUI.WPF;
using GlobalScriptUI;
using Microsoft.CSharp.RuntimeBinder;
using Mvvm.Commands;
using Newtonsoft.Json;
using VM.CalibGuide;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using VM.User;
using VM.UnRedo;
using VM.Utility;
using VisionMaster.Project;
using VisionMasterMain;
using VisionMasterMain.AppMainWindow;
using VMControls.Interface;
using VMControls.WPF;
using VMControls.WPF.DataForUI;
using VMControls.WPF.GlobalUI;
using VisionMasterMain.Global;
using Apps.UIHelper.Extern;
using AccessUser = VM.User.AccessUser;
using DelegateCommand = VM.Utility.DelegateCommand;
using Apps.XmlUI;

namespace VisionMaster.AppMainWindow
{
    /// <summary>
    /// One instance per title-menu entry. The public fields hold its configuration, and the
    /// read-only properties below expose them for binding. The static members are shared by every
    /// entry, so a dialog opened from one entry can be reached by ResetResource and by the global
    /// script report handler.
    /// </summary>
    public class TitleMenueItemData : ItemData
    {
        /// <summary>
        /// Module ID that CommSet looks for in VmSolution.Instance.Modules, both before and after
        /// it creates the module from its assembly.
        /// </summary>
        private const int CommunicationMgrID = 11000;
        public string customItemTemplateName;
        /// <summary>
        /// Name of a public parameterless method of this class. CustomItemData invokes it by
        /// reflection when read while empty, and that method is expected to assign CustomItemData
        /// itself.
        /// </summary>
        public string getCustomItemDataContextMethodName;

        /// <summary>
        /// Filled lazily by the method named in getCustomItemDataContextMethodName.
        /// Instance_InstanceChanged sets it back to null when the solution instance changes, so the
        /// next read calls that method again.
        /// </summary>
        private object customItemData;

        public bool isShowSeparator = false;
        public string imageEnablePath;
        public string imageDisablePath;
        public bool isShowExternal = false;
        public bool isEnableByRun = false;
        public GroupItemInfo toolGroupItemInfo;

        /// <summary>
        /// When set, Items ignores the stored list and rebuilds it on every read by invoking this
        /// method; GetRecentlySolutions has the required shape.
        /// </summary>
        public string dynamicGetItemsMethodName;

        public override System.Collections.IList Items
        {
            get
            {
                // Without a method name, the list stored on the base item is returned unchanged.
                if (string.IsNullOrEmpty(dynamicGetItemsMethodName))
                    return items;

                Type t = this.GetType();
                try
                {
                    // GetMethod finds public static and public instance methods alike, so a static
                    // builder such as GetRecentlySolutions works; Invoke ignores the target object
                    // for a static method.
                    var m = t.GetMethod(dynamicGetItemsMethodName);

                    // The result replaces the stored list on every read. A method that returns
                    // anything other than a List<ItemData> leaves items null.
                    items = m.Invoke(this, null) as List<ItemData>;
                    return items;
                }
                catch (Exception ex)
                {
                    // A failure during lookup or invocation yields null for this read, and the
                    // stored list is left as it was.
                    return null;
                }
            }
        }

        public string CustomItemTemplateName
        {
            get { return customItemTemplateName; }
        }

        private string GetCustomItemDataContextMethodName
        {
            get { return getCustomItemDataContextMethodName; }
        }

        public object CustomItemData
        {
            get
            {
                // While the value stays null, every read calls the fill method again, so a fill
                // method that assigns nothing is retried on each binding update.
                if (customItemData == null)
                {
                    ExcuteMethodByName(getCustomItemDataContextMethodName);
                }

                return customItemData;
            }
            set
            {
                // Only a different reference raises PropertyChanged, so re-assigning the same
                // singleton on a repeated fill does not refresh the binding.
                if (customItemData != value)
                {
                    customItemData = value;
                    OnPropertyChanged(nameof(CustomItemData));
                }
            }
        }

        private object runData = null;

        /// <summary>
        /// GetUnRedoStack, GetMainData and GetSolution are fill methods for CustomItemData, picked
        /// by name through getCustomItemDataContextMethodName.
        /// </summary>
        public void GetUnRedoStack()
        {
            CustomItemData = UnRedoHelp.Instance;
        }

        public void GetMainData()
        {
            CustomItemData = Program.MainData;
        }

        public void GetSolution()
        {
            CustomItemData = VmSolution.Instance;
            // Removing the handler before adding it keeps a single subscription however often this
            // fill method runs, for example after every InstanceChanged reset.
            VmSolution.InstanceChanged -= Instance_InstanceChanged;
            VmSolution.InstanceChanged += Instance_InstanceChanged;
        }

        /// <summary>
        /// Clears both values rather than assigning the new instance. The next read of
        /// CustomItemData calls its fill method again, and the next read of RunData takes
        /// VmSolution.Instance afresh.
        /// </summary>
        private void Instance_InstanceChanged(object sender, EventArgs e)
        {
            CustomItemData = null;
            // Through the RunData setter this also removes the handler when isEnableByRun is true;
            // when it is false, the setter ignores the assignment.
            RunData = null;
        }

        public bool IsEnableByRun
        {
            get
            {
                return isEnableByRun;
            }
        }

        /// <summary>
        /// Stays null for entries without isEnableByRun, because both the getter and the setter act
        /// only when that flag is true.
        /// </summary>
        public object RunData
        {
            get
            {
                if (runData == null && IsEnableByRun)
                {
                    runData = VmSolution.Instance;
                    // Subscribes so that a solution switch resets the value; assigning null
                    // through the setter removes the handler again.
                    VmSolution.InstanceChanged += Instance_InstanceChanged;
                }

                return runData;
            }
            set
            {
                if (runData != value && IsEnableByRun)
                {
                    runData = value;
                    if (runData == null)
                    {
                        VmSolution.InstanceChanged -= Instance_InstanceChanged;
                    }
                    OnPropertyChanged(nameof(RunData));
                }
            }
        }
        public bool isDisplayInMenu = true;
        public bool IsDisplayInMenu
        {
            get { return isDisplayInMenu; }
            set
            {
                if (isDisplayInMenu != value)
                {
                    isDisplayInMenu = value;
                    OnPropertyChanged(nameof(IsDisplayInMenu));
                }
            }
        }

        public bool IsShowSeparator
        {
            get { return isShowSeparator; }
            set
            {
                if (isShowSeparator != value)
                {
                    isShowSeparator = value;
                    OnPropertyChanged(nameof(IsShowSeparator));
                }
            }
        }

        public string ImageEnablePath
        {
            get
            {
                return "pack://SiteOfOrigin:,,,/" + imageEnablePath;
            }
        }

        /// <summary>
        /// Built the same way as ImageEnablePath, from imageDisablePath.
        /// </summary>
        public string ImageDisablePath
        {
            get
            {
                return "pack://SiteOfOrigin:,,,/" + imageDisablePath;
            }
        }

        public bool IsShowExternal
        {
            get { return isShowExternal; }
        }

        public GroupItemInfo ToolGroupItemInfo
        {
            get { return toolGroupItemInfo; }
        }

        public string DynamicGetItemsMethodName
        {
            get { return dynamicGetItemsMethodName; }
        }

        private Mvvm.Commands.DelegateCommand itemClickCommand = null;

        /// <summary>
        /// Set only by GetRecentlySolutions, together with toolTip; in that case toolTip holds the
        /// full solution path that OpenRecentlySolution loads.
        /// </summary>
        private bool isSolutionPath;
        public bool IsSolutionPath => isSolutionPath;
        private string toolTip;
        public string ToolTip => toolTip;
        /// <summary>
        /// Name of the public parameterless method that a click runs through ExcuteMethodByName.
        /// </summary>
        public string methodName;

        public string MethodName
        {
            get
            {
                return methodName;
            }
        }

        public ICommand ItemClickCommand
        {
            // Created on the first read and then reused, so every binding shares one command
            // object.
            get => itemClickCommand ?? (itemClickCommand = new Mvvm.Commands.DelegateCommand(ItemClickCommandExecute));
        }

        private void ItemClickCommandExecute()
        {
            // A disabled entry does nothing when the command fires, and an entry without
            // methodName does nothing on click.
            if (IsEnabled)
            {
                if (MethodName != null)
                {
                    ExcuteMethodByName(MethodName);
                }
            }
        }

        /// <summary>
        /// The named method must be public, take no parameters and be declared on this runtime
        /// type. GetMethod with one name also throws on overloads. Every failure, including a null
        /// or unknown name or an exception from the method, is caught and logged, so a bad name in
        /// the menu data does nothing else.
        /// </summary>
        protected void ExcuteMethodByName(string methodName)
        {
            Type t = this.GetType();
            try
            {
                var m = t.GetMethod(methodName);
                m.Invoke(this, null);
            }
            catch (Exception ex)
            {
                // Invoke wraps an exception thrown by the called method in a
                // TargetInvocationException, so the inner message is logged when there is one.
                LogHelper.Error("ExcuteMethodByName " + methodName + ": " + (ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Language code last chosen through ChSet or EnSet. It is empty until then, and in that
        /// case CommSet asks the localization service for the current language.
        /// </summary>
        static string langcur = "";
        /// <summary>
        /// These dialogs are kept in static fields shared by every menu entry, so ResetResource and
        /// the script report handler can reach whichever instance is open.
        /// </summary>
        static GlobalVariableDialog globalVariableDialog = null;
        static GlobalScriptUI.MainWindow globalScriptWindow = null;
        static GloablTriggleConfigUI globalTriggerDialog = null;

        /// <summary>
        /// Method name placed in each recent-solution entry. It has to match OpenRecentlySolution,
        /// which a click reaches by reflection.
        /// </summary>
        private const string OpenSolutionMethodName = "OpenRecentlySolution";

        /// <summary>
        /// Every construction registers the three handlers again, including the construction of
        /// each entry built by GetRecentlySolutions.
        /// </summary>
        public TitleMenueItemData()
        {
            FunctionManager.Register("GlobalLightSet", LightSet);
            FunctionManager.Register("GlobalCameraSet", CameraSet);
            FunctionManager.Register("SigRun", SigRun);
        }

        //新建方案
        public void CreateNewSolution()
        {
            // Refuses to start while another create, a save or a load is running. IsCreating is
            // set right after this check and has to be cleared on every exit path below.
            if (ProjectManager.GetInstance().IsCreating || VmSolution.Instance.IsSaving || VmSolution.IsLoading)
                return;
            ProjectManager.GetInstance().IsCreating = true;
            LogHelper.Info("CreateNewSolution start.");
            // The task is built but not started, so it can either be started at the end of this
            // method or handed to the save routine when the user chooses to save first.
            var task = new Task(() =>
            {
                try
                {
                    // Closes the communication channel only if CommSet has already fetched its
                    // data. IsGet is cleared so that the next CommSet fetches again for the new
                    // solution.
                    if (GlobalCommunicationMgr.Instance.IsGet)
                    {
                        GlobalCommunicationMgr.Instance.CloseComm();
                        GlobalCommunicationMgr.Instance.IsGet = false;

                    }

                    // The front-end window belongs to the UI thread, so it is asked and reloaded there.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Init runs before the visibility test, and a visible front-end window is
                        // reloaded for the new solution.
                        FrontendUI.WPF.FrontendWindowInstanceHelper.Init();

                        if (FrontendWindowInstanceHelper.GetFrontendWindow() is { Visibility: Visibility.Visible })
                        {
                            FrontendWindowInstanceHelper.GetFrontendWindow().ReLoad();
                        }
                    });
                    // 现场全局 类处理
                    ResetResource();
                    // ResetResource only queues its work with BeginInvoke, so the dialogs close on
                    // the UI thread independently of this call rather than strictly before it.
                    ProjectManager.GetInstance().CreateNewSolution();

                    ServerSDKManager.serverSDKManager.mSolutionManager.StartGlobalScript();
                    // IsCreating is cleared here only after the global script has restarted; if
                    // any earlier step throws, the catch clears it instead.
                    ProjectManager.GetInstance().IsCreating = false;

                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        UILogManager.logCreate("信息", Apps.Localization.AppLocalizationService.GetLang("新建方案"), false);
                    });

                    LogHelper.Info("CreateNewSolution end.");
                }
                catch (Exception ex)
                {
                    ProjectManager.GetInstance().IsCreating = false;
                    LogHelper.Error($"CreateNewSolution error: {ex.Message}\r\n{ex.StackTrace}");
                }
            });

            // The save prompt appears only when the current solution has modules and the project
            // manager asks for the notice; otherwise the task starts directly.
            if (VmSolution.Instance.Modules.Count > 0)
            {
                if (ProjectManager.GetInstance().NeedShowSaveNotice)
                {
                    switch (DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("Lang_SolSave"), Apps.Localization.AppLocalizationService.GetLang("Lang_SolCurSave"), MessageButtons.YesNoCancel, MessageIcons.Question))
                    {
                        case DialogResult.Yes:
                            LogHelper.Info("CreateNewSolution SaveSolution.");
                            // On Yes, the task goes to SaveSolution and this method does not start
                            // it on that path. IsCreating is cleared here only when the save
                            // reports failure.
                            if (!ProjectManager.GetInstance().SaveSolution(task))
                            {
                                ProjectManager.GetInstance().IsCreating = false;
                            }

                            return;

                        // No discards the current solution and falls through to task.Start.
                        case DialogResult.No:
                            break;

                        // Cancel, or closing the prompt, abandons the creation and releases the
                        // IsCreating guard.
                        default:
                            ProjectManager.GetInstance().IsCreating = false;
                            return;
                    }
                }
            }

            task.Start();
        }

        public static void ResetResource()
        {
            // The work is queued on the UI thread because the dialogs are windows; with no current
            // Application, nothing is queued. Each static field is nulled after closing, so the
            // next request builds a new dialog.
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                
                if (globalCommunication != null)
                {
                    globalCommunication.Close();
                    globalCommunication = null;
                }


                GlobalCameraManager.Instance.CloseCamera();

                if (globalTriggerDialog != null)
                {
                    globalTriggerDialog.Close();

                    globalTriggerDialog = null;
                }

                if (globalScriptWindow != null)
                {
                    globalScriptWindow.Close();

                    globalScriptWindow = null;
                }

                if (globalVariableDialog != null)
                {
                    globalVariableDialog.Close();
                    globalVariableDialog = null;
                }
            }));
        }

        //打开方案
        public static void OpenSolution()
        {
            // Uses the same busy guard as CreateNewSolution. Continuous running is switched off
            // before the load dialog opens.
            if (ProjectManager.GetInstance().IsCreating || VmSolution.Instance.IsSaving || VmSolution.IsLoading)

                return;
            StopRun();
            LogHelper.Info("OpenSolution");
            ProjectManager.GetInstance().LoadSolution();
        }
        /// <summary>
        /// Click target for recent-solution entries. ToolTip holds the path that
        /// GetRecentlySolutions stored, so a click goes through ExcuteMethodByName to here and then
        /// to OpenRecentSolution.
        /// </summary>
        public void OpenRecentlySolution()
        {
            OpenRecentSolution(ToolTip);
        }
        /// <summary>
        /// Returns false without loading while busy; otherwise it stops continuous running and
        /// returns what LoadSolution(path) reports. It is also published as a Func&lt;string,
        /// bool&gt; in GetToolFunctionSources.
        /// </summary>
        private static bool OpenRecentSolution(string path)
        {
            if (ProjectManager.GetInstance().IsCreating || VmSolution.Instance.IsSaving || VmSolution.IsLoading)
                return false;

            StopRun();
            LogHelper.Info($"OpenRecentSolution path: {path}");
            return ProjectManager.GetInstance().LoadSolution(path);
        }

        /// <summary>
        /// Builder meant for dynamicGetItemsMethodName. Each recent solution becomes an entry named
        /// by its file name whose click runs OpenRecentlySolution. For example, FileName "a.sol"
        /// with SolutionPath "C:\work\a.sol" gives an entry shown as a.sol that loads
        /// C:\work\a.sol.
        /// </summary>
        public static List<ItemData> GetRecentlySolutions()
        {
            return ProjectManager.GetInstance().RecentlySolutions
                  .Select(p => new TitleMenueItemData { name = p.FileName, methodName = OpenSolutionMethodName, isSolutionPath = true, toolTip = p.SolutionPath })
                  .OfType<ItemData>().ToList();
        }

        /// <summary>
        /// 刷新最近方案列表
        /// </summary>
        public void RefreshRecentSolution()
        {
            // Raising the change for Items makes the bound menu read Items again, which rebuilds
            // the recent list when Items is backed by a dynamic method.
            this.OnPropertyChanged(nameof(Items));
        }

        //打开样例方案
        public void OpenSamples()
        {
            if (ProjectManager.GetInstance().IsCreating || VmSolution.Instance.IsSaving || VmSolution.IsLoading)
                return;
            LogHelper.Info("OpenSamples");
            string path;
            // The guide helper returns the chosen path through its out parameter. A load happens
            // only if that file exists, so a cancelled choice loads nothing, and the global script
            // window is hidden in either case.
            GuideHelper.OpenSolution(true, out path);
            
            if (File.Exists(path))
            {
                LoadSolution(path);
            }
            CloseGlobalScriptWindow();
        }
        /// <summary>
        /// Loads without the busy guard, after switching off continuous running.
        /// </summary>
        public static void LoadSolution(string path)
        {
            StopRun();
            LogHelper.Info("OpenSolution");
            ProjectManager.GetInstance().LoadSolution(path);
        }
        //保存方案
        public void SaveSolution()
        {
            if (ProjectManager.GetInstance().IsCreating || VmSolution.Instance.IsSaving || VmSolution.IsLoading)
                return;
            LogHelper.Info("SaveSolution");
            // The communication manager's parameter-change flags are reset only after a successful
            // save, so a failed save leaves them set.
            if (ProjectManager.GetInstance().SaveSolution())
            {
                GlobalCommunicationMgr.Instance.ResetParamStateFlag();
            }
        }

        //方案另存为
        public void SaveAsSolution()
        {
            if (ProjectManager.GetInstance().IsCreating || VmSolution.Instance.IsSaving || VmSolution.IsLoading)
                return;
            LogHelper.Info("SaveAsSolution");
            // Same rule as SaveSolution: the change flags are reset only when Save As succeeds.
            if (ProjectManager.GetInstance().AnotherSaveSolution())
            {
                GlobalCommunicationMgr.Instance.ResetParamStateFlag();
            }
        }

        //导入流程
        public void ImportProcess()
        {
            if (ProjectManager.GetInstance().IsCreating || VmSolution.Instance.IsSaving || VmSolution.IsLoading)
                return;

            // The undo operation is recorded before the import; if no file results,
            // DeleteEmptyOperation removes it again.
            UnRedoHelp.Instance.AddOperation(UnRedoUserOperation.OperationType.ImportProcedure, "");
            // The starting folder comes from the INI key "OpenProcess", and after a successful
            // import that key is updated to the imported file's folder.
            string procFileName = ConfigurationHelper.INIGetStringValue("OpenProcess", null);
            bool isIgnoreGlobalModule = VmSolution.Instance.IsIgnoreGlobalModule;
            LogHelper.Info($"Import procedure start by File Order");
            string file = VmProcedure.AsynImportFile(null, null, null, isIgnoreGlobalModule, procFileName, 0, !isIgnoreGlobalModule);
            // After the import, the communication cache is cleared and IsGet is reset, so the next
            // CommSet fetches its data again.
            GlobalCommunicationMgr.Instance.ClearAll();
            GlobalCommunicationMgr.Instance.IsGet = false;
            LogHelper.Info($"Import procedure end. path: {file}");
            if (File.Exists(file))
            {
                ConfigurationHelper.INISetStringValue("OpenProcess", Path.GetDirectoryName(file), null);
            }
            else
            {
                UnRedoHelp.Instance.DeleteEmptyOperation();
            }
        }
        //导入方案组件

        public void ImportGroup()
        {
            VmSolution.ImportFile();
        }

        //退出
        public static void Exit()
        {
            System.Windows.Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Hides the window rather than closing it, so GlobalScript reuses the same window and its
        /// state.
        /// </summary>
        public void CloseGlobalScriptWindow()
        {
            if (null != globalScriptWindow)
            {
                globalScriptWindow.Hide();
            }
        }

        /// <summary>
        /// Each call builds a new settings dialog and reloads the three data objects from their
        /// stored configuration before binding them. It then selects the page named by item; an
        /// unknown item skips the page switch.
        /// </summary>
        private void SoftwareSetDlgShow(string item)
        {
            SoftwareSetDlg sdg = new SoftwareSetDlg();
            sdg.ApplyEventHander += Sdg_ApplyEventHander;
            sdg.solpage.DataContext = Program.MainData.SolutionData;

            Program.MainData.ProcRunPolicyData.LoadRunPolicyConfig();
            sdg.procedureRunPage.DataContext = Program.MainData.ProcRunPolicyData;

            Program.MainData.SoftWareData.LoadSoftWareInfo();
            sdg.softwarepage.DataContext = Program.MainData.SoftWareData;
            sdg.ChangePageIsChecked(item);
            switch (item)
            {
                case _itemauth:
                    sdg.ChangePage(sdg.accessPage);
                    break;
                case _itemvmset:
                    sdg.ChangePage(sdg.softwarepage);
                    break;
                case _itemsolset:
                    sdg.ChangePage(sdg.solpage);
                    break;
                case _itemprocrunset:
                    sdg.ChangePage(sdg.procedureRunPage);
                    break;

            }


            sdg.ShowDialog();

        }

        /// <summary>
        /// Apply saves all three data objects regardless of which page changed, and it always
        /// reports success.
        /// </summary>
        private bool Sdg_ApplyEventHander()
        {
            Program.MainData.SolutionData.SaveSolInfo();
            Program.MainData.ProcRunPolicyData.SetRunPolicyConfig();
            Program.MainData.SoftWareData.SaveSoftWareInfo();

            return true;
        }

        /// <summary>
        /// Page keys passed to SoftwareSetDlgShow; ChangePageIsChecked receives the same string.
        /// </summary>
        private const string _itemauth = "itemauth";
        private const string _itemvmset = "itemvmset";
        private const string _itemsolset = "itemsolset";
        private const string _itemprocrunset = "itemprocrunset";
        public void AuthSet()//权限设置
        {
            SoftwareSetDlgShow(_itemauth);
        }
        public void VMSet()//VM设置
        {
            SoftwareSetDlgShow(_itemvmset);
        }

        public void Solset()//方案设置
        {
            SoftwareSetDlgShow(_itemsolset);
        }

        public void ProcRunSet()//流程运行设置
        {
            SoftwareSetDlgShow(_itemprocrunset);
        }

        public void LogShow()//日志打开
        {
            var logWindow = new UILogManager();
            logWindow.ShowDialog();
        }
        /// <summary>
        /// Single shared communication dialog. It is static so that ResetResource can close it and
        /// CommSet can reuse it while it is not closing.
        /// </summary>
        public static GlobalCommunication globalCommunication = null;

        /// <summary>
        /// Opens the global communication dialog for the module with CommunicationMgrID and creates
        /// that module on first use. It returns without any UI when CheckConfigAvailable says the
        /// current user may not change it.
        /// </summary>
        public static void CommSet()
        {
            try
            {
                VmModule module = VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == CommunicationMgrID);

                if (CheckConfigAvailable(module))
                {
                    return;
                }

                if (module == null)
                {
                    // The module assembly is loaded from a fixed path under the application base
                    // directory, and the first type implementing IVmModule is constructed with the
                    // solution. Modules is then searched for the ID again. If no such type exists,
                    // CreateInstance throws and the catch below shows the error.
                    string filePath = AppDomain.CurrentDomain.BaseDirectory + "module(sp)\\x64\\Global\\CommManagerModule\\CommManagerModuleCs.dll";
                    Assembly cmAssembly = Assembly.LoadFile(filePath);
                    var cmType = cmAssembly.GetTypes().FirstOrDefault(p => typeof(IVmModule).IsAssignableFrom(p));
                    Activator.CreateInstance(cmType, new object[] { VmSolution.Instance });
                    module = VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == CommunicationMgrID);

                    if (globalCommunication != null)
                    {
                        globalCommunication = null;
                    }

                    // A freshly created module always gets a new dialog.
                    globalCommunication = new GlobalCommunication();
                }

                if (module != null)
                {
                    if (globalCommunication == null)
                    {
                        globalCommunication = new GlobalCommunication();
                    }

                    // A dialog that is closing is replaced, and the cached data is cleared and
                    // marked for a new fetch.
                    if (globalCommunication.IsClosing)
                    {
                        GlobalCommunicationMgr.Instance.ClearAll();
                        globalCommunication = new GlobalCommunication();
                        GlobalCommunicationMgr.Instance.IsGet = false;
                    }

                    globalCommunication.DecorateSource = module;

                    // On the first open after a reset, this branch fetches data, applies language
                    // and operator mode, resets the change flags and shows the dialog modally.
                    // Later opens only refresh language and mode, and show the dialog only if it
                    // is not already visible.
                    if (!GlobalCommunicationMgr.Instance.IsGet)
                    {
                        GlobalCommunicationMgr.Instance.IsGet = true;
                        GlobalCommunicationMgr.Instance.GetData();

                        if (string.IsNullOrEmpty(langcur))
                        {
                            globalCommunication.UpdateLanguage(AppLocalizationService.GetLangParm());
                        }
                        else
                        {
                            globalCommunication.UpdateLanguage(langcur);
                        }

                        // Passes true only for a technician-operator login and false for every
                        // other user.
                        globalCommunication.SetTechOperate(CodeManager.Instance.GetLoginUser() == AccessUser.TechOperater);
                        GlobalCommunicationMgr.Instance.IsOpen = true;
                        GlobalCommunicationMgr.Instance.ResetParamStateFlag();
                        globalCommunication.ShowDialog();
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(langcur))
                        {
                            globalCommunication.UpdateLanguage(AppLocalizationService.GetLangParm());
                        }
                        else
                        {
                            globalCommunication.UpdateLanguage(langcur);
                        }

                        globalCommunication.SetTechOperate(CodeManager.Instance.GetLoginUser() == AccessUser.TechOperater);

                        if (globalCommunication.Visibility != Visibility.Visible)
                        {
                            GlobalCommunicationMgr.Instance.IsOpen = true;
                            globalCommunication.ShowDialog();
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                // Error reporting shared by the global dialogs. A VmException, thrown directly or
                // wrapped one level deep, is shown through ShowMessage.ShowVmExceptionMessage and
                // its errorMessage is logged; any other exception shows its Message in an error
                // box.
                VmException exVM = null;

                if (ex is VmException || ex.InnerException is VmException)
                {
                    exVM = ex as VmException;
                    if (exVM == null)
                    {
                        exVM = ex.InnerException as VmException;
                    }

                    ShowMessage.ShowVmExceptionMessage(exVM);
                    LogHelper.Error(exVM.errorMessage);
                }
                else
                {
                    DorderixMessageBox.Show(ex.Message, MessageIcons.Error);
                    LogHelper.Error(ex.Message);
                }

            }
        }

        /// <summary>
        /// Follows the same pattern as CommSet for the module with ID 14000: the module is created
        /// from its assembly when absent, and the light source manager is pointed at it and
        /// refreshed before each new dialog opens.
        /// </summary>
        public static void LightSet()
        {
            try
            {
                 VmModule module = VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == 14000);

                 if (CheckConfigAvailable(module))
                 {
                     return;
                 }

                 if (module == null)
                 {
                     string filePath = AppDomain.CurrentDomain.BaseDirectory + "module(sp)\\x64\\Global\\LightControl\\LightControlCs.dll";
                     Assembly lightAssembly = Assembly.LoadFile(filePath);
                     var lightType = lightAssembly.GetTypes().FirstOrDefault(p => typeof(IVmModule).IsAssignableFrom(p));
                     Activator.CreateInstance(lightType, new object[] { VmSolution.Instance });
                     module = VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == 14000);
                     LightSourceManager.Instance.ModuleID = (int)module.ID;
                 }

                 if (module != null)
                 {
                     LightSourceDlg dlg = new LightSourceDlg();
                     LightSourceManager.Instance.ModuleID = (int)module.ID;
                     // Authority, data and port list are reloaded in this order every time the
                     // dialog opens.
                     LightSourceManager.Instance.GetAuthority();
                     LightSourceManager.Instance.GetData();
                     LightSourceManager.Instance.ReFreshComNum();

                     dlg.ShowDialog();
                 }
            }
            catch (Exception ex)
            {
                VmException exVM = null;

                if (ex is VmException || ex.InnerException is VmException)
                {
                    exVM = ex as VmException;
                    if (exVM == null)
                    {
                        exVM = ex.InnerException as VmException;
                    }

                    ShowMessage.ShowVmExceptionMessage(exVM);
                    LogHelper.Error(exVM.errorMessage);
                }
                else
                {
                    DorderixMessageBox.Show(ex.Message, MessageIcons.Error);
                    LogHelper.Error(ex.Message);
                }

            }
        }

        /// <summary>
        /// Operators are blocked outside SDK mode. There is no CheckConfigAvailable call here, so a
        /// technician operator always reaches this dialog.
        /// </summary>
        public static void CameraSet()
        {
            if (!Program.IsSdkMode() && CodeManager.Instance.GetLoginUser() == AccessUser.Operater)
            {
                return;
            }
            var modules = VmSolution.Instance.Modules.ToList();

            // Adds every module whose StrModuleName is "GlobalCameraModule" to ItemsA, skipping
            // modules already present.
            foreach (var module in modules)
            {
                if (module.StrModuleName == "GlobalCameraModule")
                {
                    if (!GlobalCameraManager.Instance.ItemsA.Contains(module))
                    {
                        GlobalCameraManager.Instance.ItemsA.Add(module);
                    }
                }
            }

            // Loops over a copy so that ItemsA can be modified inside the loop. Each entry no
            // longer in the solution is removed, and the current device selection is cleared.
            var tModule = GlobalCameraManager.Instance.ItemsA.ToList();

            foreach (var m in tModule)
            {
                if (!VmSolution.Instance.Modules.Contains(m))
                {
                    GlobalCameraManager.Instance.ItemsA.Remove(m);
                    GlobalCameraManager.Instance.CurDeviceA = null;
                }
            }

            GlobalCameraDlg dlg = new GlobalCameraDlg();
            GlobalCameraManager.Instance.GetAuthority();

            dlg.ShowDialog();

        }

        public void CreateCalibGuide()
        {
            TypeSelectWindow dlg = new TypeSelectWindow();
            dlg.ShowDialog();
        }

        #region 调用面部菜单设置语言界面显示和语言提示
        /// <summary>
        /// Raised on the top menu node after a language switch so that listeners can refresh their
        /// text.
        /// </summary>
        public event EventHandler LangPropertyChanged;

        public void OnLangPropertyChanged()
        {
            LangPropertyChanged?.Invoke(this, new EventArgs());
        }
        #endregion

        public void ChSet()
        {
            // Skips the switch when this language was already chosen through these methods.
            // langcur starts empty, so the first call after start always runs, even if the
            // language is already active.
            if (langcur == "zh-cn")
            {
                return;
            }

            string lang = "zh-cn";
            AppLocalizationService.CurLanguageDefine = CultureInfo.GetCultureInfo(lang);
            AppLocalizationService.ChangeLanguage(lang);
            // Only the root of the menu tree raises the event; a root that is not a
            // TitleMenueItemData is skipped.
            TitleMenueItemData data = GetTopBaseNode() as TitleMenueItemData;
            data?.OnLangPropertyChanged();

            // Open parameter tabs are closed through the function manager before the choice is
            // saved and stored in langcur.
            FunctionCameraManager.Execute("OnCloseParamsTabControl");
            AppLocalizationService.LangSetSave(lang);
            langcur = "zh-cn";
        }

        public void EnSet()
        {
            if (langcur == "en-us")
            {
                return;
            }

            // Mirrors ChSet with "en-us".
            string lang = "en-us";
            AppLocalizationService.CurLanguageDefine = CultureInfo.GetCultureInfo(lang);
            AppLocalizationService.ChangeLanguage(lang);
            TitleMenueItemData data = GetTopBaseNode() as TitleMenueItemData;
            data?.OnLangPropertyChanged();
            FunctionCameraManager.Execute("OnCloseParamsTabControl");
            AppLocalizationService.LangSetSave(lang);
            langcur = "en-us";
        }

        //帮助文档
        public void HelpDoc()
        {
            GuideHelper.GetHelp();
        }

        #region 版本信息，更多信息
        public void  VerInfo()
        {
            AboutMessageBox dlg = new AboutMessageBox();
            dlg.ShowDialog();
        }

        public void MoreInfo()
        {
            GuideHelper.GetHelp(false);
        }
        #endregion

        public void WecPage()
        {
            Program.WecPage();
        }
        

        //撤销
        public void Undo()
        {
            // Undo and redo are refused while a module configuration is open; otherwise the helper
            // runs them with the application dispatcher, and a log entry follows.
            if (Program.MainData.IsOpenParams)
            {
                DorderixMessageBox.Show("打开模块配置时，不能执行撤消重做", MessageIcons.Warning, true);
            }
            else
            {
                UnRedoHelp.Instance.Undo(System.Windows.Application.Current.Dispatcher);
                UILogManager.logCreate("信息", Apps.Localization.AppLocalizationService.GetLang("执行撤消操作"),false);
            }
        }
        //重做
        public void Redo()
        {
            if (Program.MainData.IsOpenParams)
            {
                DorderixMessageBox.Show("打开模块配置时，不能执行撤消重做", MessageIcons.Warning, true);
            }
            else
            {
                UnRedoHelp.Instance.Redo(System.Windows.Application.Current.Dispatcher);
                UILogManager.logCreate("信息", Apps.Localization.AppLocalizationService.GetLang("执行重做操作"),false);
            }
        }

        //IDE工作区域锁定
        public void AreaLocking()
        {
            // When the notice is enabled, a confirmation dialog decides. Its notice preference is
            // stored whatever the answer, and the area locks only when the dialog result is true.
            // With the notice disabled, the area locks directly.
            if (!Program.MainData.IsNotifyLock)
            {
                LockDlg dlg = new LockDlg(false);
                dlg.ShowDialog();
                Program.MainData.IsNotifyLock = dlg.IsNotifyLock;
                if (dlg.DialogResult == true)
                {
                    Program.MainData.IsWorkAreaLocking = true;
                }
            }
            else
            {
                Program.MainData.IsWorkAreaLocking = true;
            }
        }

        //IDE工作区域解锁
        public void AreaUnLocking()
        {
            Program.MainData.IsWorkAreaLocking = false;
        }

        //显示撤销列表
        public void UndoList()
        {
            // UnRedoHelp.Instance.IsShow keeps a single records window open at a time. It is set
            // after the window is shown and cleared by UnredoWindow_Closing.
            if (UnRedoHelp.Instance.IsShow == false)
            {
                BaseWindow UnRedoWindow = new BaseWindow()
                {
                    ShowInTaskbar = false,                
                };               
                if (System.Windows.Application.Current != null)
                {
                    UnRedoWindow.Owner = System.Windows.Application.Current.MainWindow;                    
                }
                UnRedoWindow.Height = 420;
                // The width depends on the language: 242 for zh-cn and 363 for every other
                // language.
                UnRedoWindow.Width = AppLocalizationService.GetLangParm() == "zh-cn" ? 242 : 363;
                UnRedoWindow.Title = AppLocalizationService.GetLang("Lang_Records");                
                UnRedoWindow.FontSize = 14;
                UnRedoWindow.FontWeight = System.Windows.FontWeights.Normal;
                UnRedoWindow.Topmost = true;
                UnRedoWindow.MinButtonVisibility = Visibility.Hidden;              
                UnRedoView v = new UnRedoView();
                UnRedoWindow.Content = v;
                // The window is shown before it is positioned, so ActualWidth and ActualHeight in
                // the calculation below are measured values.
                UnRedoWindow.Show();

                // A Graphics object for the whole screen supplies the system DPI, which converts
                // device pixels into WPF units of 96 per inch.
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    if (System.Windows.Application.Current != null)
                    {
                        // Screen position of the main window's top-right corner, in device pixels.
                        System.Windows.Point p = System.Windows.Application.Current.MainWindow.PointToScreen(new System.Windows.Point(System.Windows.Application.Current.MainWindow.ActualWidth, 0));
                        float dpiX = g.DpiX;
                        float dpiY = g.DpiY;
                        var screen = WpfScreen.GetScreenFrom(UnRedoWindow);

                        // Example at 144 DPI, with the corner at x = 1920 px, a main window 1000
                        // units wide and a list 363 units wide: 1920*96/144 = 1280, and 1280 - 500
                        // - 363 - 12 = 405, which places the list to the left of the main window's
                        // centre line.
                        double left = (p.X * 96) / dpiX - System.Windows.Application.Current.MainWindow.ActualWidth / 2 - UnRedoWindow.ActualWidth - 12;
                        // Centres the window vertically in the screen's working area, with both
                        // the height and the top offset converted to device-independent units.
                        double top = ((screen.WorkingArea.Height * 96) / dpiY - UnRedoWindow.ActualHeight) / 2 + (screen.WorkingArea.Top * 96) / dpiY;

                        // A position beyond the working area's width or height is pulled back to
                        // 20 units inside that limit.
                        if (left > screen.WorkingArea.Width * 96 / dpiX)
                        {
                            left = screen.WorkingArea.Width * 96 / dpiX - 20;
                        }
                        if (top > screen.WorkingArea.Height * 96 / dpiY)
                        {
                            top = screen.WorkingArea.Height * 96 / dpiY - 20;
                        }

                        UnRedoWindow.Left = left;
                        UnRedoWindow.Top = top;
                    }
                }
                UnRedoWindow.Closing += UnredoWindow_Closing;
                UnRedoHelp.Instance.IsShow = true;
            }
        }
        private void UnredoWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UnRedoHelp.Instance.IsShow = false;
        }

        //输出配置
        public void OutputConfig()
        {
            OutputConfigWindow dlg = new OutputConfigWindow();
            dlg.ShowDialog();
        }
        /// <summary>
        /// Same pattern as CommSet for ID 13000. Each call builds a new variable dialog and keeps
        /// it in the static field so that ResetResource can close it.
        /// </summary>
        public static void GlobalVariable()
        {
            try
            {
                VmModule module = VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == 13000);

                if (CheckConfigAvailable(module))
                {
                    return;
                }

                if (module == null)
                {
                    string filePath = AppDomain.CurrentDomain.BaseDirectory + "module(sp)\\x64\\Global\\GlobalVariableModule\\GlobalVariableModuleCs.dll";
                    Assembly variableAssembly = Assembly.LoadFile(filePath);
                    var variableType = variableAssembly.GetTypes().FirstOrDefault(p => typeof(IVmModule).IsAssignableFrom(p));
                    Activator.CreateInstance(variableType, new object[] { VmSolution.Instance });

                    module = VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == 13000);
                }

                if (module != null)
                {
                    globalVariableDialog = new GlobalVariableDialog();
                    globalVariableDialog.DecorateSource = module;
                    globalVariableDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                VmException exVM = null;

                if (ex is VmException || ex.InnerException is VmException)
                {
                    exVM = ex as VmException;
                    if (exVM == null)
                    {
                        exVM = ex.InnerException as VmException;
                    }

                    ShowMessage.ShowVmExceptionMessage(exVM);
                    LogHelper.Error(exVM.errorMessage);
                }
                else
                {
                    DorderixMessageBox.Show(ex.Message, MessageIcons.Error);
                    LogHelper.Error(ex.Message);
                }

            }
        }

        public void GlobalScript()
        {
            try
            {
                // One script window is reused for the whole session, and ExcuteEvent is hooked to
                // SigRun only when the window is created.
                if (globalScriptWindow == null)
                {
                    globalScriptWindow = new GlobalScriptUI.MainWindow();
                    globalScriptWindow.ExcuteEvent += SigRun;
                }

                // A non-zero result from GetShellParamer ends the call without showing anything.
                if (globalScriptWindow.GetShellParamer() != 0)
                {
                    return;
                }

                // When the script has a password enabled, a separate dialog checks it, and the
                // window opens only on success.
                if (globalScriptWindow.ObjShellRun != null && globalScriptWindow.ObjShellRun.IsPasswordEnabled == true)
                {
                    string sourcePassword = globalScriptWindow.ObjShellRun.Password;
                    PasswordWindowUI.PasswordCheckWindow pWindow = new PasswordWindowUI.PasswordCheckWindow();
                    pWindow.OriginalPassword = sourcePassword;
                    pWindow.ShowDialog();
                    if (pWindow.IsPasswordOK == true)
                    {
                        globalScriptWindow.ShowDialog();
                    }
                }
                else
                {
                    globalScriptWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                VmException exVM = null;

                if (ex is VmException || ex.InnerException is VmException)
                {
                    exVM = ex as VmException;
                    if (exVM == null)
                    {
                        exVM = ex.InnerException as VmException;
                    }

                    ShowMessage.ShowVmExceptionMessage(exVM);
                    LogHelper.Error(exVM.errorMessage);
                }
                else
                {
                    DorderixMessageBox.Show(ex.Message, MessageIcons.Error);
                    LogHelper.Error(ex.Message);
                }

            }
        }

        /// <summary>
        /// 现在全局处理函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void VmSolution_OnGlobalSciptReportData(object sender, ObjectEventArgs args)
        {
            // Empty reports are ignored. The JSON text is handled on the UI thread because
            // handling it may show a message box or edit the script window.
            if (args == null || args.Param == null || string.IsNullOrEmpty(args.Param.ToString()))
            {
                return;
            }
            string info = args.Param.ToString();
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The message is read dynamically; any failure during member access or casts
                    // is caught and logged at the end.
                    dynamic message = JsonConvert.DeserializeObject(info);
                    if (message == null)
                    {
                        LogHelper.objLog.Error("DeserializeObject error,data:" + info);
                        return;
                    }
                    var head = message.head;
                    if (head == null)
                    {
                        LogHelper.objLog.Error("DeserializeObject msg miss head,data:" + info);
                        return;
                    }
                    // Dispatches on head.type; any other or absent type does nothing.
                    switch ((string)head.type)
                    {
                        case "report":
                            int errorcode = 0;
                            // errorCode is read as a string and then parsed. "12" gives 12, while
                            // an absent or non-numeric code leaves 0, which is looked up like any
                            // other code.
                            int.TryParse((string)head.errorCode, out errorcode);
                            string msg = Apps.Localization.AppLocalizationService.GetLang("Lang_GlobalScript") + ":" + ErrorCodeInfo.GetErrorInfo(errorcode);
                            DorderixMessageBox.Show(msg, MessageIcons.Error);

                            LogHelper.objLog.Error(msg);
                            break;
                        case "updateScript":
                            // Pushes new script text into the open script window; with no window
                            // or empty text, nothing changes.
                            if (globalScriptWindow == null)
                            {
                                break;
                            }
                            string script = (string)message.head.msg;
                            if (string.IsNullOrEmpty(script))
                            {
                                return;
                            }
                            globalScriptWindow.UpdateShellContent(script);
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"GlobalSciptReportData exception:{ex.Message}");
                }
            }));
        }

        public void GlobalTrigger()
        {
            try
            {
                // Same pattern for ID 14200. The new dialog is bound to a new config object that
                // decorates the module.
                VmModule module = VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == 14200);

                if (CheckConfigAvailable(module))
                {
                    return;
                }

                if (module == null)
                {
                    string filePath = AppDomain.CurrentDomain.BaseDirectory + "module(sp)\\x64\\Global\\GlobalTriggerModule\\GlobalTriggerModuleCs.dll";
                    Assembly triggerAssembly = Assembly.LoadFile(filePath);
                    var triggerType = triggerAssembly.GetTypes().FirstOrDefault(p => typeof(IVmModule).IsAssignableFrom(p));
                    Activator.CreateInstance(triggerType, new object[] { VmSolution.Instance });

                    module = VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == 14200);
                }

                if (module != null)
                {
                    GlobalTriggerConfig triggerConfig = new GlobalTriggerConfig();
                    triggerConfig.DecorateSource = module;
                    globalTriggerDialog = new GloablTriggleConfigUI();
                    globalTriggerDialog.DataContext = triggerConfig;
                    globalTriggerDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                VmException exVM = null;

                if (ex is VmException || ex.InnerException is VmException)
                {
                    exVM = ex as VmException;
                    if (exVM == null)
                    {
                        exVM = ex.InnerException as VmException;
                    }

                    ShowMessage.ShowVmExceptionMessage(exVM);
                    LogHelper.Error(exVM.errorMessage);
                }
                else
                {
                    DorderixMessageBox.Show(ex.Message, MessageIcons.Error);
                    LogHelper.Error(ex.Message);
                }

            }
        }

        /// <summary>
        /// 检查配置的可修改性
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        private static bool CheckConfigAvailable(VmModule module)
        {
            // Returns true when the caller must stop. SDK mode never blocks and an operator is
            // always blocked. A technician operator is blocked when the module does not exist yet
            // or reports ConfigAvailable false, and every other user passes.
            if (Program.IsSdkMode())
            {
                return false;
            }

            AccessUser loginUser = CodeManager.Instance.GetLoginUser();
            if (loginUser == AccessUser.Operater)
            {
                return true;
            }

            return (loginUser == AccessUser.TechOperater && (module == null || !module.ConfigAvailable));
        }
        /// <summary>
        /// Returns false and shows the first enabled procedure whose work state is not Red, with
        /// its name and state text. A run therefore starts only when every enabled procedure is in
        /// the Red state.
        /// </summary>
        private static bool CheckRun()
        {
            // Procedures are wrapped in decorators to read WorkState and WorkStateInfo;
            // FirstOrDefault stops at the first match.
            var ps = VmSolution.Instance.Modules.OfType<VmProcedure>().Select(p => { VmProcedureDecorator d = new VmProcedureDecorator(); d.DecorateSource = p; return d; });
            VmProcedureDecorator procInRun;
            bool isFindInRun = (procInRun = ps.FirstOrDefault(p => p.WorkState != StatusBarSymbol.Red && p.IsEnabled)) != null;
            if (isFindInRun)
            {
                string msg = $"{procInRun.VMProcedure.Name}:{procInRun.WorkStateInfo}";
                DorderixMessageBox.Show(msg, MessageIcons.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs the whole solution once after CheckRun succeeds. The log entry is written only when
        /// Run returns without throwing, and a VmException is shown with the text for its error
        /// code.
        /// </summary>
        public static void SigRun()
        {
            try
            {
                if (!CheckRun())
                {
                    return;
                }
                VmSolution.Instance.Run();
                UILogManager.logCreate("信息", Apps.Localization.AppLocalizationService.GetLang("执行一次"), false);
            }
            catch (Exception ex)
            {
                VmException exVM;
                if ((exVM = ex as VmException) != null)
                {
                    string msg = Apps.Localization.AppLocalizationService.GetLang("Lang_GlobalScript") + ":" + ErrorCodeInfo.GetErrorInfo(exVM.errorCode);
                    DorderixMessageBox.Show(msg, MessageIcons.Error);
                }
            }
        }
        /// <summary>
        /// Same flow as SigRun, but it switches continuous running on.
        /// </summary>
        public static void MutiRun()
        {
            try
            {
                if (!CheckRun())
                {
                    return;
                }
                MutiOrStopRun(true);
                UILogManager.logCreate("信息", Apps.Localization.AppLocalizationService.GetLang("连续运行开始"), false);
            }
            catch (Exception ex)
            {
                VmException exVM;
                if ((exVM = ex as VmException) != null)
                {
                    string msg = Apps.Localization.AppLocalizationService.GetLang("Lang_GlobalScript") + ":" + ErrorCodeInfo.GetErrorInfo(exVM.errorCode);
                    DorderixMessageBox.Show(msg, MessageIcons.Error);
                }
            }
        }
        /// <summary>
        /// Continuous running is a flag on the solution's IVMRun interface: true starts it and
        /// false stops it.
        /// </summary>
        private static void MutiOrStopRun(bool isContinousRunEnable)
        {
            ((IVMRun)VmSolution.Instance).ContinuousRunEnable = isContinousRunEnable;
        }
        /// <summary>
        /// Switches continuous running off and logs, even when nothing was running. Open and load
        /// call this first.
        /// </summary>
        public static void StopRun()
        {
            MutiOrStopRun(false);
            UILogManager.logCreate("信息", Apps.Localization.AppLocalizationService.GetLang("停止运行"), false);
        }

        /// <summary>
        /// Runs the global script once through the server SDK manager, and the log entry is written
        /// whatever the call returns.
        /// </summary>
        public void GlobalScriptSigRun()
        {
            ServerSDKManager.serverSDKManager.mGlobalModuleManager.GlobalScriptStartRunOnce();
            UILogManager.logCreate("信息", Apps.Localization.AppLocalizationService.GetLang("全局脚本执行一次"), false);
        }
        /// <summary>
        /// 连续运行
        /// </summary>
        public void GlobalScriptMutiRun()
        {
            // The solution's global-script continuous flag is set only when the start call returns
            // 0.
            if (ServerSDKManager.serverSDKManager.mGlobalModuleManager.GlobalScriptStartContinueRun() == 0)
            {
                VmSolution.Instance.GloalScriptContinusRunEnable = true;
                UILogManager.logCreate("信息", Apps.Localization.AppLocalizationService.GetLang("全局脚本连续运行开始"), false);
            }
        }
        /// <summary>
        /// 停止运行
        /// </summary>
        public void GlobalScriptStopRun()
        {
            // While the global script runs continuously, only the script is stopped, and the flag
            // is cleared only on a 0 result. Otherwise the request stops the solution's continuous
            // run.
            if (VmSolution.Instance.GloalScriptContinusRunEnable)
            {
                if (ServerSDKManager.serverSDKManager.mGlobalModuleManager.GlobalScriptStopRun() == 0)
                {
                    VmSolution.Instance.GloalScriptContinusRunEnable = false;
                    UILogManager.logCreate("信息", Apps.Localization.AppLocalizationService.GetLang("停止运行"), false);
                }
            }
            else
            {
                StopRun();
            }
        }

        public void RunSet()
        {
            // An existing front-end window is only activated. Otherwise a new one is requested,
            // set to run mode for the current solution, owned by the main window and shown.
            FrontendWindow frontendWindow = FrontendWindowInstanceHelper.GetFrontendWindow();
            if (frontendWindow != null)
            {
                frontendWindow.Activate();
            }
            else
            {
                var front = FrontendWindowInstanceHelper.GetInstance();
                if (front == null)
                {
                    return;
                }
                    

                front.DisplayMode = FrontendUI.WPF.DisplayModeEnum.Run;                
                front.Solution = VmSolution.Instance;
                front.Owner = System.Windows.Application.Current.MainWindow;
                front.ShowInTaskbar = true;
                front.Show();
            }
        }

        public static List<ToolFunctionSourceModle> GetToolFunctionSources()
        {
            // Init must run first: it binds the shared Commands and assigns _userManagedAction and
            // _userLoginAction, and creating a delegate from _userLoginAction.Invoke below would
            // throw if that field were still null.
            Init();

            List<ToolFunctionSourceModle> result = new List<ToolFunctionSourceModle>();

            ToolFunctionSourceModle model = new ToolFunctionSourceModle();
            model.strPubAddress = "tool";

            // All entries are published under the address "tool". The solutionActions array holds,
            // in this order: open through the dialog, open a recent solution by path, remove a
            // recent solution by path, and solution settings.
            List<FunctionInfo> addresses = new List<FunctionInfo>()
            {
                new FunctionInfo { FilterName = "solutionActions", Type = "readonly"
                    , Value = new object[]{ new Action(OpenSolution)
                        , new Func<string, bool>(OpenRecentSolution)
                        , new Action<string>(ProjectManager.RemoveRecentSolution)
                        , new Action(SolSet) } },
                new FunctionInfo { FilterName = "doclose", Type = "readonly", Value = new Action( Exit) },
                new FunctionInfo { FilterName = "getrecentlysolution", Value = new Func<List<SolutionFileInfo>>(() =>
                {
                    // Converts each recent entry into a file name and path pair.
                    return ProjectManager.GetInstance().RecentlySolutions.Select(s => new SolutionFileInfo() { FileName = s.FileName, FilePath = s.SolutionPath }).ToList();
                }) },
                new FunctionInfo { FilterName = "controllercommands", Type = "readonly", Value = Commands},
                new FunctionInfo { FilterName = "solutionManager", Type = "readonly", Value = new Action(SolSet)}, //SolutionManagement
                new FunctionInfo { FilterName = "usermanagercommand", Type = "readonly", Value = new DelegateCommand(_userManagedAction)},
                new FunctionInfo { FilterName = "userlogincommand", Type = "readonly", Value = new Func<bool?>(_userLoginAction.Invoke)},
                new FunctionInfo { FilterName = "hidewindow", Type = "readonly", Value = new Action(() =>
                    {
                        // hidewindow and showwindow queue their work on the UI dispatcher, so
                        // callers on any thread can use them.
                        Application.Current.Dispatcher?.BeginInvoke(new Action(() =>
                        {
                            if (System.Windows.Application.Current.MainWindow is { })
                            {
                                System.Windows.Application.Current.MainWindow.Hide();
                            }
                        }));
                    })},
                new FunctionInfo { FilterName = "showwindow", Type = "readonly", Value = new Action(() =>
                    {
                        Application.Current.Dispatcher?.BeginInvoke(new Action(() =>
                        {
                            if (System.Windows.Application.Current.MainWindow is { })
                            {
                                System.Windows.Application.Current.MainWindow.Show();
                                // After the main window is shown again, an existing front-end
                                // window is re-owned by it.
                                var frontendWindow = FrontendWindowInstanceHelper.GetFrontendWindow();
                                if (frontendWindow != null)
                                {
                                    frontendWindow.Owner = System.Windows.Application.Current.MainWindow;
                                }
                            }
                        }));
                    }) },
                new FunctionInfo { FilterName = "getloginuser", Type = "readonly", Value = new Func<int>(() => (int)CodeManager.GetInstance().GetLoginUser()) },

                new FunctionInfo{ FilterName = "codemanager", Type = "readonly", Value = CodeManager.GetInstance()},
                new FunctionInfo { FilterName = "projectmanager", Type = "readonly", Value = ProjectManager.GetInstance() },
                new FunctionInfo { FilterName = "savesolution", Type = "readonly", Value = new Func<string, int>(path => { ProjectManager.GetInstance().SaveSolution(); return 0; })},
                new FunctionInfo { FilterName = "showGlobalCommunicationSet", Type = "readonly", Value = new Action(() => CommSet()) },
                new FunctionInfo { FilterName = "showGlobalCameraManager", Type = "readonly", Value = new Action(() => CameraSet()) },
                new FunctionInfo { FilterName = "showGlobalLightSourceManagement", Type = "readonly", Value = new Action(() => LightSet()) },
                new FunctionInfo{ FilterName = "showGlobalVariableManagement", Type = "readonly", Value = new Action(() => GlobalVariable())},
                new FunctionInfo { FilterName = "globalvariableselectdlg", Type = "readonly", Value = new Func<string, string>((type) =>
                    {
                        // Opens the selector limited to the requested type. It returns the chosen
                        // variable when confirmed and an empty string otherwise.
                        Apps.XmlUI.ParamTab.GlobalVariableSelectDlg dlg = new Apps.XmlUI.ParamTab.GlobalVariableSelectDlg(true);
                        dlg.Type = new[] { type };
                        dlg.ShowDialog();
                        if (dlg.IsConfirm == true)
                        {
                            return dlg.SelectedGlobalVar;
                        }
                        else
                        {
                            return "";
                        }
                    })},
            };
            // The result always holds this single model.
            model.FunctionInfos = addresses;
            result.Add(model);
            return result;
        }

        internal IList<IDataSourceHost> GetBindHost()
        {
            List<ToolFunctionSourceModle> result = new List<ToolFunctionSourceModle>();
            return result.Select(p => p as IDataSourceHost)?.ToList();
        }

        /// <summary>
        /// Saves solution settings when the dialog returns true or null; only an explicit false
        /// discards them.
        /// </summary>
        private static void SolSet()
        {
            SolutionManagerDialog dialog = new SolutionManagerDialog();
            dialog.DataContext = Program.MainData.SolutionData;
            var r = dialog.ShowDialog();
            if (!r.HasValue || r.Value)
            {
                Program.MainData.SolutionData.SaveSolInfo();
            }
        }

        /// <summary>
        /// The three commands exist from type initialisation, so the list can be published before
        /// Init gives them actions: index 0 single run, 1 continuous run, 2 stop.
        /// </summary>
        private static ObservableCollection<DelegateCommand> _commands = new ObservableCollection<DelegateCommand>() { new DelegateCommand(), new DelegateCommand(), new DelegateCommand() };

        public static ObservableCollection<DelegateCommand> Commands
        {
            get
            {
                return _commands; 
            }
            set
            {
                _commands = value;
            }
        }

        private static bool isInit = false;

        /// <summary>
        /// Runs once: isInit is set before binding, so every later call returns at once.
        /// </summary>
        internal static void Init()
        {
            if (isInit)
            {
                return;
            }

            isInit = true;

            Commands[0].SetAction(new Action(() =>
            {
                SigRun();
            }));

            Commands[1].SetAction(new Action(() =>
            {
                MutiRun();
            }));

            Commands[2].SetAction(new Action(() =>
            {
                StopRun();
            }));


            // Both login delegates open a new topmost login window. SetUserStatus(false) is used
            // for user management and true for login, and only the login delegate returns the
            // dialog result.
            _userManagedAction = () =>
            {
                LoginWindow dlg = new LoginWindow();
                dlg.SetUserStatus(false);
                dlg.Topmost = true;
                dlg.ShowDialog();
            };

            _userLoginAction = () =>
            {
                LoginWindow dlg = new LoginWindow();
                dlg.SetUserStatus(true);
                dlg.Topmost = true;
                return dlg.ShowDialog();

            };

        }

        /// <summary>
        /// Assigned by Init and captured when GetToolFunctionSources builds its entries.
        /// </summary>
        private static Action _userManagedAction;
        private static Func<bool?> _userLoginAction;
    }
}
