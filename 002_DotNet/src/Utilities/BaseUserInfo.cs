/*
 * Plain holder for an operator's id and real name.
 */
namespace DotNet.Utilities
{
    /// <summary>
    /// 当前操作用户：其主键和姓名写入审计列
    /// </summary>
    public class BaseUserInfo
    {
        public string Id { get; set; }

        public string Realname { get; set; }
    }
}
