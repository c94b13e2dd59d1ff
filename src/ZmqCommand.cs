/*
 * Two endpoints implement the base class over native messaging calls: one calls libzmq directly
 * and binds to a system-chosen loopback port, the other uses a separate wrapper and binds to the
 * first free port from 6000 upward. Each constructor sets a 500 ms receive timeout, binds, and
 * records localAddress and connectSuccess for callers. A polling loop splits received text on '*'
 * into a ZmqResult and passes it to OnZmqReceived. Sends share a lock with receive and disposal.
 */
using System;
using Dorderix.Util;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Apps.Log;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using VM.Utility;

namespace VisionMaster
{
    public class ZmqCommand : BaseZmqCommand
    {
        bool _dispose;
        // Held while the socket is used and while it is closed, so that a Dispose on another
        // thread waits for a receive or send in progress.
        readonly object _socketLock = new object();
        private IntPtr context = IntPtr.Zero;
        internal const int CMD_STARTPLATFORM = 0x0ABC0000;
        internal const int CMD_CLOSEPLATFORM = 0x0ABC0001;
        internal const int CMD_SHOWPLATFORM = 0x0ABC0002;
        internal const int CMD_SHOWONEMODULE = 0x0ABC0003;
        internal const int CMD_STOPRUN = 0x0ABC0004;
        internal const int CMD_RUNONCE = 0x0ABC0005;
        internal const int CMD_CONTINOUSRUNSTART = 0x0ABC0006;
        internal const int CMD_CONTINOUSRUNSTOP = 0x0ABC0007;
        internal const int CMD_SETCONTINOUSRUNINTERVAL = 0x0ABC0008;
        internal const int CMD_SAVEPROJECT = 0x0ABC0009;
        internal const int CMD_LOADPROJECT = 0x0ABC000A;
        internal const int CMD_GETLOADPROGRESS = 0x0ABC000B;
        internal const int CMD_STARTRUN = 0x0ABC000C;
        internal const int CMD_GETPARAMVALUE = 0x0ABC000D;
        internal const int CMD_SETPARAMVALUE = 0x0ABC000E;
        /// <summary>
        /// From here the values repeat codes of the first group, e.g. CMD_SETFRONTENDEMBED and
        /// CMD_CONTINOUSRUNSTOP are both 0x0ABC0007.
        /// </summary>
        internal const int CMD_SETFRONTENDEMBED = 0x0ABC0007;
        internal const int CMD_CLOSEFRONTED = 0x0ABC0008;
        internal const int CMD_SHOWSAVESOLUTIONNAME = 0x0ABC0004;
        internal const int CMD_SHOWLOADSOLUTIONNAME = 0x0ABC0005;
        internal const int CMD_CLOSESOLUTION = 0x0ABC0006;
        internal const int CMD_GETPLATFORMSHOWSTATUS = 0x0ABC0009;
        internal const int CMD_ATTACHMULTIFRONTWND = 0x0ABC0010;
        internal const int CMD_SCREENFRONTWNDPIC = 0x0ABC0011;

        readonly System.Threading.CancellationTokenSource _tokenSource = new System.Threading.CancellationTokenSource();
        public ZmqCommand()
        {
            // Context and socket are created before any option is set; if an option or the bind
            // fails, the constructor returns early with connectSuccess false and the receive loop
            // never starts.
            context = Libzmq.zmq_ctx_new();
            socket = Libzmq.zmq_socket(context, 4);

            int timeout = 500;
            //设置接收数据超时时间为500ms
            if (0 != Libzmq.zmq_setsockopt(socket, 27, ref timeout, 4))
            {
                LogHelper.Error("二次开发模式启动:MQ超时设置失败！");
                connectSuccess = false;
                return;
            }
            // Zero linger makes close drop unsent messages instead of holding up the context
            // termination in Dispose.
            int linger = 0;
            if (0 != Libzmq.zmq_setsockopt(socket, 17, ref linger, 4))
            {
                LogHelper.Error("二次开发模式启动:Linger设置失败！");
                connectSuccess = false;
                return;
            }
            // The '*' port lets the library pick a free port, so the actual endpoint is known only
            // after it is read back below.
            if (0 != Libzmq.zmq_bind(socket, "tcp://127.0.0.1:*"))
            {
                LogHelper.Error("二次开发模式启动:MQ绑定失败");
                connectSuccess = false;
                return;
            }
            //获取socket信息（IP+Port)
            string strAddr = "";
            if (0 != Libzmq.zmq_getsockopt(socket, 32, ref strAddr))
            {
                LogHelper.Error("二次开发模式启动:MQ获取socket信息失败:");
                connectSuccess = false;
                return;
            }
            localAddress = strAddr;
            // The receive loop runs on the thread pool from here until disposal.
            zmqTask = Task.Run(() => CallReceived());
            connectSuccess = true;
        }

