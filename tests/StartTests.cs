/*
 * Checks three start-up decisions in Program: the licence stop in InitMainWindow, SDK mode from
 * the command line, and the service folder check. Each test restores what it changes, either the
 * command line or the registry key.
 */
using System.IO;
using Microsoft.Win32;
using VisionMaster;
using VM.PlatformSDKCS;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartStopsAtTheLicencePromptEachTime()
    {
        // The licence server stand-in refuses: the start stops with the not-activated code, also
        // when it is tried again at once (as App does after activation).
        for (int i = 0; i < 2; i++)
        {
            // Both rounds must throw the same code, so a refused start must leave nothing behind
            // that changes a second attempt.
            VmException ex = Assert.Throws<VmException>(() => Program.InitMainWindow());
            Assert.Equal(unchecked((int)0xE0000705), ex.errorCode);
            Assert.True(Program.IsNeedStartAuth(ex.errorCode));
        }
        // Other error codes do not call for the licence prompt.
        Assert.False(Program.IsNeedStartAuth(unchecked((int)0xE0000100)));
    }

    [Fact]
    public void SdkModeFollowsTheClientAddressOnTheCommandLine()
    {
        string[] saved = Program.CommandLineArgs;
        try
        {
            Program.CommandLineArgs = new[] { "App.exe", "tcp://127.0.0.1:5555" };
            Assert.True(Program.IsSdkMode());
            // Starting with tcp is not enough, because a solution file name is not a client
            // address.
            Program.CommandLineArgs = new[] { "App.exe", "tcp.sol" };
            Assert.False(Program.IsSdkMode());
        }
        finally
        {
            Program.CommandLineArgs = saved;
        }
    }

    [Fact]
    public void ServiceInstalledWithAQuotedPathIsFoundInTheStartFolder()
    {
        string key = @"SYSTEM\CurrentControlSet\Services\QuotedPathService";
        try
        {
            using (RegistryKey service = Registry.LocalMachine.CreateSubKey(key))
                service.SetValue("ImagePath", "\"" + Directory.GetCurrentDirectory() + @"\Server\EngineServer.exe"" -service");
            Assert.True(ServiceManager.CheckServiceDirectory("QuotedPathService"));
        }
        finally
        {
            // Passing false means no exception is thrown if the key was never created.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }
    }
}
