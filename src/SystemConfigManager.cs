/*
 * Holds process-wide settings in one eagerly created instance: encryption values that raise
 * property-change notifications, license figures, and two silent-execution switches read lazily
 * from configuration. The static IsAutoLoad asks the vision server SDK whether a solution is set
 * to load automatically. GetAuthTime throttles queries to the native license-time call and keeps
 * the last result in a public field.
 */
using Apps.Data;
using VM.Server;
using System;
using System.Runtime.InteropServices;
using VM.Server.ImvsSdkDefine;

namespace VisionMaster
{
    public class SystemConfigManager: NotifyPropertyChangedBase
    {
        private static readonly SystemConfigManager instance = new SystemConfigManager();

        private string _StrEncryptType;

        public DateTime _startTime;

        public AUTH_LOCALHOST_LICENSE_TIME _stLicenseTime;
        public static SystemConfigManager Instance => instance;

        public bool ShowHardWareAlertEnable { get; set; } = true;

        
        /// <summary>
        /// An explicit static constructor stops the type from being marked beforefieldinit, so the
        /// instance is created when the class is first used rather than at a moment the runtime
        /// chooses.
        /// </summary>
        static SystemConfigManager()
        {
        }

        public bool _isFirstGetTime = true;
        private SystemConfigManager()
        {
        }
        public string StrEncryptType
        {
            get { return _StrEncryptType; }
            set {
                // Equal values are skipped, so bound views are notified only on a real change.
                if (_StrEncryptType != value)
                {
                    _StrEncryptType = value;

                    this.OnPropertyChanged(nameof(StrEncryptType));
                }
            }
        }

        private bool _IsSoftEncrypt=false;
        public bool IsSoftEncrypt
        {
            get { return _IsSoftEncrypt; }
            set
            {
                if (_IsSoftEncrypt != value)
                {
                    _IsSoftEncrypt = value;

                    this.OnPropertyChanged(nameof(IsSoftEncrypt));
                }
            }
        }

        public uint MaxRecordCount { get; internal set; }
        public uint NumOfDefLockModeModulesCount { get; internal set; }
        public uint PromptNumOfLockModeModulesCount { get; internal set; }

        public static bool IsAutoLoad()
        {
            IMVS_AUTO_LOAD_SOLUTION_INFO pAutoLoadInfo = new IMVS_AUTO_LOAD_SOLUTION_INFO();

            int nRet = VM.Server.ImvsSdkServerManager.ServerManager.IMVS_GetAutoLoadSolution(ref pAutoLoadInfo);

            // Any SDK error is treated as "not auto-loading" instead of being passed on.
            if (nRet != (int)IMVS_SERVICE_ERR_CODE.XM_ERR_CODE_NONE)
            {
                return false;
            }

            // Only the value 1 counts as enabled; any other number returns false.
            if (pAutoLoadInfo.nIfAutoLoad == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The first call records the start time and queries at once; later calls return 0 without
        /// a query until at least 300 seconds have passed, then reset the clock. Example: calls at
        /// 0 s, 120 s and 310 s query only at 0 s and 310 s. A skipped call and a successful query
        /// both return 0, and after a skip _stLicenseTime still holds the last queried value.
        /// </summary>
        public int GetAuthTime()
        {
            if (_isFirstGetTime)
            {
                _isFirstGetTime = false;
                _startTime = DateTime.Now;
            }
            else
            {
                var nowTime = DateTime.Now;
                TimeSpan ts = nowTime.Subtract(_startTime);

                int spanTime = (int)ts.TotalSeconds;
                if(spanTime <300)
                {
                    return 0;
                }
                _startTime = nowTime;
            }

            _stLicenseTime = new AUTH_LOCALHOST_LICENSE_TIME();
            // The zeroed struct is copied into unmanaged memory for the native call to fill and is
            // copied back only when the call returns 0, so on failure the field keeps the zeroed
            // struct.
            IntPtr pstrUnixCode = Marshal.AllocHGlobal(Marshal.SizeOf(_stLicenseTime));
            Marshal.StructureToPtr(_stLicenseTime, pstrUnixCode, false);

            int ret = ImvsSdkServer_API.AUTH_GetLicenseTime(pstrUnixCode);

            if (ret == 0)
            {
                _stLicenseTime = (AUTH_LOCALHOST_LICENSE_TIME)Marshal.PtrToStructure(pstrUnixCode,
                    typeof(AUTH_LOCALHOST_LICENSE_TIME));
            }

            // Freed whether or not the query succeeded.
            Marshal.FreeHGlobal(pstrUnixCode);

            return ret;
        }

        private bool? _IsSlientExecute;
        public bool IsSlientExecute
        {
            get
            {
                if (_IsSlientExecute == null)
                {
                    // Read once on first access; from then on the cached or assigned value stays,
                    // so later changes to the configuration are not seen.
                    _IsSlientExecute = VM.Utility.ConfigurationHelper.GetConfig("IfSlientExecute") == "1";
                }
                return _IsSlientExecute.Value;
            }
            set
            {
                if (_IsSlientExecute != value)
                {
                    _IsSlientExecute = value;
                }
            }
        }


        private bool? _IsAllModuSlientExecute;
        public bool IsAllModuSlientExecute
        {
            get
            {
                if (_IsAllModuSlientExecute == null)
                {
                    // Uses the same lazy pattern with its own key; only the exact string "1" gives
                    // true.
                    _IsAllModuSlientExecute = VM.Utility.ConfigurationHelper.GetConfig("IfAllModuSlientExecute") == "1";
                }
                return _IsAllModuSlientExecute.Value;
            }
            set
            {
                if (_IsAllModuSlientExecute != value)
                {
                    _IsAllModuSlientExecute = value;
                }
            }
        }
    }
}