        public override int Connect(string address)
        {
            return Libzmq.zmq_connect(socket, address);
        }

        //接收
        public async Task CallReceived()
        {
            while (!_dispose)
            {
                // A new 1024-byte buffer is allocated on every pass and freed at the end of that
                // pass.
                IntPtr bufferPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(1024);
                // The receive call returns -1 when the 500 ms timeout passes with no message, so
                // the loop wakes regularly to check _dispose; once disposed it does not touch the socket.
                int size;
                lock (_socketLock)
                    size = _dispose ? -1 : Libzmq.zmq_recv(socket, bufferPtr, 1024, 0);
                ZmqResult result = new ZmqResult();
                // zmq_recv reports the full message length even when it is larger than the buffer,
                // so count limits the copy to 1024 bytes and any longer message is cut off.
                if (size > 0)
                {
                    //数据获取
                    int count = Math.Min(size, 1024);
                    byte[] recvData = new byte[count];
                    System.Runtime.InteropServices.Marshal.Copy(bufferPtr, recvData, 0, count);

                    result.Ok = true;
                    string recvStrData = StringUtil.UTF8GetString(recvData);
                    if (recvStrData != null)
                        result.Command = recvStrData.Split('*');
                }

                // The callback fires on every pass, including timeouts and empty messages, with Ok
                // false and Command null, so handlers must check Ok.
                if (this.OnZmqReceived != null)
                    this.OnZmqReceived(result);

                System.Runtime.InteropServices.Marshal.FreeHGlobal(bufferPtr);
                // With no traffic, one pass takes about 530 ms (the 500 ms timeout plus this 30 ms
                // pause); with steady traffic it takes about 30 ms plus the receive time.
                await Task.Delay(TimeSpan.FromMilliseconds(30), _tokenSource.Token);
            }
        }

        ~ZmqCommand() { Dispose(false); }
        public override void SendMessage(string msg)
        {
            // The length passed is the byte count in the system default encoding plus one, e.g. 6
            // for "1*2*0".
            lock (_socketLock)
                if (!_dispose) Libzmq.zmq_send(socket, msg, (uint)Encoding.Default.GetBytes(msg).Length + 1, 0);
        }

        void Dispose(bool dispose)
        {
            // The flag is set first so the loop and SendMessage stop using the socket; on the
            // finalizer path (false) only the flag is set and no native handle is released.
            if (_dispose) return; _dispose = true; if (dispose)
            {
                // The socket is closed, once a receive or send in progress has ended, before the
                // context is shut down and terminated.
                lock (_socketLock) { Libzmq.zmq_close(socket); Libzmq.zmq_ctx_shutdown(context); Libzmq.zmq_ctx_term(context); }
                VM.Utility.ReleaseHelper.RemoveEvents(this); //释放事件
            }
        }
        public override void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    }

    /// <summary>
    /// 二次开发通讯
    /// </summary>
    public class LorvotecMQCommand : BaseZmqCommand
    {
        bool _dispose;
        // Held while the socket and its buffer are used and while it is closed.
        readonly object _socketLock = new object();
        readonly System.Threading.CancellationTokenSource _tokenSource = new System.Threading.CancellationTokenSource();
        IntPtr receiveBufferPtr = IntPtr.Zero;
        /// <summary>
        /// This constructor neither sets linger nor starts CallReceived, so OnZmqReceived fires
        /// only after a caller starts the loop.
        /// </summary>
        public LorvotecMQCommand()
        {
            int result = -1;
            socket = Libzmq.LorvotecCreate(4, ref result);

            int timeout = 500;
            //设置接收数据超时时间为500ms
            if (0 != Libzmq.LorvotecSetSocketOpt(socket, 0, ref timeout, 4))
            {
                LogHelper.objLog.Error("二次开发模式启动:MQ超时设置失败！");
                connectSuccess = false;
                return;
            }
            // FindNextAvailableTCPPort returns -1 when it finds no port, and that value goes into
            // the URL unchanged.
            int nPort = FindNextAvailableTCPPort(6000);
            string url = @"tcp://127.0.0.1:" + nPort.ToString();
            LogHelper.objLog.Error("二次开发模式启动:获取空闲端口地址:" + url);
            if (0 != Libzmq.LorvotecBind(socket, url))
            {
                LogHelper.objLog.Error("二次开发模式启动:MQ绑定失败," + url);
                connectSuccess = false;
                return;
            }

            localAddress = url;
            connectSuccess = true;
        }

