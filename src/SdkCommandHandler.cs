/*
 * Hooks the channel's receive callback so that each message is split into a command number and a
 * flag, run through a switch that acts on the solution or the main window, and answered with
 * SendExcute. An exception thrown by an action becomes the reply's error code and does not leave
 * the callback. A close is held back until the reply has been sent.
 */
using System;
using System.Windows;
using Apps.Log;
using VM.Core;
using VM.PlatformSDKCS;
using VMControls.Interface;

namespace VisionMaster
{
    /// <summary>
    /// What a command channel hands on for each pass of its receive loop.
    /// </summary>
    public delegate void OnZmqReceived(ZmqResult result);

    /// <summary>
    /// Carries out the commands that a client program sends over the command channel and answers
    /// each request with one reply "cmd*flag*errorCode[*arg]".
    /// </summary>
    public class SdkCommandHandler
    {
        /// <summary>
        /// The reply's error code for a command this program does not carry out.
        /// </summary>
        public const int ErrorUnsupportedCommand = unchecked((int)0xE0000E01);

        /// <summary>
        /// The reply's error code for an action that failed without a VmException.
        /// </summary>
        public const int ErrorCommandFailed = unchecked((int)0xE0000E02);

        private readonly BaseZmqCommand _command;

        /// <summary>
        /// This replaces any callback the channel had. Program.StartCommandChannel keeps no
        /// reference to the handler, so the channel's delegate is what holds it.
        /// </summary>
        public SdkCommandHandler(BaseZmqCommand command)
        {
            _command = command;
            _command.OnZmqReceived = OnReceived;
        }

        public void OnReceived(ZmqResult result)
        {
            // A pass without a message (the receive timed out) needs no reply.
            if (result == null || !result.Ok)
            {
                return;
            }

            // Both start at 0, so a malformed message is still answered. For example, fields
            // ["7","x"] reply with cmd 7, flag 0 and ErrorUnsupportedCommand, and ["x","3"] reply
            // with cmd 0 and flag 0.
            int cmd = 0;
            int flag = 0;
            // A null command counts as an empty field list and goes to the malformed branch below.
            string[] fields = result.Command ?? new string[0];
            if (fields.Length < 2 || !int.TryParse(fields[0], out cmd) || !int.TryParse(fields[1], out flag))
            {
                _command.SendExcute(cmd, flag, ErrorUnsupportedCommand);
                return;
            }

            int errorCode = 0;
            string arg = null;
            // Only CMD_CLOSEPLATFORM sets this, because ClosePlatform exits the process and any
            // reply sent after it would never go out.
            Action afterReply = null;
            try
            {
                switch (cmd)
                {
                    case ZmqCommand.CMD_STARTPLATFORM:
                        arg = _command.localAddress;
                        break;
                    case ZmqCommand.CMD_CLOSEPLATFORM:
                        afterReply = ClosePlatform;
                        break;
                    case ZmqCommand.CMD_SHOWPLATFORM:
                        // This only queues the work on the dispatcher, so the reply reports
                        // success before the window is shown.
                        ShowPlatform();
                        break;
                    case ZmqCommand.CMD_STOPRUN:
                    case ZmqCommand.CMD_CONTINOUSRUNSTOP:
                        ((IVMRun)VmSolution.Instance).ContinuousRunEnable = false;
                        break;
                    case ZmqCommand.CMD_RUNONCE:
                        VmSolution.Instance.Run();
                        break;
                    case ZmqCommand.CMD_CONTINOUSRUNSTART:
                        ((IVMRun)VmSolution.Instance).ContinuousRunEnable = true;
                        break;
                    case ZmqCommand.CMD_STARTRUN:
                        // Starts the way the settings choose for a start: continuous or once.
                        if (Program.MainData.SoftWareData.RunState == 1)
                        {
                            ((IVMRun)VmSolution.Instance).ContinuousRunEnable = true;
                        }
                        else
                        {
                            VmSolution.Instance.Run();
                        }
                        break;
                    case ZmqCommand.CMD_SAVEPROJECT:
                        // An unsaved solution has no path and answers ErrorCommandFailed; no save
                        // dialog is opened.
                        if (string.IsNullOrEmpty(VmSolution.Instance.SolutionPath))
                        {
                            errorCode = ErrorCommandFailed;
                        }
                        else
                        {
                            VmSolution.Instance.Save(VmSolution.Instance.SolutionPath);
                        }
                        break;
                    case ZmqCommand.CMD_LOADPROJECT:
                        // The third field is the file to load; without it the reply is
                        // ErrorCommandFailed.
                        if (fields.Length < 3 || string.IsNullOrEmpty(fields[2]))
                        {
                            errorCode = ErrorCommandFailed;
                        }
                        else
                        {
                            ((IVMRun)VmSolution.Instance).ContinuousRunEnable = false;
                            VmSolution.Load(fields[2]);
                        }
                        break;
                    default:
                        errorCode = ErrorUnsupportedCommand;
                        break;
                }
            }
            catch (VmException ex)
            {
                // The client gets a VmException's own code unchanged; any other exception is
                // logged and answered with ErrorCommandFailed.
                errorCode = ex.errorCode;
            }
            catch (Exception ex)
            {
                LogHelper.Error("SDK command " + cmd + ": " + ex.Message);
                errorCode = ErrorCommandFailed;
            }

            _command.SendExcute(cmd, flag, errorCode, arg);
            // This runs after the reply. For a close it disposes the channel through DoClose and
            // exits with code 0.
            afterReply?.Invoke();
        }

        private static void ShowPlatform()
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                Application.Current.MainWindow?.Show();
                Application.Current.MainWindow?.Activate();
            }));
        }

        private static void ClosePlatform()
        {
            Program.DoClose();
            Environment.Exit(0);
        }
    }
}
