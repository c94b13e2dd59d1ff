/*
 * Checks that ProjectManager saves and loads solutions and keeps the recent list, using the shared
 * VmSolution and the RecentSolutions setting. Each test gets its own temporary folder, and
 * SaveTwoProcedures builds a two-procedure solution with a path in that folder. Dispose removes
 * that path from the recent list and puts back the setting as it was read when the instance was
 * made. It then starts a fresh solution and deletes the folder, so no state is left for the next
 * test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VisionMaster.Project;
using VM.Core;
using VM.Utility;
using Xunit;

public class ProjectManagerTests : IDisposable
{
    /// <summary>
    /// This is read when xUnit creates the instance for a test, before the test touches the
    /// setting.
    /// </summary>
    private readonly string _savedRecent = ConfigurationHelper.GetConfig("RecentSolutions");
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "pm-" + Guid.NewGuid().ToString("N"));
    private readonly string _solPath;

    public ProjectManagerTests()
    {
        Directory.CreateDirectory(_dir);
        _solPath = Path.Combine(_dir, "two.sol");
    }

    public void Dispose()
    {
        ProjectManager.RemoveRecentSolution(_solPath);
        ConfigurationHelper.SaveConfig("RecentSolutions", _savedRecent);
        VmSolution.CreateSolution();
        if (Directory.Exists(_dir))
        {
            Directory.Delete(_dir, true);
        }
    }

    private static int ProcedureCount()
    {
        return VmSolution.Instance.Modules.OfType<VmProcedure>().Count();
    }

    // Save as gives the solution its path; after that the program saves through SaveSolution.
    private void SaveTwoProcedures()
    {
        ProjectManager.GetInstance().CreateNewSolution();
        // The IDs and names are fixed, so the reload can be checked by name and order.
        VmSolution.Instance.Modules.Add(new VmProcedure { ID = 10000, Name = "A" });
        VmSolution.Instance.Modules.Add(new VmProcedure { ID = 10001, Name = "B" });
        VmSolution.Instance.Save(_solPath);
    }

    [Fact]
    public void SavedSolutionLoadsBackAndLeadsRecentList()
    {
        SaveTwoProcedures();
        Assert.True(ProjectManager.GetInstance().SaveSolution());
        ProjectManager.GetInstance().CreateNewSolution();
        // A new solution starts with no procedures, so any procedure found after loading came from
        // the file.
        Assert.Equal(0, ProcedureCount());

        Assert.True(ProjectManager.GetInstance().LoadSolution(_solPath));

        Assert.Equal(new[] { "A", "B" }, VmSolution.Instance.Modules.OfType<VmProcedure>().Select(p => p.Name));
        Assert.Equal(_solPath, VmSolution.Instance.SolutionPath);
        Assert.Equal(_solPath, ProjectManager.GetInstance().RecentlySolutions[0].SolutionPath);
        Assert.Equal("two.sol", ProjectManager.GetInstance().RecentlySolutions[0].FileName);
        Assert.Equal(1, ProjectManager.GetInstance().RecentlySolutions.Count(s => s.SolutionPath == _solPath));
        // Appending | to both sides makes the check exact on the first entry. For example,
        // x.sol|y.sol becomes x.sol|y.sol|, which starts with x.sol|, while x.sol2|y.sol| would
        // not.
        Assert.StartsWith(_solPath + "|", ConfigurationHelper.GetConfig("RecentSolutions") + "|");
    }

    [Fact]
    public void LoadingMissingFileFailsAndKeepsList()
    {
        string before = ConfigurationHelper.GetConfig("RecentSolutions");
        int count = ProjectManager.GetInstance().RecentlySolutions.Count;

        // A failed load must leave both the in-memory list and the stored setting untouched.
        Assert.False(ProjectManager.GetInstance().LoadSolution(Path.Combine(_dir, "missing.sol")));

        Assert.Equal(count, ProjectManager.GetInstance().RecentlySolutions.Count);
        Assert.Equal(before, ConfigurationHelper.GetConfig("RecentSolutions"));
    }

    [Fact]
    public void RemoveRecentSolutionDropsEntryAlsoFromSetting()
    {
        SaveTwoProcedures();
        Assert.True(ProjectManager.GetInstance().LoadSolution(_solPath));
        // A new ProjectManager is used as well as the singleton, so this checks what was kept in
        // the setting.
        Assert.Contains(new ProjectManager().RecentlySolutions, s => s.SolutionPath == _solPath);

        ProjectManager.RemoveRecentSolution(_solPath);

        Assert.DoesNotContain(ProjectManager.GetInstance().RecentlySolutions, s => s.SolutionPath == _solPath);
        Assert.DoesNotContain(new ProjectManager().RecentlySolutions, s => s.SolutionPath == _solPath);
    }

    [Fact]
    public async Task SaveSolutionRunsTaskOnlyAfterSuccessfulSave()
    {
        SaveTwoProcedures();
        int runs = 0;
        Task task = new Task(() => runs++);

        Assert.True(ProjectManager.GetInstance().SaveSolution(task));
        // SaveSolution starts the task after the save, and the task has 5 s to run.
        Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
        Assert.Equal(1, runs);

        // The solution's folder is gone, so the next save fails.
        Directory.Delete(_dir, true);
        Task notRun = new Task(() => runs++);
        Assert.False(ProjectManager.GetInstance().SaveSolution(notRun));
        // After a failed save the task is never started and stays Created.
        Assert.Equal(TaskStatus.Created, notRun.Status);
        Assert.Equal(1, runs);
    }
}
