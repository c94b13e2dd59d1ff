/*
 * Drives the program's ZeroMQ command channels from a test-side REQ socket and checks their
 * replies, their shutdown and their choice of port. OpenRequestSocket and Request form the client
 * side: each Request sends one command string and blocks for its one reply, which a REQ socket
 * requires before it can send again. Program.StartCommandChannel and Program.DoClose bracket each
 * channel. RecordingCommand replaces the socket send, so the handler's output can be inspected
 * without a peer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Dorderix.Util;
using VisionMaster;
using VM.Core;
using VM.Utility;
using Xunit;

public class ChannelTests
{
    /// <summary>
    /// These are libzmq's REQ socket type and receive-timeout option. The 5000 ms timeout makes a
    /// missing reply fail the test instead of hanging it.
    /// </summary>
    private const int ZMQ_REQ = 3;
    private const int ZMQ_RCVTIMEO = 27;

    private static IntPtr OpenRequestSocket(out IntPtr context)
    {
        context = Libzmq.zmq_ctx_new();
        IntPtr socket = Libzmq.zmq_socket(context, ZMQ_REQ);
        int timeout = 5000;
        Libzmq.zmq_setsockopt(socket, ZMQ_RCVTIMEO, ref timeout, 4);
        return socket;
    }

    private static string Request(IntPtr socket, string msg)
    {
        Libzmq.zmq_send(socket, msg, (uint)msg.Length + 1, 0);
        IntPtr buffer = Marshal.AllocHGlobal(1024);
        try
        {
            // zmq_recv returns the message's full size even when the message was cut to the
            // 1024-byte buffer, so the copy is clamped. A timeout returns -1, which trips the
            // assert.
            int size = Libzmq.zmq_recv(socket, buffer, 1024, 0);
            Assert.True(size > 0, "no reply");
            byte[] data = new byte[Math.Min(size, 1024)];
            Marshal.Copy(buffer, data, 0, data.Length);
            return StringUtil.UTF8GetString(data);
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    [Fact]
    public void ClientCommandsGetOneReplyEach()
    {
        // Saving to a path and then deleting the file leaves the solution pointing at a path with
        // no file, so the later save command can be shown to recreate it.
        string path = Path.Combine(Path.GetTempPath(), "channel-" + Guid.NewGuid() + ".sol");
        VmSolution.Instance.Save(path);
        File.Delete(path);

        BaseZmqCommand channel = Program.StartCommandChannel("tcp://127.0.0.1:9");
        Assert.True(channel.connectSuccess);
        IntPtr context;
        IntPtr socket = OpenRequestSocket(out context);
        try
        {
            // The client connects to the address the channel reports, not to the one passed in.
            Assert.Equal(0, Libzmq.zmq_connect(socket, channel.localAddress));

            int save = 0x0ABC0009;
            // A reply repeats the command code and the second field, then adds a result field,
            // which is 0 on success.
            Assert.Equal(save + "*1*0", Request(socket, save + "*1"));
            Assert.True(File.Exists(path));

            int load = 0x0ABC000A;
            Assert.Equal(load + "*1*0", Request(socket, load + "*1*" + path));
            Assert.Equal(path, VmSolution.Instance.SolutionPath);
            Assert.Equal(load + "*1*" + VmSolution.ErrSolutionFile, Request(socket, load + "*1*" + path + ".missing"));

            int start = 0x0ABC0000;
            // The start command's reply carries 2 as its second field and adds the channel's own
            // address after the result.
            Assert.Equal(start + "*2*0*" + channel.localAddress, Request(socket, start + "*2"));

            int unsupported = 0x0ABC0003;
            Assert.Equal(unsupported + "*1*" + SdkCommandHandler.ErrorUnsupportedCommand, Request(socket, unsupported + "*1"));
            // A message that is not in the starred form still gets a reply, with zeros in front of
            // the error code.
            Assert.Equal("0*0*" + SdkCommandHandler.ErrorUnsupportedCommand, Request(socket, "hello"));
        }
        finally
        {
            Libzmq.zmq_close(socket);
            Libzmq.zmq_ctx_shutdown(context);
            File.Delete(path);
            Program.DoClose();
        }
    }

    [Fact]
    public async Task ClosingWhileTheLoopWaitsEndsTheLoop()
    {
        // A close that fell into the loop's receive aborted the process; the rounds vary that moment.
        for (int i = 0; i < 16; i++)
        {
            BaseZmqCommand channel = Program.StartCommandChannel("tcp://127.0.0.1:9");
            // Rounds 0 to 15 wait 100 to 850 ms before closing, so the close lands at different
            // points of the loop.
            Thread.Sleep(100 + 50 * i);
            Program.DoClose();
            // The loop task has to finish within 5 s of the close; otherwise Task.Delay wins and
            // Assert.Same fails.
            Assert.Same(channel.zmqTask, await Task.WhenAny(channel.zmqTask, Task.Delay(5000)));
        }
    }

    private class RecordingCommand : BaseZmqCommand
    {
        public List<string> Sent = new List<string>();

        public override void SendMessage(string msg)
        {
            Sent.Add(msg);
        }
    }

    [Fact]
    public void TimeoutPassSendsNothing()
    {
        RecordingCommand command = new RecordingCommand();
        // Only what the handler's constructor attaches to command links the two; the instance
        // itself is not kept.
        new SdkCommandHandler(command);
        // Per the test's name, a default ZmqResult is a timeout pass, and it must produce no
        // reply.
        command.OnZmqReceived(new ZmqResult());
        Assert.Empty(command.Sent);
    }

    [Fact]
    public async Task SecondTransportTakesAFreePortAndDeliversMessages()
    {
        TcpListener holder = null;
        try
        {
            // If port 6000 is free, the test holds it so the new command has to pick a later port.
            // The listener is stopped only after the command has bound.
            holder = new TcpListener(IPAddress.Loopback, 6000);
            holder.Start();
        }
        catch (SocketException)
        {
            // Port 6000 is held by another program already, which is what this test needs.
        }

        LorvotecMQCommand command = new LorvotecMQCommand();
        holder?.Stop();
        Assert.True(command.connectSuccess);
        // The port is parsed from the text after the last colon of localAddress.
        Assert.True(int.Parse(command.localAddress.Substring(command.localAddress.LastIndexOf(':') + 1)) > 6000);

        string[] received = null;
        ManualResetEventSlim got = new ManualResetEventSlim();
        command.OnZmqReceived = r =>
        {
            // Only successful results are recorded; other passes leave received null and the event
            // unset.
            if (r.Ok)
            {
                received = r.Command;
                got.Set();
            }
        };
        Task loop = command.CallReceived();

        IntPtr context;
        IntPtr socket = OpenRequestSocket(out context);
        try
        {
            Libzmq.zmq_connect(socket, command.localAddress);
            string msg = "1*2*abc";
            // The starred message must arrive split on its separators into three fields.
            Libzmq.zmq_send(socket, msg, (uint)msg.Length + 1, 0);
            Assert.True(got.Wait(5000));
            Assert.Equal(new[] { "1", "2", "abc" }, received);
        }
        finally
        {
            Libzmq.zmq_close(socket);
            Libzmq.zmq_ctx_shutdown(context);
        }

        // Dispose has to end the receive loop, and the loop task must complete within 5 s.
        command.Dispose();
        Assert.Same(loop, await Task.WhenAny(loop, Task.Delay(5000)));
    }
}
