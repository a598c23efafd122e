/*
 * Registers EF Core sharding for a context type: the shard helpers go in as scoped services, a
 * settings factory goes in as a singleton, and the context is added through AddDbContext. Each
 * time the context's options are built, the resolver's GetConnection returns the shard's
 * DynamicShardOption. The settings' DbContextOptionDelegate turns that option into provider,
 * migration-history and service-replacement settings. ConfigShardingConnectionType sets that
 * default delegate before the caller's action runs, so the action can change or replace it.
 * DbContextOptionsBuilderSetting picks the provider from ConnectionType, and
 * DbContextOptionsBuilderMigrationHistory names the prefixed history table.
 */
using TelteLin.DynamicShard.Core.Impl;
using TelteLin.DynamicShard.Core.Interface;
using TelteLin.DynamicShard.EFCore;
using TelteLin.DynamicShard.EFCore.Impl;
using TelteLin.DynamicShard.EFCore.Interface;
using TelteLin.DynamicShard.Models;
using TelteLin.DynamicShard.Models.Enum;
using TelteLin.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer.Infrastructure.Internal;
using Microsoft.EntityFrameworkCore.SqlServer.Migrations.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure.Internal;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure.Internal;

namespace TelteLin.DynamicShard.Core.Extension
{
    /// <summary>
    /// 分库分表封装
    /// </summary>
    public static class DynamicShardCoreExtension
    {
        /// <summary>
        /// IOC注入分库分表
        /// </summary>
        /// <typeparam name="TDbContext"></typeparam>
        /// <param name="services"></param>
        /// <param name="dynamicSettingsFunc"></param>
        /// <returns></returns>
        public static IServiceCollection AddDynamicSharding<TDbContext>(this IServiceCollection services, Action<DynamicShardSettings<TDbContext>> dynamicSettingsFunc) where TDbContext : DbContext, IDynamicShardtDbContext
        {
            services.AddHttpContextAccessor();
            services.AddScoped<DynamicShardInfo>();
            services.AddScoped<DynamicShardOption>();
            // TryAddScoped keeps any implementation already registered for these interfaces, so
            // callers can register their own before this call; the two AddScoped lines above add a
            // registration on every call.
            services.TryAddScoped<IDynamicShardInfoGenerator, DynamicShardInfoGenerator>();
            services.TryAddScoped<IDynamicShardConnectionResolver<TDbContext>, DynamicShardConnectionResolver<TDbContext>>();
            services.TryAddScoped<IDynamicShardEntityBuilder<TDbContext>, DynamicShardEntityBuilder<TDbContext>>();
            services.TryAddScoped<IDynamicShardEntityScaner<TDbContext>, DynamicShardEntityScaner<TDbContext>>();
            #region 注入配置项
            // This registers a factory, so the settings object and its delegate are built on first
            // resolve and then shared by every context for the provider's lifetime.
            services.AddSingleton(ConfigShardingConnectionType(dynamicSettingsFunc));
            #endregion
            #region 手动替换注入数据库类型
            // The options lambda runs whenever the context's options are built, so each scope's
            // resolver can supply a different connection.
            services.AddDbContext<TDbContext>((serviceProvider, options) =>
            {
                var importOptions = serviceProvider.GetRequiredService<DynamicShardSettings<TDbContext>>();
                var dynamicShardConnectionResolver = serviceProvider.GetRequiredService<IDynamicShardConnectionResolver<TDbContext>>();
                // The delegate receives the option returned by the resolver, and its
                // ConnectionName and ConnectionType decide the provider.
                var dynamicShardOption = dynamicShardConnectionResolver.GetConnection();
                // If there are no settings, or the delegate on the next line is null, the builder
                // is left unconfigured.
                if (importOptions == null) return;
                importOptions.DbContextOptionDelegate?.Invoke(dynamicShardOption, options);
            });
            #endregion
            return services;
        }

