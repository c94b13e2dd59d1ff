/*
 * Round-trips the program's settings through SoftWareData, SolutionItemsData and ProcedureRunData,
 * and checks their effects outside the settings file. Saving software settings also registers or
 * removes the auto-start task, which is read back through the COM task scheduler, while the
 * auto-load solution is kept in the engine SDK. Both of these, like the setting keys, are read
 * first and restored in finally. The policy tests add a procedure with a fixed ID to the shared
 * solution, so each test removes it again and resets the static change flag.
 */
using System.Collections.Generic;
using System.Linq;
using Apps.Localization;
using TaskScheduler;
using VisionMaster;
using VisionMaster.AppMainWindow;
using VM.Core;
using VM.PlatformSDKCS;
using VM.Utility;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// These are the keys the software-settings test restores; each is matched by index to its
    /// saved old value.
    /// </summary>
    private static readonly string[] SoftwareKeys =
    {
        "IsAutoLaunch", "AutoLaunchDelayTime", "FrontendFirst", "IsMaximizedWhenFrontendIndependently", "IsAutoLoadPath",
        "AutoLoadPath", "AutoLoadSolPassword", "AutoLaunchAccess", "AutoLaunchRunState", "IsRunBackground"
    };

    // The logon delay of every task in the task-scheduler stand-in (the program registers only its auto-start task).
    private static List<string> AutoStartDelays()
    {
        ITaskFolder folder = new TaskSchedulerClass().GetFolder(@"\");
        // Task Scheduler trigger collections are 1-based, so Triggers[1] is the first trigger.
        // Delay is an ISO 8601 duration, for example PT15S for 15 seconds.
        return folder.GetTasks(0).Cast<IRegisteredTask>().Select(t => ((ILogonTrigger)t.Definition.Triggers[1]).Delay).ToList();
    }

    [Fact]
    public void SoftwareSettingsAreSavedAndLoaded()
    {
        // Old values are read before anything is written, so finally can restore them even if an
        // assert fails midway.
        string[] oldValues = SoftwareKeys.Select(ConfigurationHelper.GetConfig).ToArray();
        ImvsSdkDefine.IMVS_AUTO_LOAD_SOLUTION_INFO oldAutoLoad = ServerSDKManager.serverSDKManager.mVmInterfaceManager.GetAutoLoadSolution().Value;
        try
        {
            SoftWareData data = new SoftWareData
            {
                AutoStartEnable = true,
                DelayTime = 15,
                IsFronted = false,
                IsMaximizedWhenFrontendIndependently = true,
                IsRunBackground = false,
                SelectedAccessValue = AppLocalizationService.GetLang("操作员"),
                IsAutoLoad = true,
                SolPath = "/tmp/a.sol",
                SolPassword = "pw",
                RunState = 1
            };
            data.SaveSoftWareInfo();
            // Saving with auto start enabled registers exactly one task, and its delay comes from
            // DelayTime 15.
            Assert.Equal(new[] { "PT15S" }, AutoStartDelays());

            // A separate instance shows that the values come from storage, not from the object
            // that saved them.
            SoftWareData loaded = new SoftWareData();
            loaded.LoadSoftWareInfo();
            Assert.True(loaded.AutoStartEnable);
            Assert.Equal(15, loaded.DelayTime);
            Assert.False(loaded.IsFronted);
            Assert.True(loaded.IsMaximizedWhenFrontendIndependently);
            Assert.False(loaded.IsRunBackground);
            Assert.Equal(data.SelectedAccessValue, loaded.SelectedAccessValue);
            Assert.True(loaded.IsAutoLoad);
            Assert.Equal("/tmp/a.sol", loaded.SolPath);
            Assert.Equal("pw", loaded.SolPassword);
            Assert.Equal(1, loaded.RunState);

            data.AutoStartEnable = false;
            data.SaveSoftWareInfo();
            // Disabling auto start removes the task rather than leaving it with a changed trigger.
            Assert.Empty(AutoStartDelays());
        }
        finally
        {
            for (int i = 0; i < SoftwareKeys.Length; i++)
            {
                ConfigurationHelper.SaveConfig(SoftwareKeys[i], oldValues[i]);
            }
            ServerSDKManager.serverSDKManager.mVmInterfaceManager.SetAutoLoadSolution(oldAutoLoad);
        }
    }

    [Fact]
    public void SolutionListIsNumberedSavedAndLoaded()
    {
        string old = ConfigurationHelper.GetConfig("SolutionCommInfo");
        try
        {
            SolutionItemsData data = new SolutionItemsData();
            foreach (string name in new[] { "a", "b", "c" })
            {
                // Each AddCommand appends a new item to SolItems, which Last() then fills in.
                data.AddCommand.Execute(null);
                data.SolItems.Last().SolPath = "/tmp/" + name + ".sol";
                data.SolItems.Last().CommString = name;
                data.SolItems.Last().CommEnable = true;
            }
            // Deleting b, the middle item, renumbers the rest, so the indices go from 1,2,3 to
            // 1,2.
            data.SolItems[1].DeleteCommand.Execute(null);
            Assert.Equal(new[] { "1", "2" }, data.SolItems.Select(s => s.Index));
            data.SolItems[1].SolPassword = "pw";
            data.SaveSolInfo();

            SolutionItemsData loaded = new SolutionItemsData();
            loaded.LoadSolInfo();
            // The fields joined with | show that a and c kept their path, name and enable flag,
            // and that only c has a password.
            Assert.Equal(new[] { "1|/tmp/a.sol|a|True|", "2|/tmp/c.sol|c|True|pw" },
                loaded.SolItems.Select(s => s.Index + "|" + s.SolPath + "|" + s.CommString + "|" + s.CommEnable + "|" + s.SolPassword));

            // Deleting from a loaded list renumbers it too, so c moves from 2 to 1.
            loaded.SolItems[0].DeleteCommand.Execute(null);
            Assert.Equal("c", loaded.SolItems.Single().CommString);
            Assert.Equal("1", loaded.SolItems.Single().Index);
        }
        finally
        {
            ConfigurationHelper.SaveConfig("SolutionCommInfo", old);
        }
    }

    [Fact]
    public void GetSolItemSkipsDisabledItemsAndTakesTheFirst()
    {
        SolutionItemsData data = new SolutionItemsData();
        data.SolItems.Add(new SolItem { SolPath = "0", CommString = "x", CommEnable = false });
        data.SolItems.Add(new SolItem { SolPath = "1", CommString = "x", CommEnable = true });
        data.SolItems.Add(new SolItem { SolPath = "2", CommString = "x", CommEnable = true });
        // GetSolItem returns the first enabled item with a matching CommString. Item 0 is skipped
        // as disabled and item 1 wins over item 2, while an unmatched string gives null.
        Assert.Equal("1", data.GetSolItem("x").SolPath);
        Assert.Null(data.GetSolItem("y"));
    }

    [Fact]
    public void ProcedureWithoutSavedPolicyUsesEveryCpu()
    {
        ProcedureRunData runData = Program.MainData.ProcRunPolicyData;
        VmProcedure procedure = new VmProcedure { ID = 10901, Name = "p1" };
        // A procedure with no saved policy must default to CpuNum threads and one checked entry
        // for each CPU.
        VmSolution.Instance.Modules.Add(procedure);
        try
        {
            // The policies are rebuilt from the solution's current procedures, so the added
            // procedure gets an entry.
            runData.LoadRunPolicyConfig();
            ProcedureRunPolicy policy = runData.ProcedureRunPolicies.Single(p => p.ID == 10901);
            Assert.Equal((uint)runData.CpuNum, policy.RunStrategyThreadNum);
            Assert.Equal(runData.CpuNum, policy.RunStrategyCpus.Count);
            Assert.All(policy.RunStrategyCpus, cpu => Assert.True(cpu.IsChecked));
        }
        finally
        {
            VmSolution.Instance.Modules.Remove(procedure);
        }
    }

    [Fact]
    public void ChangedPolicyIsStoredAndReadBack()
    {
        ProcedureRunData runData = Program.MainData.ProcRunPolicyData;
        ImvsSdkDefine.IMVS_PROCEDURE_RUN_POLICY oldPolicy = ServerSDKManager.serverSDKManager.mSolutionManager.GetRunPolicy();
        VmProcedure procedure = new VmProcedure { ID = 10902, Name = "p2" };
        VmSolution.Instance.Modules.Add(procedure);
        try
        {
            runData.LoadRunPolicyConfig();
            // The flag is static and shared, so it is cleared first to show that the setter below
            // sets it.
            ProcedureRunData._bRunStrategyChange = false;
            ProcedureRunPolicy policy = runData.ProcedureRunPolicies.Single(p => p.ID == 10902);
            // One more than CpuNum, so the stored value cannot be mistaken for the default.
            uint threads = (uint)runData.CpuNum + 1;
            policy.RunStrategyThreadNum = threads;
            Assert.True(ProcedureRunData._bRunStrategyChange);
            policy.RunStrategyCpus[0].IsChecked = false;
            // Storing the policy clears the change flag.
            runData.SetRunPolicyConfig();
            Assert.False(ProcedureRunData._bRunStrategyChange);

            // A saved policy for the procedure's ID is used.
            runData.LoadRunPolicyConfig();
            ProcedureRunPolicy reloaded = runData.ProcedureRunPolicies.Single(p => p.ID == 10902);
            Assert.Equal(threads, reloaded.RunStrategyThreadNum);
            Assert.False(reloaded.RunStrategyCpus[0].IsChecked);
        }
        finally
        {
            VmSolution.Instance.Modules.Remove(procedure);
            // The SDK's run policy is put back as it was read before the test, and the flag is
            // cleared for later tests.
            ServerSDKManager.serverSDKManager.mSolutionManager.SetRunPolicy(oldPolicy);
            ProcedureRunData._bRunStrategyChange = false;
        }
    }
}
