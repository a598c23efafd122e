/*
 * Overrides how EF Core creates migration objects. If the migration class has a public constructor
 * that takes the context's runtime type, that constructor is called with the context this service
 * was built for. Otherwise creation falls back to the base path.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Internal;

namespace TelteLin.DynamicShard.EFCore
{
    /// <summary>
    /// 构造函数接收DbContext的迁移会得到当前分库分表的上下文，按其表名与架构迁移
    /// </summary>
    public class DynamicShardMigrationAssembly : MigrationsAssembly
    {
        /// <summary>
        /// This is the context instance handed to every migration built through the constructor
        /// path.
        /// </summary>
        private readonly DbContext context;

        public DynamicShardMigrationAssembly(ICurrentDbContext currentContext, IDbContextOptions options, IMigrationsIdGenerator idGenerator, IDiagnosticsLogger<DbLoggerCategory.Migrations> logger)
            : base(currentContext, options, idGenerator, logger)
        {
            context = currentContext.Context;
        }

        public override Migration CreateMigration(TypeInfo migrationClass, string activeProvider)
        {
            var constructor = migrationClass.GetConstructor(new[] { context.GetType() });
            if (constructor == null)
            {
                return base.CreateMigration(migrationClass, activeProvider);
            }

            var migration = (Migration)constructor.Invoke(new object[] { context });
            // This path skips base.CreateMigration, so the provider name has to be assigned to the
            // migration here.
            migration.ActiveProvider = activeProvider;
            return migration;
        }
    }
}