        /// <summary>
        /// 手动替换注入ConnectionType
        /// </summary>
        /// <typeparam name="TDbContext"></typeparam>
        /// <param name="dynamicShardSettingsAction"></param>
        internal static Func<IServiceProvider, DynamicShardSettings<TDbContext>> ConfigShardingConnectionType<TDbContext>(this Action<DynamicShardSettings<TDbContext>> dynamicShardSettingsAction) where TDbContext : DbContext, IDynamicShardtDbContext
        {
            return new Func<IServiceProvider, DynamicShardSettings<TDbContext>>((serviceProvider) =>
            {
                // The default delegate is assigned before the caller's action runs, so the action
                // sees it and may wrap or overwrite it.
                var importOptions = new DynamicShardSettings<TDbContext>()
                {
                    DbContextOptionDelegate = (dynamicShardOption, optionsBuilder) =>
                    {
                        // A null or empty connection string stops setup with error code 63000
                        // before any provider is chosen.
                        if (string.IsNullOrEmpty(dynamicShardOption.ConnectionName))
                        {
                            throw new CommonException(new ResponceBody(63000, "连接字符串不能为空", null));
                        }

                        DbContextOptionsBuilderSetting(optionsBuilder, dynamicShardOption);
                        // Both replacements apply to every context built through this delegate,
                        // whichever provider was chosen above.
                        optionsBuilder.ReplaceService<IModelCacheKeyFactory, DynamicShardModelCacheKeyFactory<TDbContext>>();
                        optionsBuilder.ReplaceService<IMigrationsAssembly, DynamicShardMigrationAssembly>();
                        //每个分表的模型与迁移快照的表名不同，不视为待迁移的模型变更
                        optionsBuilder.ConfigureWarnings(warnings => warnings.Ignore(RelationalEventId.PendingModelChangesWarning));
                    }
                };
                // A null action leaves the default settings unchanged.
                dynamicShardSettingsAction?.Invoke(importOptions);
                return importOptions;
            });
        }


        /// <summary>
        /// Optionbuilder设置
        /// </summary>
        /// <param name="dbContextOptionsBuilder"></param>
        /// <param name="dynamicShardOption"></param>
        internal static void DbContextOptionsBuilderSetting(this DbContextOptionsBuilder dbContextOptionsBuilder, DynamicShardOption dynamicShardOption)
        {
            // ConnectionType.None, or any value without a case, adds no provider and leaves the
            // builder without a database provider.
            switch (dynamicShardOption.ConnectionType)
            {
                case ConnectionType.Mysql:
                    // ServerVersion.AutoDetect opens a connection to the server to read its
                    // version each time this code runs.
                    dbContextOptionsBuilder.UseMySql(dynamicShardOption.ConnectionName, ServerVersion.AutoDetect(dynamicShardOption.ConnectionName), builder =>
                    {
                        builder.DbContextOptionsBuilderMigrationHistory<MySqlDbContextOptionsBuilder, MySqlOptionsExtension>(dynamicShardOption);
                    });
                    break;
                case ConnectionType.PostgreSql:
                    dbContextOptionsBuilder.UseNpgsql(dynamicShardOption.ConnectionName, builder =>
                    {
                        builder.DbContextOptionsBuilderMigrationHistory<NpgsqlDbContextOptionsBuilder, NpgsqlOptionsExtension>(dynamicShardOption);
                    });
                    break;
                case ConnectionType.SqlServer:
                    dbContextOptionsBuilder.UseSqlServer(dynamicShardOption.ConnectionName, builder =>
                    {
                        builder.DbContextOptionsBuilderMigrationHistory<SqlServerDbContextOptionsBuilder, SqlServerOptionsExtension>(dynamicShardOption);
                    });
                    break;
            }
        }

        internal static void DbContextOptionsBuilderMigrationHistory<TBuilder, TExtension>(this RelationalDbContextOptionsBuilder<TBuilder, TExtension> relationalDbContextOptionsBuilder, DynamicShardOption dynamicShardOption) where TBuilder : RelationalDbContextOptionsBuilder<TBuilder, TExtension> where TExtension : RelationalOptionsExtension, new()
        {
            // This is called from inside one provider's configuration, so the case taken matches
            // the provider chosen in DbContextOptionsBuilderSetting.
            switch (dynamicShardOption.ConnectionType)
            {
                case ConnectionType.Mysql:
                    // MySQL gets only a table name, so a TablePrefix of "s1_" gives the history
                    // table s1_EFMigrationHistory.
                    relationalDbContextOptionsBuilder.MigrationsHistoryTable($"{dynamicShardOption.TablePrefix}EFMigrationHistory");
                    break;
                case ConnectionType.SqlServer:
                case ConnectionType.PostgreSql:
                    // SQL Server and PostgreSQL also get a schema: a SchemaPostfix of "_2" puts
                    // s1_EFMigrationHistory in schema dbo_2, which keeps each shard's migration
                    // history apart.
                    relationalDbContextOptionsBuilder.MigrationsHistoryTable($"{dynamicShardOption.TablePrefix}EFMigrationHistory", $"dbo{dynamicShardOption.SchemaPostfix}");
                    break;
            }

        }
    }
}