        public async Task CallReceived()
        {
            while (!_dispose)
            {
                int bytesReceived = 0;
                ZmqResult result = new ZmqResult();
                lock (_socketLock)
                {
                    // Data counts only when the call returns 0 and reports a positive length; the
                    // copy stays inside the lock so Dispose cannot close the socket while
                    // receiveBufferPtr is being read.
                    int nRet = _dispose ? -1 : Libzmq.LorvotecReceive(socket, ref receiveBufferPtr, ref bytesReceived);
                    if (bytesReceived > 0 && nRet == 0)
                    {
                        //数据获取
                        byte[] recvData = new byte[bytesReceived];
                        System.Runtime.InteropServices.Marshal.Copy(receiveBufferPtr, recvData, 0, bytesReceived);
                        result.Ok = true;
                        string recvStrData = StringUtil.UTF8GetString(recvData);
                        if (recvStrData != null)
                            result.Command = recvStrData.Split('*');
                    }
                }

                // As in ZmqCommand, the callback fires on every pass, with Ok false when nothing
                // arrived.
                if (this.OnZmqReceived != null)
                {
                    this.OnZmqReceived(result);
                }

                await Task.Delay(TimeSpan.FromMilliseconds(30), _tokenSource.Token);
            }
        }

        public override int Connect(string address)
        {
            return Libzmq.LorvotecConnect(socket, address);
        }

        public override void SendMessage(string msg)
        {
            // The wrapper is given the string alone, without a length.
            lock (_socketLock)
                if (!_dispose) Libzmq.LorvotecSend(socket, msg, 0);
        }

        ~LorvotecMQCommand() { Dispose(false); }

        void Dispose(bool dispose)
        {
            // On the finalizer path (false) only the flag is set.
            if (_dispose) return; _dispose = true; if (dispose)
            {
                // No context is created for this type, so closing the socket is the only native
                // release; it waits for a receive or send in progress.
                lock (_socketLock) Libzmq.LorvotecClose(socket);
                VM.Utility.ReleaseHelper.RemoveEvents(this); //释放事件
            }
        }

        public override void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

        /// <summary>
        /// 查找下一个空闲的TCP端口
        /// </summary>
        /// <returns>端口号</returns>
        private int FindNextAvailableTCPPort(int startPort)
        {
            // Takes one snapshot of the active TCP listeners and scans upward from startPort, so a
            // port taken after the snapshot can still be returned, and only listeners count as
            // busy. Example: with listeners on 6000 and 6001, the scan rejects 6000 and 6001 and
            // returns 6002.
            int nCheckPort = startPort;
            bool isAvailable = true;

            try
            {
                System.Net.NetworkInformation.IPGlobalProperties ipGlobalProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
                System.Net.IPEndPoint[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpListeners();

                do
                {
                    if (!isAvailable)
                    {
                        nCheckPort++;
                        isAvailable = true;
                    }

                    foreach (System.Net.IPEndPoint endpoint in tcpConnInfoArray)
                    {
                        if (endpoint.Port != nCheckPort) continue;
                        isAvailable = false;
                        break;
                    }
                } while (!isAvailable && nCheckPort < 65535);
                // If the scan reaches 65535 and that port is busy too, the method throws, and the
                // catch turns this and any query failure into -1.
                if (!isAvailable)
                    throw new System.ApplicationException("Not able to find a free TCP port.");

                return nCheckPort;
            }
            catch
            {
                return -1;
            }
        }
    }
}
