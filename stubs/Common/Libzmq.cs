// Stand-in for the message-queue wrapper library: zmq_* and the vendor's Lorvotec* calls, both on the real libzmq.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Dorderix.Util
{
    public static class Libzmq
    {
        private const int ZMQ_LINGER = 17;
        private const int ZMQ_RCVTIMEO = 27;
        private const int LorvotecBufferSize = 65536;
        private const int EINTR = 4;

        // Native calls; size_t parameters are passed as UIntPtr.
        private static class Native
        {
            [DllImport("libzmq")]
            public static extern IntPtr zmq_ctx_new();

            [DllImport("libzmq")]
            public static extern int zmq_ctx_shutdown(IntPtr context);

            [DllImport("libzmq")]
            public static extern int zmq_ctx_term(IntPtr context);

            [DllImport("libzmq")]
            public static extern IntPtr zmq_socket(IntPtr context, int type);

            [DllImport("libzmq")]
            public static extern int zmq_setsockopt(IntPtr socket, int option, ref int value, UIntPtr size);

            [DllImport("libzmq")]
            public static extern int zmq_getsockopt(IntPtr socket, int option, byte[] value, ref UIntPtr size);

            [DllImport("libzmq")]
            public static extern int zmq_bind(IntPtr socket, string endpoint);

            [DllImport("libzmq")]
            public static extern int zmq_connect(IntPtr socket, string endpoint);

            [DllImport("libzmq", SetLastError = true)]
            public static extern int zmq_recv(IntPtr socket, IntPtr buffer, UIntPtr len, int flags);

            [DllImport("libzmq")]
            public static extern int zmq_send(IntPtr socket, byte[] buffer, UIntPtr len, int flags);

            [DllImport("libzmq")]
            public static extern int zmq_close(IntPtr socket);
        }

        public static IntPtr zmq_ctx_new()
        {
            return Native.zmq_ctx_new();
        }

        public static IntPtr zmq_socket(IntPtr context, int type)
        {
            return Native.zmq_socket(context, type);
        }

        public static int zmq_setsockopt(IntPtr socket, int option, ref int value, int size)
        {
            return Native.zmq_setsockopt(socket, option, ref value, (UIntPtr)size);
        }

        public static int zmq_bind(IntPtr socket, string endpoint)
        {
            return Native.zmq_bind(socket, endpoint);
        }

        // Reads a string option (such as ZMQ_LAST_ENDPOINT, 32) up to its first zero byte.
        public static int zmq_getsockopt(IntPtr socket, int option, ref string value)
        {
            byte[] buffer = new byte[256];
            UIntPtr size = (UIntPtr)buffer.Length;
            int ret = Native.zmq_getsockopt(socket, option, buffer, ref size);
            if (ret == 0)
            {
                int len = Array.IndexOf(buffer, (byte)0, 0, (int)size);
                value = Encoding.UTF8.GetString(buffer, 0, len < 0 ? (int)size : len);
            }
            return ret;
        }

        public static int zmq_connect(IntPtr socket, string endpoint)
        {
            return Native.zmq_connect(socket, endpoint);
        }

        // Under Mono the runtime's own signals can break a waiting receive (EINTR); it is started again.
        public static int zmq_recv(IntPtr socket, IntPtr buffer, int len, int flags)
        {
            int size;
            do
            {
                size = Native.zmq_recv(socket, buffer, (UIntPtr)len, flags);
            }
            while (size < 0 && Marshal.GetLastWin32Error() == EINTR);
            return size;
        }

        // Sends the message's bytes in the system default code page and a zero byte, len bytes in all.
        public static int zmq_send(IntPtr socket, string msg, uint len, int flags)
        {
            byte[] bytes = Encoding.Default.GetBytes(msg);
            byte[] buffer = new byte[Math.Max(len, bytes.Length + 1)];
            Array.Copy(bytes, buffer, bytes.Length);
            return Native.zmq_send(socket, buffer, (UIntPtr)len, flags);
        }

        // Closes the socket, with the context and buffer it owns (a Lorvotec socket's).
        public static int zmq_close(IntPtr socket)
        {
            OpenSocket entry = Remove(socket);
            int ret = Native.zmq_close(socket);
            if (entry != null)
            {
                Native.zmq_ctx_term(entry.Context);
                Marshal.FreeHGlobal(entry.Buffer);
            }
            return ret;
        }

        public static int zmq_ctx_shutdown(IntPtr context)
        {
            return Native.zmq_ctx_shutdown(context);
        }

        public static int zmq_ctx_term(IntPtr context)
        {
            return Native.zmq_ctx_term(context);
        }

        // What the wrapper keeps for an open Lorvotec socket.
        private class OpenSocket
        {
            public IntPtr Context;
            public IntPtr Buffer;
        }

        private static readonly Dictionary<IntPtr, OpenSocket> _sockets = new Dictionary<IntPtr, OpenSocket>();

        private static IntPtr Register(IntPtr socket, OpenSocket entry)
        {
            if (socket != IntPtr.Zero)
            {
                lock (_sockets)
                {
                    _sockets[socket] = entry;
                }
            }
            return socket;
        }

        private static OpenSocket Find(IntPtr socket)
        {
            lock (_sockets)
            {
                OpenSocket entry;
                _sockets.TryGetValue(socket, out entry);
                return entry;
            }
        }

        private static OpenSocket Remove(IntPtr socket)
        {
            lock (_sockets)
            {
                OpenSocket entry;
                if (_sockets.TryGetValue(socket, out entry))
                    _sockets.Remove(socket);
                return entry;
            }
        }

        public static IntPtr LorvotecCreate(int type, ref int result)
        {
            IntPtr context = Native.zmq_ctx_new();
            IntPtr socket = Native.zmq_socket(context, type);
            if (socket == IntPtr.Zero)
            {
                Native.zmq_ctx_term(context);
                result = -1;
                return IntPtr.Zero;
            }
            // Unsent messages are dropped on close, so closing never waits.
            int linger = 0;
            Native.zmq_setsockopt(socket, ZMQ_LINGER, ref linger, (UIntPtr)4);
            result = 0;
            return Register(socket, new OpenSocket { Context = context, Buffer = Marshal.AllocHGlobal(LorvotecBufferSize) });
        }

        // Option 0 is the receive timeout in ms.
        public static int LorvotecSetSocketOpt(IntPtr socket, int option, ref int value, int size)
        {
            return zmq_setsockopt(socket, option == 0 ? ZMQ_RCVTIMEO : option, ref value, size);
        }

        public static int LorvotecBind(IntPtr socket, string endpoint)
        {
            return Native.zmq_bind(socket, endpoint);
        }

        public static int LorvotecConnect(IntPtr socket, string endpoint)
        {
            return Native.zmq_connect(socket, endpoint);
        }

        // Receives one message into the socket's own buffer; 0 when one came, -1 otherwise.
        public static int LorvotecReceive(IntPtr socket, ref IntPtr buffer, ref int bytes)
        {
            OpenSocket entry = Find(socket);
            if (entry == null)
                return -1;
            int size = zmq_recv(socket, entry.Buffer, LorvotecBufferSize, 0);
            if (size < 0)
                return -1;
            buffer = entry.Buffer;
            bytes = Math.Min(size, LorvotecBufferSize);
            return 0;
        }

        public static int LorvotecSend(IntPtr socket, string msg, int flags)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(msg);
            return Native.zmq_send(socket, bytes, (UIntPtr)bytes.Length, flags);
        }

        // Closes the socket and its context and frees its buffer.
        public static int LorvotecClose(IntPtr socket)
        {
            return zmq_close(socket);
        }
    }
}
