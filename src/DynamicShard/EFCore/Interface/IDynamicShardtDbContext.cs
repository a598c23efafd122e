using TelteLin.DynamicShard.Models;

namespace TelteLin.DynamicShard.EFCore.Interface
{
    /// <summary>
    /// 支持分库分表的DbContext
    /// </summary>
    public interface IDynamicShardtDbContext
    {
        /// <summary>
        /// 当前上下文所属的分库分表选项
        /// </summary>
        DynamicShardOption DynamicShardOption { get; }
    }
}
