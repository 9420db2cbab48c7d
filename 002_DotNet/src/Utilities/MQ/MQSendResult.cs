/*
 * Carries the outcome of a message-queue send: the message id, a success flag and exception text.
 */
namespace DotNet.Utilities.MQ
{
    public class MQSendResult
    {
        /// <summary>
        /// Only msgId is required; the defaults describe a successful send with empty exception
        /// text, so a failure must pass sucess as false. The setters are internal, so other
        /// assemblies can only read these values.
        /// </summary>
        public MQSendResult(string msgId, bool sucess = true, string exceptionInfo = "")
        {
            this.MessageId = msgId;
            this.Sucess = sucess;
            this.ExceptionInfo = exceptionInfo;
        }

        /// <summary>
        /// 消息ID
        /// </summary>
        public string MessageId { get; internal set; }

        /// <summary>
        /// 表示是否发送成功
        /// </summary>
        public bool Sucess { get; internal set; }

        /// <summary>
        /// 异常信息
        /// </summary>
        public string ExceptionInfo { get; internal set; }
    }
}
