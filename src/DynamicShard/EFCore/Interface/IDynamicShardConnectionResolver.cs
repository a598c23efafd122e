using TelteLin.DynamicShard.Models;

namespace TelteLin.DynamicShard.EFCore.Interface
{
    /// <summary>
    /// 分库连接解析
    /// </summary>
    public interface IDynamicShardConnectionResolver<TDbContext>
    {
        /// <summary>
        /// 解析当前请求的分库分表选项
        /// </summary>
        DynamicShardOption GetConnection();
    }
}
