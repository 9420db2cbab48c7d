namespace DotNet.Manager
{
    /// <summary>
    /// 表管理类的接口
    /// </summary>
    public interface IBaseManager
    {
    }
}
