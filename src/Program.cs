using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Apps.ColorFun;
using Apps.ErrorCode;
using Apps.Localization;
using Apps.Log;
using FrontendUI.WPF;
using VisionMaster.AppMainWindow;
using VisionMasterMain;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using VM.Server.ImvsSdkDefine;
using VM.Utility;
using VMControls.Interface;

namespace VisionMaster
{
    /// <summary>
    /// The program's start and close: the service and licence checks, the main data, the colour
    /// scheme and, when a client program started this one, the command channel.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The licence server's answers that lead to the activation prompt.
        /// </summary>
        internal const int LicenseNotActivated = unchecked((int)0xE0000705);
        internal const int LicenseExpired = unchecked((int)0xE0000706);

        public static MainWindowData MainData = new MainWindowData();

        public static AUTH_LOCALHOST_LICENSE_TIME _stLicenseTime;

        internal static string[] CommandLineArgs = Environment.GetCommandLineArgs();

        private static BaseZmqCommand zmqCommand = null;

        [STAThread]
        public static void Main(string[] args)
        {
            App app = new App(CommandLineArgs);
            // App.OnStartup runs first, at a higher dispatcher priority, so the main window is up
            // when the solution from the command line is opened.
            app.Dispatcher.BeginInvoke(new Action(() => app.ProcessCommandLineArgs(app.args)), DispatcherPriority.Loaded);
            app.Run();
        }

        /// <summary>
        /// Makes sure the engine's server service runs, then loads what the main window needs.
        /// </summary>
        public static void AppBeforStart()
        {
            string serviceName = ConfigurationHelper.GetConfig("ServiceName");
            if (!ServiceManager.ServiceIsExisted(serviceName))
            {
                ServiceManager.InstallService();
            }
            if (!ServiceManager.ServiceIsRunning(serviceName))
            {
                ServiceManager.StartService(serviceName);
            }
            InitMainWindow();
        }

        /// <summary>
        /// Checks the licence and loads the main data; a licence failure is thrown as a VmException.
        /// </summary>
        public static void InitMainWindow()
        {
            // GetAuthTime answers 0 without asking when it asked less than 300 s before, so a new
            // query is forced here: a second start after activation must ask the licence server again.
            SystemConfigManager.Instance._isFirstGetTime = true;
            int ret = SystemConfigManager.Instance.GetAuthTime();
            if (ret != 0)
            {
                throw new VmException(ret, ErrorCodeInfo.GetErrorInfo(ret));
            }
            _stLicenseTime = SystemConfigManager.Instance._stLicenseTime;

            MainData.SoftWareData.LoadSoftWareInfo();
            MainData.SolutionData.LoadSolInfo();
            MainData.ProcRunPolicyData.LoadRunPolicyConfig();
        }

        public static bool IsNeedStartAuth(int errorCode)
        {
            return errorCode == LicenseNotActivated || errorCode == LicenseExpired;
        }

        /// <summary>
        /// Starts the activation program named in the settings.
        /// </summary>
        public static void StartAuthActivation()
        {
            try
            {
                string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationHelper.GetConfig("AuthActivationProgram"));
                Process.Start(program);
            }
            catch (Exception ex)
            {
                LogHelper.Error("StartAuthActivation: " + ex.Message);
            }
        }

        /// <summary>
        /// True when fewer than 7 days of licence are left.
        /// </summary>
        public static bool IsNeedRemind()
        {
            return _stLicenseTime.nAvailableDay < 7;
        }

        public static void InitColor()
        {
            AppColorService.CurColorDefine = ConfigurationHelper.GetConfig("ColorScheme");
        }

        public static void AppAfterStart()
        {
            SoftWareData.SetAutoLaunchAccess();
            VmSolution.OnGlobalSciptReportData -= TitleMenueItemData.VmSolution_OnGlobalSciptReportData;
            VmSolution.OnGlobalSciptReportData += TitleMenueItemData.VmSolution_OnGlobalSciptReportData;
            FrontendWindowInstanceHelper.ToolFunctionSources = TitleMenueItemData.GetToolFunctionSources();
            if (IsSdkMode())
            {
                StartCommandChannel(GetClientAddress(CommandLineArgs));
            }
        }

        /// <summary>
        /// Opens the command channel and connects it to the client program's socket.
        /// </summary>
        internal static BaseZmqCommand StartCommandChannel(string clientAddress)
        {
            zmqCommand = new ZmqCommand();
            new SdkCommandHandler(zmqCommand);
            if (zmqCommand.connectSuccess && zmqCommand.Connect(clientAddress) != 0)
            {
                LogHelper.Error("二次开发模式启动:连接失败," + clientAddress);
            }
            return zmqCommand;
        }

        /// <summary>
        /// Asks before closing; true when the user does not want to close.
        /// </summary>
        public static bool IsCancelClose()
        {
            DialogResult result = HikMessageBox.Show(AppLocalizationService.GetLang("提示"),
                AppLocalizationService.GetLang("确定退出软件吗？"), MessageButtons.YesNo, MessageIcons.Question, false, false);
            return result != DialogResult.Yes;
        }

        /// <summary>
        /// Stops the run and closes the command channel. It saves nothing: the settings are stored
        /// only when the user applies them, so an edit that was cancelled is not written at exit.
        /// </summary>
        public static void DoClose()
        {
            ((IVMRun)VmSolution.Instance).ContinuousRunEnable = false;
            zmqCommand?.Dispose();
            zmqCommand = null;
        }

        /// <summary>
        /// True when a client program started this one with its channel address on the command line.
        /// </summary>
        public static bool IsSdkMode()
        {
            return GetClientAddress(CommandLineArgs) != null;
        }

        /// <summary>
        /// The client's address: the first argument after the program that starts with "tcp://".
        /// </summary>
        internal static string GetClientAddress(string[] args)
        {
            return args?.Skip(1).FirstOrDefault(a => a.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase));
        }

        public static void WecPage()
        {
            WelcomeDialog dialog = new WelcomeDialog();
            dialog.ShowDialog();
        }
    }
}
