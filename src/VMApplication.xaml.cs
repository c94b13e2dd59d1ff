/*
 * Starts the application, handles failures at startup and later, and passes solution paths from
 * the command line to the project manager. OnStartup shows a splash window on its own STA thread
 * and runs pre-start processing. On failure it either shows an error and exits, or offers licence
 * activation and retries main-window initialization. A second thread waits for the splash window,
 * shuts it down, runs post-start work and signals mWaitEvent, on which the UI thread blocks before
 * building the main window. Three handlers registered in the constructor log unhandled UI-thread,
 * non-UI-thread and task exceptions and show a message; only the non-UI handler ends the process.
 */
using System;
using System.Windows;
using Apps.Log;
using VisionMasterMain;
using System.IO;
using VM.Core;
using FrontendUI.WPF;
using VM.User;
using VM.PlatformSDKCS;
using VM.Controls;
using Apps.Localization;
using VM.Utility;
using Apps.ErrorCode;
using Apps.ColorFun;
using System.Diagnostics;
using System.Threading.Tasks;
using Apps.UIHelper.Extern;
using System.Threading;

namespace VisionMaster
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set by the post-start thread after AppAfterStart returns; OnStartup waits on it, so
        /// MainWindow is not constructed while post-start work is still running.
        /// </summary>
        private AutoResetEvent mWaitEvent = new AutoResetEvent(false);
        public App()
            : base()
        {
            //全局捕获UI线程异常    
            DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            //全局捕获非UI线程异常    
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            //捕获未处理任务线程异常    
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += new EventHandler<UnobservedTaskExceptionEventArgs>(TaskScheduler_UnobservedTaskException);
        }
        /// <summary>    
        /// 构造函数    
        /// </summary>    
        /// <param name="args"></param>    
        public App(string[] args) : this()
        {
            this.args = args;
        }
        public string[] args;

        protected override void OnStartup(StartupEventArgs e)
        {
            WelcomeDialog animatedSplashScreenWindow = null;
            // The splash window is created and shown modally on its own thread, so it stays live
            // while the UI thread runs pre-start processing; the captured variable is written here
            // and polled by the post-start thread.
            Thread splashThread = new Thread(new ThreadStart(() =>
            {
                animatedSplashScreenWindow = new WelcomeDialog();
                animatedSplashScreenWindow.ShowDialog();
            }));
            // WPF windows need an STA thread, and as a background thread it does not keep the
            // process alive if startup ends in Environment.Exit.
            splashThread.SetApartmentState(ApartmentState.STA);
            splashThread.IsBackground = true;
            splashThread.Start();
            try
            {
                // 启动前处理
                Program.AppBeforStart();
            }
            catch (Exception ex)
            {
                // Walks the InnerException chain, so a VmException wrapped in another exception
                // still reaches the error-code branches below.
                VmException vmex = GetVmException(ex);
                if (vmex != null)
                {
                    LogHelper.objLog.Error("启动失败:" + vmex.errorMessage);
                    // Only codes accepted by IsNeedStartAuth lead to the activation prompt; any
                    // other VmException shows the text for its code and exits.
                    if (Program.IsNeedStartAuth(vmex.errorCode))
                    {
                        string str = "";
                        // Parsing with HexNumber into an int treats the literal as a 32-bit
                        // pattern, so a value above int.MaxValue becomes negative and compares in
                        // the same form errorCode holds. One specific code picks the first prompt;
                        // every other authorization code picks the second.
                        if (vmex.errorCode == int.Parse("E0000705", System.Globalization.NumberStyles.HexNumber))
                        {
                            str = AppLocalizationService.GetLang("软件未激活，是否进行授权激活？");
                        }
                        else
                        {
                            str = AppLocalizationService.GetLang("软件授权已过期，是否进行重新授权？");
                        }

                        //弹出提示框
                        DialogResult result = HikMessageBox.Show(AppLocalizationService.GetLang("Lang_Award"),
                            str, MessageButtons.YesNo, MessageIcons.Question, false, false);
                        if (result == DialogResult.Yes)
                        {
                            //授权激活
                            Program.StartAuthActivation();
                            // Waits six seconds after starting activation before retrying; if
                            // InitMainWindow then succeeds, control falls through to the
                            // post-start thread as if the first attempt had worked.
                            Thread.Sleep(6000);

                            // 再次尝试启动,到主窗口显示都直接检查和抛异常，直接让其崩溃。
                            try
                            {
                                Program.InitMainWindow();
                            }
                            catch (Exception rex)
                            {
                                VmException rvmex = GetVmException(rex);
                                if (rvmex != null)
                                {
                                    LogHelper.objLog.Error("重新启动失败:" + rvmex.errorMessage);
                                }
                                else
                                {
                                    LogHelper.objLog.Error("重新启动失败:" + rex.ToString());
                                }
                                // A failed retry, a No answer or a non-authorization failure all
                                // end the process with exit code 0 before any main window exists.
                                Environment.Exit(0);
                            }
                        }
                        else
                        {
                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        HikMessageBox.Show(AppLocalizationService.GetLang("Lang_StartErr"), ErrorCodeInfo.GetErrorInfo(vmex.errorCode),
                            MessageIcons.Error, false);
                        Environment.Exit(0);
                    }
                }
                else
                {
                    // With no VmException in the chain, the full exception text is logged but only
                    // its Message is shown.
                    LogHelper.objLog.Error("启动失败:" + ex.ToString());
                    HikMessageBox.Show(AppLocalizationService.GetLang("Lang_StartErr"), ex.Message, MessageIcons.Error, false);
                    Environment.Exit(0);
                }
            }
            // Polls in 100 ms steps because the splash thread may not have assigned the window
            // yet; shutting down the window's dispatcher ends its ShowDialog and with it the
            // splash thread.
            Thread afterStartThread = new Thread(new ThreadStart(() =>
            {
                while (animatedSplashScreenWindow == null)
                {
                    Thread.Sleep(100);
                }
                animatedSplashScreenWindow.Dispatcher.InvokeShutdown();
                animatedSplashScreenWindow = null;
                // Colour setup and post-start work run here, off the UI thread, and mWaitEvent is
                // set only after both return.
                Program.InitColor();
                Program.AppAfterStart();
                mWaitEvent.Set();
            }));
            afterStartThread.SetApartmentState(ApartmentState.STA);
            afterStartThread.IsBackground = true;
            afterStartThread.Start();
            mWaitEvent.WaitOne();
            //配色
            Program.InitColor();
            // The colour resource dictionary is loaded from CurColorDefine after InitColor has run
            // again on the UI thread, and before MainWindow is constructed.
            AppColorService.ColorResourceDictionary = AppColorService.GetResource(AppColorService.CurColorDefine);
            MainWindow = new MainWindow();
            MainWindow.DataContext = Program.MainData;
            // These bindings resolve against Program.MainData, so they must follow the DataContext
            // assignment.
            MainWindow.SetBinding(VisionMasterMain.MainWindow.IsShowProgressMaskProperty, "IsShowProgressMask");
            MainWindow.SetBinding(VisionMasterMain.MainWindow.MaskMessageProperty, "MaskMessage");
            MainWindow.Closing += MainWindow_Closing;
            // For an Operator login, neither MainWindow nor the frontend window is shown and
            // _mainWindow is not assigned; the licence reminder thread below starts regardless.
            AccessUser loginUser = CodeManager.GetInstance().GetLoginUser();
            //操作员隐藏MainWindow
            if (loginUser != AccessUser.Operator)
            {
                // With FrontendFirst on, the frontend window is shown in Normal mode with the
                // current solution while MainWindow stays hidden, though it is still recorded as
                // _mainWindow below.
                if (Convert.ToBoolean(ConfigurationHelper.GetConfig("FrontendFirst")))//执行前端优先操作
                {
                    FrontendWindow frontend = FrontendWindowInstanceHelper.GetInstance();
                    if (frontend != null)
                    {
                        frontend.DisplayMode = DisplayModeEnum.Normal;
                        frontend.Solution = VmSolution.Instance;
                        frontend.Show();
                    }
                }
                else
                {
                    // Maximizes only when the setting asks for it and the window is not already
                    // maximized.
                    if (Convert.ToBoolean(ConfigurationHelper.GetConfig("IsMaximizedForVM")) && MainWindow.WindowState != WindowState.Maximized)
                    {
                        MainWindow.WindowState = WindowState.Maximized;
                    }
                    MainWindow.Show();
                }
                FrontendWindowInstanceHelper._mainWindow = MainWindow;
            }
            //在线程中防止阻塞
            Thread t2 = new Thread(new ThreadStart(() =>
            {
                //如果授权剩余使用时间小于7天，则提示
                if (Program.IsNeedRemind())
                {
                    // The prompt joins two localized fragments around the remaining day count
                    // taken from _stLicenseTime.nAvailableDay.
                    string tips = AppLocalizationService.GetLang("Lang_SoftAuthRemindStart") + Convert.ToString(Program._stLicenseTime.nAvailableDay) + AppLocalizationService.GetLang("Lang_SoftAuthRemindEnd");
                    DialogResult result = HikMessageBox.Show(AppLocalizationService.GetLang("警告"),
                              tips, MessageButtons.YesNo, MessageIcons.Question, false, false);
                    if (result == DialogResult.Yes)
                    {
                        //授权激活
                        Program.StartAuthActivation();

                    }
                }
            }));
            // STA because the message box it may show is a WPF window; being a background thread
            // it ends with the process.
            t2.SetApartmentState(ApartmentState.STA);
            t2.IsBackground = true;
            t2.Start();
        }


        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            LogHelper.Info("Main Window close.");
            // IsCancelClose decides whether the close is vetoed; only when it is not does DoClose
            // run, and the process then exits with code 0 instead of letting WPF finish its own
            // shutdown.
            e.Cancel = Program.IsCancelClose();
            if (!e.Cancel)
            {
                LogHelper.Info("Window close process start.");

                Program.DoClose();

                LogHelper.Info("Window close process end.");
                Environment.Exit(0);
            }
        }

        private VmException GetVmException(Exception exception)
        {
            // Returns the first VmException found walking from the given exception through its
            // InnerException chain, or null when there is none or the input is null.
            VmException result = null;
            while (exception != null)
            {
                if (exception is VmException)
                {
                    result = (VmException)exception;
                    break;
                }
                exception = exception.InnerException;
            }
            return result;
        }
        /// <summary>
        /// Writes a minidump first, then logs, shows a message and records error.txt; the event
        /// offers no way to mark the exception handled, so Environment.Exit(1) ends the process
        /// here.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            //如果程序崩溃就写入崩溃信息文件，便于后期查找原因
            MiniDumpUtil.TryWriteMiniDump(MiniDumpType.Normal);
            LogHelper.Error(AppLocalizationService.GetLang("Lang_UnknowErr") + CommonHelper.GetExceptionString(e.ExceptionObject as Exception, null));
            VmException vmEx = e.ExceptionObject as VmException;
            if (vmEx != null)
            {
                ShowMessage.ShowVmExceptionMessage(vmEx);
                RecordErrorInfo(e.ExceptionObject as Exception);
            }
            else
            {
                HikMessageBox.Show(AppLocalizationService.GetLang("Lang_UnknowErr"), MessageIcons.Error, false);
                RecordErrorInfo(e.ExceptionObject as Exception);
            }
            Environment.Exit(1);
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LogHelper.Error(AppLocalizationService.GetLang("Lang_UnknowErr") + CommonHelper.GetExceptionString(e.Exception, null));
            VmException vmEx = e.Exception as VmException;
            if (vmEx != null)
            {
                // VmExceptions with this code are still logged and written to error.txt but show
                // no message box; every other code shows its error text.
                if (vmEx.errorCode != -536869120)//错误码与建议重叠,建议退出时会发ErroCode=-536869120（对应E0000640）的异常
                { HikMessageBox.Show(AppLocalizationService.GetLang("Lang_PrgmErr"), ErrorCodeInfo.GetErrorInfo(vmEx.errorCode), MessageIcons.Error, false); }
            }
            else
            {
                HikMessageBox.Show(AppLocalizationService.GetLang("Lang_PrgmErr"), e.Exception.Message, MessageIcons.Error, true);
            }
            RecordErrorInfo(e.Exception);
            // Marking the exception handled keeps the application running after a UI-thread
            // exception.
            e.Handled = true;
        }
        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            foreach (var ex in e.Exception.InnerExceptions)
            {
                LogHelper.Error(string.Format(AppLocalizationService.GetLang("类型") + "：{0}{1}：{2}{3}" + AppLocalizationService.GetLang("RunParam_Content") + "：{4}",
                    ex.GetType(), Environment.NewLine, ex.Source, Environment.NewLine, ex.Message));
            }
            // Only the first inner exception supplies the stack trace and the message shown, while
            // the loop above logs type, source and message of each inner exception.
            LogHelper.Error(e.Exception.InnerException.StackTrace);
            VmException vmEx = e.Exception.InnerException as VmException;
            if (vmEx != null)
            {
                HikMessageBox.Show(AppLocalizationService.GetLang("Lang_PrgmErr"),
                    ErrorCodeInfo.GetErrorInfo(vmEx.errorCode), MessageIcons.Error, false);
            }
            else
            {
                HikMessageBox.Show(AppLocalizationService.GetLang("Lang_PrgmErr"),
                    e.Exception.InnerException.Message, MessageIcons.Error, false);
            }
            // Marks the exception as observed so the task scheduler does not escalate it further.
            e.SetObserved();
        }

        /// <summary>
        /// Each call deletes and rewrites the error file in the log folder under the base
        /// directory, with ExternError prefixed to the name, so the file holds only the latest
        /// exception; file errors propagate to the caller, the finally block only closes the
        /// writer.
        /// </summary>
        public static void RecordErrorInfo(Exception e, string ExternError = "")
        {
            if (e == null)
                return;
            String strFilePath = AppDomain.CurrentDomain.BaseDirectory + @"\log\"
                   + ExternError + "error.txt";
            TextWriter writer = null;
            try
            {
                if (File.Exists(strFilePath))
                    File.Delete(strFilePath);
                writer = File.CreateText(strFilePath);
                string str = CommonHelper.GetExceptionString(e, null);
                writer.Write(str);
                writer.Flush();
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        internal void ProcessCommandLineArgs(string[] args)
        {
            try
            {
                // Brings MainWindow forward when it has been created.
                if (MainWindow != null)
                {
                    MainWindow.Activate();
                }
                //如果从命令行中带有启动解决方案参数
                if (args != null && args.Length > 1)
                {
                    // args[1] is taken as the solution path and args[0] is ignored; the file must
                    // exist and its extension must equal ".sol" exactly, a case-sensitive
                    // comparison, and nothing loads while IsAutoLoad is set.
                    string solutionPath = args[1];
                    if (!string.IsNullOrEmpty(solutionPath) && File.Exists(solutionPath))
                    {
                        if (Path.GetExtension(solutionPath) == ".sol")
                        {
                            if (!Program.MainData.SoftWareData.IsAutoLoad)
                            {
                                if (MainWindow.WindowState == WindowState.Minimized)
                                {
                                    MainWindow.WindowState = WindowState.Normal;
                                }
                                // A minimized window is restored first, then LoadSolution runs
                                // with the path and fixed flag values.
                                VisionMaster.Project.ProjectManager.GetInstance().LoadSolution(solutionPath, false, null, null, false, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here is only logged, never shown or rethrown.
                LogHelper.Error(CommonHelper.GetExceptionString(ex, null));
            }
        }
    }
}
