/*
 * Turns the current HTTP request into the shard option for one DbContext type. The info generator
 * reads the request, and the named connection is looked up in the configured connections. The
 * table prefix and schema postfix are copied across as given. The result is written into the
 * injected DynamicShardOption, and that same instance is returned, so anything holding it sees the
 * update.
 */
using TelteLin.DynamicShard.Core.Interface;
using TelteLin.DynamicShard.EFCore.Interface;
using TelteLin.DynamicShard.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace TelteLin.DynamicShard.EFCore.Impl
{
    /// <summary>
    /// 由请求头解析分库连接、表前缀与架构后缀
    /// </summary>
    public class DynamicShardConnectionResolver<TDbContext> : IDynamicShardConnectionResolver<TDbContext> where TDbContext : DbContext
    {
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly IDynamicShardInfoGenerator dynamicShardInfoGenerator;
        private readonly DynamicShardSettings<TDbContext> dynamicShardSettings;
        private readonly DynamicShardOption dynamicShardOption;

        public DynamicShardConnectionResolver(IHttpContextAccessor httpContextAccessor, IDynamicShardInfoGenerator dynamicShardInfoGenerator, DynamicShardSettings<TDbContext> dynamicShardSettings, DynamicShardOption dynamicShardOption)
        {
            this.httpContextAccessor = httpContextAccessor;
            this.dynamicShardInfoGenerator = dynamicShardInfoGenerator;
            this.dynamicShardSettings = dynamicShardSettings;
            this.dynamicShardOption = dynamicShardOption;
        }

        public DynamicShardOption GetConnection()
        {
            var dynamicShardInfo = dynamicShardInfoGenerator.GenerateDynamicShardInfo(this, httpContextAccessor.HttpContext);
            // The provider type comes from configuration, not from the request, so it is the same
            // for every request.
            dynamicShardOption.ConnectionType = dynamicShardSettings.ConnectionType;
            // A missing or unknown connection name leaves ConnectionName null rather than
            // throwing. For example, "archive" with only "shop" configured gives null.
            dynamicShardOption.ConnectionName = dynamicShardInfo.ShardingConnection != null
                && dynamicShardSettings.Connections.TryGetValue(dynamicShardInfo.ShardingConnection, out var connectionString)
                ? connectionString
                : null;
            dynamicShardOption.TablePrefix = dynamicShardInfo.ShardingTable;
            dynamicShardOption.SchemaPostfix = dynamicShardInfo.ShardingSchema;
            return dynamicShardOption;
        }
    }
}
