using Microsoft.EntityFrameworkCore;

namespace TelteLin.DynamicShard.EFCore.Interface
{
    /// <summary>
    /// 分表实体映射
    /// </summary>
    public interface IDynamicShardEntityBuilder<TDbContext>
    {
        /// <summary>
        /// 按当前分表选项映射实体的表名与架构，在OnModelCreating中调用
        /// </summary>
        void BuildEntities(ModelBuilder modelBuilder);
    }
}
