// Stand-in for the vision engine's server and licence server: auto-load state kept in the program's settings; the licence is always refused.
using System;
using System.Runtime.InteropServices;
using VM.Utility;

namespace VM.Server.ImvsSdkDefine
{
    public struct IMVS_AUTO_LOAD_SOLUTION_INFO
    {
        public uint nIfAutoLoad;
        public uint nExecuteStatus;
        public byte[] strPassWord;
        public byte[] strSolutionPath;
    }

    public enum IMVS_SERVICE_ERR_CODE
    {
        XM_ERR_CODE_NONE = 0
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AUTH_LOCALHOST_LICENSE_TIME
    {
        public int nAvailableDay;
    }
}

namespace VM.Server
{
    // The one stored auto-load state, read through both SDK layers. The engine's server keeps it
    // across starts: here it is read from the program's settings at start and written by Save.
    internal static class AutoLoadState
    {
        public static uint IfAutoLoad = uint.Parse(ConfigurationHelper.GetConfig("EngineAutoLoad") ?? "0");
        public static uint ExecuteStatus = uint.Parse(ConfigurationHelper.GetConfig("EngineAutoLoadStatus") ?? "0");
        public static byte[] PassWord = StringUtil.UTF8GetFixLenBytes(ConfigurationHelper.GetConfig("EngineAutoLoadPassword") ?? "", 32);
        public static byte[] SolutionPath = StringUtil.UTF8GetFixLenBytes(ConfigurationHelper.GetConfig("EngineAutoLoadPath") ?? "", 780);

        public static void Save()
        {
            ConfigurationHelper.SaveConfig("EngineAutoLoad", IfAutoLoad.ToString());
            ConfigurationHelper.SaveConfig("EngineAutoLoadStatus", ExecuteStatus.ToString());
            ConfigurationHelper.SaveConfig("EngineAutoLoadPassword", StringUtil.UTF8GetString(PassWord));
            ConfigurationHelper.SaveConfig("EngineAutoLoadPath", StringUtil.UTF8GetString(SolutionPath));
        }
    }

    public class ImvsSdkServerManager
    {
        public static ImvsSdkServerManager ServerManager { get; } = new ImvsSdkServerManager();

        public int IMVS_GetAutoLoadSolution(ref ImvsSdkDefine.IMVS_AUTO_LOAD_SOLUTION_INFO info)
        {
            info.nIfAutoLoad = AutoLoadState.IfAutoLoad;
            info.nExecuteStatus = AutoLoadState.ExecuteStatus;
            info.strPassWord = (byte[])AutoLoadState.PassWord.Clone();
            info.strSolutionPath = (byte[])AutoLoadState.SolutionPath.Clone();
            return (int)ImvsSdkDefine.IMVS_SERVICE_ERR_CODE.XM_ERR_CODE_NONE;
        }
    }

    public static class ImvsSdkServer_API
    {
        // Not activated: there is no licence on this machine.
        public const int AUTH_ERR_NOT_ACTIVATED = unchecked((int)0xE0000705);

        public static int AUTH_GetLicenseTime(IntPtr pstLicenseTime)
        {
            return AUTH_ERR_NOT_ACTIVATED;
        }
    }
}
