/*
 * Thrown when a response's code field is not 200. It carries the numeric code and the server msg,
 * and ToString appends both to the message.
 */
using System;

namespace VelraTro.OpenYS
{
    /// <summary>
    /// 萤石服务器响应异常
    /// </summary>
    public class YSResponseException : Exception
    {
        public YSResponseException(string message, int code, string msg) : base(message)
        {
            Code = code;
            Msg = msg;
        }

        public int Code { get; }

        public string Msg { get; }

        public override string ToString() => $"{Message} code:{Code}  msg:{Msg}";
    }
}
