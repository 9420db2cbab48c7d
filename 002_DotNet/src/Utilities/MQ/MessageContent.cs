namespace DotNet.Utilities.MQ
{
    /// <summary>
    /// A struct, so each assignment or argument copies all five strings; setting a property on a
    /// copy leaves the original unchanged.
    /// </summary>
    public struct MessageContent
    {
        /// <summary>
        /// 消息主题
        /// </summary>
        public string Topic { get; set; }

        /// <summary>
        /// 消息Topic分组
        /// </summary>
        public string TopicFlag { get; set; }

        /// <summary>
        /// 消息的业务关键属性，请尽可能全局唯一。
        /// </summary>
        public string MessageKey { get; set; }

        /// <summary>
        /// 消息Id
        /// </summary>
        public string MessageID { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary>
        public string MessageBody { get; set; }
    }
}
