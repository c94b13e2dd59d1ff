using System;
using System.Collections.ObjectModel;
using System.Linq;
using Apps.Data;
using VM.Core;
using VM.PlatformSDKCS;

namespace VisionMaster.AppMainWindow
{
    /// <summary>
    /// The run policy of every procedure of the solution, read from and written to the engine.
    /// </summary>
    public class ProcedureRunData : NotifyPropertyChangedBase
    {
        // Set when any procedure's policy changes; SetRunPolicyConfig writes only then.
        public static bool _bRunStrategyChange = false;

        // The CPU mask of a policy holds 64 entries.
        public int CpuNum { get; } = Math.Min(Environment.ProcessorCount, 64);

        public ImvsSdkDefine.IMVS_PROCEDURE_RUN_POLICY? ProcRunPolicy { get; set; }

        private ObservableCollection<ProcedureRunPolicy> _procedureRunPolicies = new ObservableCollection<ProcedureRunPolicy>();
        public ObservableCollection<ProcedureRunPolicy> ProcedureRunPolicies
        {
            get
            {
                return _procedureRunPolicies;
            }
            set
            {
                _procedureRunPolicies = value;
                OnPropertyChanged("ProcedureRunPolicies");
            }
        }

        public void LoadRunPolicyConfig()
        {
            ProcRunPolicy = ServerSDKManager.serverSDKManager.mSolutionManager.GetRunPolicy();
            ObservableCollection<ProcedureRunPolicy> policies = new ObservableCollection<ProcedureRunPolicy>();
            foreach (VmProcedure procedure in VmSolution.Instance.Modules.OfType<VmProcedure>())
            {
                policies.Add(new ProcedureRunPolicy { DecorateSource = procedure });
            }
            ProcedureRunPolicies = policies;
        }

        public void SetRunPolicyConfig()
        {
            if (!_bRunStrategyChange)
            {
                return;
            }
            ImvsSdkDefine.IMVS_PROCEDURE_RUN_POLICY policy = new ImvsSdkDefine.IMVS_PROCEDURE_RUN_POLICY();
            policy.stCustomRunPolicy.nNum = ProcedureRunPolicies.Count;
            policy.stCustomRunPolicy.stPolicyList = ProcedureRunPolicies.Select(p => p.ProcRunPolicy.Value).ToArray();
            ServerSDKManager.serverSDKManager.mSolutionManager.SetRunPolicy(policy);
            _bRunStrategyChange = false;
        }
    }

    /// <summary>
    /// One CPU of one procedure's run policy.
    /// </summary>
    public class CPURelateInfo : NotifyPropertyChangedBase
    {
        // A copy of the policy, but its chCpuCore array is the policy's own.
        public ImvsSdkDefine.IMVS_PROCEDURE_CUSTOM_RUN_POLICY? owner;

        public uint Id { get; set; }

        public bool IsChecked
        {
            get
            {
                return owner.Value.chCpuCore[Id] == 1;
            }
            set
            {
                owner.Value.chCpuCore[Id] = (byte)(value ? 1 : 0);
                ProcedureRunData._bRunStrategyChange = true;
                OnPropertyChanged("IsChecked");
            }
        }
    }
}
