/*
 * Builds EF Core's model cache key from the context type, provider type, table prefix, schema
 * postfix and design-time flag.
 */
using TelteLin.DynamicShard.EFCore.Interface;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace TelteLin.DynamicShard.EFCore
{
    /// <summary>
    /// 每个分库分表使用各自的EF模型
    /// </summary>
    public class DynamicShardModelCacheKeyFactory<TDbContext> : IModelCacheKeyFactory where TDbContext : DbContext
    {
        public object Create(DbContext context, bool designTime)
        {
            var option = (context as IDynamicShardtDbContext)?.DynamicShardOption;
            // ConnectionName is not part of the key, so shards that differ only in connection
            // share one built model.
            return (context.GetType(), option?.ConnectionType, option?.TablePrefix, option?.SchemaPostfix, designTime);
        }
    }
}
