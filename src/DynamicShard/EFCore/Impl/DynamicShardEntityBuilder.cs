/*
 * Re-maps the table of each scanned entity type using the current shard option. The option is read
 * while the model is being built, so it must already be resolved for the request by the time
 * OnModelCreating runs.
 */
using TelteLin.DynamicShard.EFCore.Interface;
using TelteLin.DynamicShard.Models;
using TelteLin.DynamicShard.Models.Enum;
using Microsoft.EntityFrameworkCore;

namespace TelteLin.DynamicShard.EFCore.Impl
{
    /// <summary>
    /// 实体表名为{TablePrefix}{表名}，PostgreSql与SqlServer的架构为dbo{SchemaPostfix}，MySql不设架构
    /// </summary>
    public class DynamicShardEntityBuilder<TDbContext> : IDynamicShardEntityBuilder<TDbContext> where TDbContext : DbContext
    {
        private readonly IDynamicShardEntityScaner<TDbContext> dynamicShardEntityScaner;
        private readonly DynamicShardOption dynamicShardOption;

        public DynamicShardEntityBuilder(IDynamicShardEntityScaner<TDbContext> dynamicShardEntityScaner, DynamicShardOption dynamicShardOption)
        {
            this.dynamicShardEntityScaner = dynamicShardEntityScaner;
            this.dynamicShardOption = dynamicShardOption;
        }

        public void BuildEntities(ModelBuilder modelBuilder)
        {
            // A SchemaPostfix of "_c" gives the schema "dbo_c". For Mysql, or any other type, the
            // schema is null, so ToTable sets no schema.
            var schema = dynamicShardOption.ConnectionType is ConnectionType.SqlServer or ConnectionType.PostgreSql
                ? $"dbo{dynamicShardOption.SchemaPostfix}"
                : null;
            foreach (var entityType in dynamicShardEntityScaner.ScanEntities())
            {
                var entity = modelBuilder.Entity(entityType);
                // GetTableName still returns the convention name here, such as Orders from the
                // DbSet property. With the prefix "c_" that becomes c_Orders.
                entity.ToTable($"{dynamicShardOption.TablePrefix}{entity.Metadata.GetTableName()}", schema);
            }
        }
    }
}
