/*
 * Defines a base messaging endpoint whose send, connect and dispose members do nothing until a
 * subclass overrides them, plus the result type handed to receive callbacks. Both SendExcute
 * overloads build one text message by joining their values with '*' and pass it to SendMessage, so
 * the message goes wherever the override sends it.
 */
using System;
using System.Threading.Tasks;
using VM.Core;

namespace VisionMaster
{
    public class ZmqResult
    {
        public bool Ok { get; set; }

        public string[] Command { get; set; }
    }



    public class BaseZmqCommand : IDisposable
    {
        public IntPtr socket;

        public bool connectSuccess { get; set; }

        public string localAddress { get; set; }

        public Task zmqTask;

        public OnZmqReceived OnZmqReceived = null;

        public virtual void SendMessage(string msg)
        {
        }

        public virtual int Connect(string address)
        {
            return 0;
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// 发送执行命令
        /// </summary>
        public void SendExcute(int cmd ,int flag, int errorCode,string strArg = null)
        {
            string msg = "";
            // Example: cmd 1, flag 2 and errorCode 0 give "1*2*0" without strArg and "1*2*0*abc"
            // with strArg "abc"; an empty strArg still adds a trailing '*'.
            if(strArg == null)
            {
                msg = cmd.ToString() + "*" + flag.ToString() + "*" + errorCode.ToString();
            }
            else
            {
                msg = cmd.ToString() + "*" + flag.ToString() + "*" + errorCode.ToString() +"*" + strArg;
            }

            SendMessage(msg);
        }

        /// <summary>
        /// 发送执行命令
        /// </summary>
        public void SendExcute(int cmd, int flag, string msg)
        {
            string strMsg = cmd.ToString() + "*" + flag.ToString() + "*" + msg;

            SendMessage(strMsg);
        }

    }
}
