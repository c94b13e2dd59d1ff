// Stand-in for the vision engine's platform SDK: auto-save and auto-load kept in the program's settings, the run policy
// in memory, the global script's run state (a command it does not allow is refused and reported).
using System;
using VM.Server;
using VM.Utility;

namespace VM.PlatformSDKCS
{
    public class VmException : Exception
    {
        public int errorCode;
        public string errorMessage;

        public VmException(int errorCode, string errorMessage = null)
            : base(errorMessage ?? ("Error 0x" + errorCode.ToString("X8")))
        {
            this.errorCode = errorCode;
            this.errorMessage = errorMessage;
        }
    }

    public class ImvsSdkDefine
    {
        public struct IMVS_AUTO_LOAD_SOLUTION_INFO
        {
            public uint nIfAutoLoad;
            public uint nExecuteStatus;
            public byte[] strPassWord;
            public byte[] strSolutionPath;
        }

        public struct IMVS_PROCEDURE_CUSTOM_RUN_POLICY
        {
            public int nProcessID;
            public int nThreadNum;
            public byte[] chCpuCore;
        }

        public struct IMVS_PROCEDURE_CUSTOM_RUN_POLICY_LIST
        {
            public int nNum;
            public IMVS_PROCEDURE_CUSTOM_RUN_POLICY[] stPolicyList;
        }

        public struct IMVS_PROCEDURE_RUN_POLICY
        {
            public IMVS_PROCEDURE_CUSTOM_RUN_POLICY_LIST stCustomRunPolicy;
        }
    }

    public class ServerSDKManager
    {
        public static ServerSDKManager serverSDKManager = new ServerSDKManager();

        public SolutionManager mSolutionManager = new SolutionManager();
        public ModuleManager mModuleManager = new ModuleManager();
        public GlobalModuleManager mGlobalModuleManager = new GlobalModuleManager();
        public VmInterfaceManager mVmInterfaceManager = new VmInterfaceManager();
    }

    public class SolutionManager
    {
        private uint _autoSaveSolState = uint.Parse(ConfigurationHelper.GetConfig("EngineAutoSaveSolState") ?? "0");
        private ImvsSdkDefine.IMVS_PROCEDURE_RUN_POLICY _runPolicy;

        public uint GetAutoSaveSolState()
        {
            return _autoSaveSolState;
        }

        public void SetAutoSaveSolState(uint state)
        {
            _autoSaveSolState = state;
            ConfigurationHelper.SaveConfig("EngineAutoSaveSolState", state.ToString());
        }

        public void StartGlobalScript()
        {
        }

        public ImvsSdkDefine.IMVS_PROCEDURE_RUN_POLICY GetRunPolicy()
        {
            return CopyPolicy(_runPolicy);
        }

        public void SetRunPolicy(ImvsSdkDefine.IMVS_PROCEDURE_RUN_POLICY policy)
        {
            _runPolicy = CopyPolicy(policy);
        }

        // Copies the arrays, so the caller and the stored policy share none.
        private static ImvsSdkDefine.IMVS_PROCEDURE_RUN_POLICY CopyPolicy(ImvsSdkDefine.IMVS_PROCEDURE_RUN_POLICY policy)
        {
            ImvsSdkDefine.IMVS_PROCEDURE_CUSTOM_RUN_POLICY[] list = policy.stCustomRunPolicy.stPolicyList;
            ImvsSdkDefine.IMVS_PROCEDURE_CUSTOM_RUN_POLICY[] copy = new ImvsSdkDefine.IMVS_PROCEDURE_CUSTOM_RUN_POLICY[list?.Length ?? 0];
            for (int i = 0; i < copy.Length; i++)
            {
                copy[i] = list[i];
                copy[i].chCpuCore = (byte[])(list[i].chCpuCore ?? new byte[64]).Clone();
            }
            policy.stCustomRunPolicy.stPolicyList = copy;
            return policy;
        }
    }

    public class ModuleManager
    {
        public void EnableCallBackModuResult(uint timeOut)
        {
        }
    }

    public class GlobalModuleManager
    {
        // The engine's answer to a global-script command that its run state does not allow.
        public const int ErrGlobalScriptState = unchecked((int)0xE0000A01);

        private bool _continuousRun;

        // Refused while the script runs continuously.
        public int GlobalScriptStartRunOnce()
        {
            return _continuousRun ? Refuse() : 0;
        }

        // Refused while the script runs continuously already.
        public int GlobalScriptStartContinueRun()
        {
            if (_continuousRun)
            {
                return Refuse();
            }
            _continuousRun = true;
            return 0;
        }

        // Refused when the script does not run continuously.
        public int GlobalScriptStopRun()
        {
            if (!_continuousRun)
            {
                return Refuse();
            }
            _continuousRun = false;
            return 0;
        }

        // Reports the refusal as the engine reports a global-script error, and returns its code.
        private static int Refuse()
        {
            VM.Core.VmSolution.ReportGlobalScript("{\"head\":{\"type\":\"report\",\"errorCode\":\"" + ErrGlobalScriptState + "\"}}");
            return ErrGlobalScriptState;
        }
    }

    public class VmInterfaceManager
    {
        public ImvsSdkDefine.IMVS_AUTO_LOAD_SOLUTION_INFO? GetAutoLoadSolution()
        {
            VM.Server.ImvsSdkDefine.IMVS_AUTO_LOAD_SOLUTION_INFO stored = new VM.Server.ImvsSdkDefine.IMVS_AUTO_LOAD_SOLUTION_INFO();
            ImvsSdkServerManager.ServerManager.IMVS_GetAutoLoadSolution(ref stored);
            return new ImvsSdkDefine.IMVS_AUTO_LOAD_SOLUTION_INFO
            {
                nIfAutoLoad = stored.nIfAutoLoad,
                nExecuteStatus = stored.nExecuteStatus,
                strPassWord = stored.strPassWord,
                strSolutionPath = stored.strSolutionPath
            };
        }

        public void SetAutoLoadSolution(ImvsSdkDefine.IMVS_AUTO_LOAD_SOLUTION_INFO info)
        {
            AutoLoadState.IfAutoLoad = info.nIfAutoLoad;
            AutoLoadState.ExecuteStatus = info.nExecuteStatus;
            AutoLoadState.PassWord = FixLen(info.strPassWord, 32);
            AutoLoadState.SolutionPath = FixLen(info.strSolutionPath, 780);
            AutoLoadState.Save();
        }

        // Copies into an array of the given size (zero-filled, cut when longer).
        private static byte[] FixLen(byte[] source, int len)
        {
            byte[] result = new byte[len];
            if (source != null)
            {
                Array.Copy(source, result, Math.Min(source.Length, len));
            }
            return result;
        }
    }
}
