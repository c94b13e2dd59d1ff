/*
 * Wraps a procedure object and exposes its custom run policy, meaning its thread count and per-CPU
 * core flags, for binding. The policy is found lazily in the shared run-policy data by matching
 * the procedure ID. When no entry matches, a default is built that uses CpuNum threads and every
 * CPU. Changes go through the ProcRunPolicy setter, which raises notifications, resets the CPU
 * list and sets the global change flag.
 */
using System;
using System.Collections.ObjectModel;
using Apps.Data;
using VMControls.Interface;
using VM.PlatformSDKCS;
using VM.Core;
namespace VisionMaster.AppMainWindow
{
    public class ProcedureRunPolicy :NotifyPropertyChangedBase,IDecorate
    {
        public object DecorateSource { get; set; }

        /// <summary>
        /// Null when DecorateSource is absent or is not a VmProcedure, so the name and ID lookups
        /// below depend on a procedure being attached.
        /// </summary>
        public VmProcedure Owner
        {
            get
            {
                if (DecorateSource != null && DecorateSource is VmProcedure)
                {
                    return DecorateSource as VmProcedure;
                }
                return null;
            }
        }

        public string strDisplayName
        {
            get
            {
                return Owner?.Name;
            }
        }

        public int ID
        {
            get
            {
                return (int)Owner?.ID;
            }
        }
        public uint RunStrategyThreadNum
        {
            get
            {
                // Reading this triggers the lazy policy lookup or default creation in
                // ProcRunPolicy.
                return (uint)ProcRunPolicy.Value.nThreadNum;
            }
            set
            {
                // Nullable.Value returns a copy of the struct, so the copy is edited and assigned
                // back through the setter to store it and raise notifications.
                var policy = ProcRunPolicy.Value;
                policy.nThreadNum = (int)value;
                ProcRunPolicy = policy;
            }
        }

        private ObservableCollection<CPURelateInfo> runStrategyCpus = null;
        public ObservableCollection<CPURelateInfo> RunStrategyCpus
        {
            get
            {
                // Built once on first read, with one entry per CPU tied to the current policy; for
                // CpuNum 4 the Ids are 0 to 3. Setting it to null makes the next read rebuild it.
                if (runStrategyCpus == null)
                {
                    runStrategyCpus = new ObservableCollection<CPURelateInfo>();

                    for (uint i = 0; i < Program.MainData.ProcRunPolicyData.CpuNum; i++)
                    {
                        runStrategyCpus.Add(new CPURelateInfo()
                        {
                            owner = ProcRunPolicy,
                            Id = i,
                        });
                    }
                }
                return runStrategyCpus;
            }
            set
            {
                if (runStrategyCpus != value)
                {
                    runStrategyCpus = value;
                    OnPropertyChanged("RunStrategyCpus");
                }
            }
        }

        private ImvsSdkDefine.IMVS_PROCEDURE_CUSTOM_RUN_POLICY? procRunPolicy = null;
        public ImvsSdkDefine.IMVS_PROCEDURE_CUSTOM_RUN_POLICY? ProcRunPolicy
        {
            get
            {
                if (!procRunPolicy.HasValue)
                {
                    int j = 0;
                    // There is no break, so if several entries share the procedure ID the last one
                    // wins; a null Owner matches no entry.
                    for (; j < Program.MainData.ProcRunPolicyData.ProcRunPolicy.Value.stCustomRunPolicy.nNum; j++)
                    {
                        if (Program.MainData.ProcRunPolicyData.ProcRunPolicy.Value.stCustomRunPolicy.stPolicyList[j].nProcessID == Owner?.ID)
                        {
                            procRunPolicy = Program.MainData.ProcRunPolicyData.ProcRunPolicy.Value.stCustomRunPolicy.stPolicyList[j];
                        }
                    }

                    if (!procRunPolicy.HasValue)
                    {
                        ImvsSdkDefine.IMVS_PROCEDURE_CUSTOM_RUN_POLICY procPolicy = new ImvsSdkDefine.IMVS_PROCEDURE_CUSTOM_RUN_POLICY();

                        procPolicy.nProcessID = (int)Owner?.ID;


                        //默认使用全部线程
                        procPolicy.nThreadNum = Program.MainData.ProcRunPolicyData.CpuNum;
                        // Only the first CpuNum bytes are set to 1 below; with CpuNum 8, bytes 0
                        // to 7 become 1 and the rest stay 0.
                        procPolicy.chCpuCore = new byte[64];

                        procRunPolicy = procPolicy;
                        for (int i = 0; i < Program.MainData.ProcRunPolicyData.CpuNum; i++)
                        {
                            // Writing through Value reaches the stored policy because the array is
                            // a reference shared by the copy.
                            procRunPolicy.Value.chCpuCore[i] = 1; //默认使用全部CPU
                        }
                    }
                    OnPropertyChanged("RunStrategyThreadNum");
                }
               
                return procRunPolicy;
            }
            set
            {
                // An equal policy is ignored, so it raises no notification and sets no change
                // flag.
                if (!procRunPolicy.HasValue || !procRunPolicy.Value.Equals(value))
                {
                    procRunPolicy = value;
                    OnPropertyChanged("RunStrategyThreadNum");

                    // Drops the CPU list so that it is rebuilt against the new policy on the next
                    // read.
                    RunStrategyCpus = null;

                    ProcedureRunData._bRunStrategyChange = true;//流程配置有改变
                }
            }
        }
    }
}
