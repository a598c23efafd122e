/*
 * End-to-end tests for dynamic sharding. ShopContext builds its model through the entity builder,
 * the CreateOrders migration reads the table and schema from that live context, and each request
 * picks its shard through the ShardingConnection, ShardingTable and ShardingSchema headers. The
 * PostgreSQL and MariaDB cases need those servers running. The SQL Server case only builds options
 * and the model.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.DependencyInjection;
using TelteLin.DynamicShard.Core.Extension;
using TelteLin.DynamicShard.EFCore.Interface;
using TelteLin.DynamicShard.Models;
using TelteLin.DynamicShard.Models.Enum;
using TelteLin.Models;
using Xunit;

namespace TelteLin.Tests
{
    public class Order
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Exposes the injected DynamicShardOption, so the model cache key tells shards apart.
    /// OnModelCreating hands off to the entity builder, which reads the injected option.
    /// </summary>
    public class ShopContext : DbContext, IDynamicShardtDbContext
    {
        private readonly IDynamicShardEntityBuilder<ShopContext> entityBuilder;

        public ShopContext(DbContextOptions<ShopContext> options, DynamicShardOption dynamicShardOption, IDynamicShardEntityBuilder<ShopContext> entityBuilder) : base(options)
        {
            DynamicShardOption = dynamicShardOption;
            this.entityBuilder = entityBuilder;
        }

        public DynamicShardOption DynamicShardOption { get; }

        /// <summary>
        /// The scanner finds this DbSet property, so Order is mapped, with Orders as its convention
        /// table name.
        /// </summary>
        public DbSet<Order> Orders { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder) => entityBuilder.BuildEntities(modelBuilder);
    }

    /// <summary>
    /// The constructor takes ShopContext, so DynamicShardMigrationAssembly passes in the live
    /// context. The table is then created under the current shard's name and schema.
    /// </summary>
    [DbContext(typeof(ShopContext))]
    [Migration("20261210000000_CreateOrders")]
    public class CreateOrders : Migration
    {
        private readonly ShopContext context;

        public CreateOrders(ShopContext context) => this.context = context;

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            var order = context.Model.FindEntityType(typeof(Order))!;
            var table = order.GetTableName()!;
            // For PostgreSQL with ShardingSchema "_a" the schema is dbo_a, and it is created if
            // missing. For MySQL there is no schema, so EnsureSchema is skipped.
            if (order.GetSchema() != null) migrationBuilder.EnsureSchema(order.GetSchema()!);
            // The key name includes the shard's table name, for example PK_a_Orders, so each shard
            // gets its own constraint name.
            migrationBuilder.CreateTable(table, columns => new
            {
                Id = columns.Column<Guid>(nullable: false),
                Name = columns.Column<string>(nullable: true)
            }, order.GetSchema(), constraints => constraints.PrimaryKey("PK_" + table, x => x.Id));
        }
    }

    /// <summary>
    /// 迁移快照按不带前缀的表生成，与每个分表的模型不同
    /// </summary>
    [DbContext(typeof(ShopContext))]
    public class ShopContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity("TelteLin.Tests.Order", b =>
            {
                b.Property<Guid>("Id");
                b.Property<string>("Name");
                b.HasKey("Id");
                b.ToTable("Orders");
            });
        }
    }

    public class DynamicShardTests
    {
        private const string PostgreSql = "Host=127.0.0.1;Port=5432;Database=teltelin;Username=teltelin;Password=teltelin";
        private const string MariaDb = "Server=127.0.0.1;Port=3306;Database=teltelin;User=teltelin;Password=teltelin";

        /// <summary>
        /// Registers one connection, named "shop", for the given provider. The endpoint migrates,
        /// inserts the order, then returns every name in that shard in sorted order.
        /// </summary>
        private static async Task<HttpClient> StartShop(ConnectionType connectionType, string connectionString)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseTestServer();
            builder.Services.AddDynamicSharding<ShopContext>(settings =>
            {
                settings.ConnectionType = connectionType;
                settings.Connections["shop"] = connectionString;
            });
            var app = builder.Build();
            app.MapPost("/orders/{name}", (string name, ShopContext db) =>
            {
                // Runs on every request because each shard has its own history table. The first
                // request to a shard creates its table, and later requests find nothing left to
                // apply.
                db.Database.Migrate();
                db.Orders.Add(new Order { Id = Guid.NewGuid(), Name = name });
                db.SaveChanges();
                return db.Orders.Select(o => o.Name).OrderBy(n => n).ToList();
            });
            await app.StartAsync();
            return app.GetTestClient();
        }

        private static async Task<HttpResponseMessage> PostOrder(HttpClient client, string name, params (string Header, string Value)[] headers)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/orders/" + name);
            foreach (var (header, value) in headers) request.Headers.Add(header, value);
            return await client.SendAsync(request);
        }

        private static async Task<List<string>> PostToShard(HttpClient client, string table, string schema, string name)
        {
            // The table and schema header values become the shard's table prefix and schema
            // postfix.
            var response = await PostOrder(client, name, ("ShardingConnection", "shop"), ("ShardingTable", table), ("ShardingSchema", schema));
            return (await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<List<string>>())!;
        }

        /// <summary>
        /// Shards a and b are separate tables: banana never shows up in a, and cherry joins apple
        /// there. On MySQL, a_Orders and b_Orders share one database and differ only by prefix.
        /// </summary>
        [Theory]
        [InlineData(ConnectionType.PostgreSql, PostgreSql)]
        [InlineData(ConnectionType.Mysql, MariaDb)]
        public async Task Each_request_is_migrated_and_served_by_the_shard_its_headers_name(ConnectionType connectionType, string connectionString)
        {
            var client = await StartShop(connectionType, connectionString);
            Assert.Equal(new[] { "apple" }, await PostToShard(client, "a_", "_a", "apple"));
            Assert.Equal(new[] { "banana" }, await PostToShard(client, "b_", "_b", "banana"));
            Assert.Equal(new[] { "apple", "cherry" }, await PostToShard(client, "a_", "_a", "cherry"));
        }

        /// <summary>
        /// Without the header, or with a name that is not configured, ConnectionName stays null. A
        /// CommonException with code 63000 then reaches the caller, because TestServer surfaces the
        /// unhandled exception from SendAsync.
        /// </summary>
        [Fact]
        public async Task A_request_without_a_known_connection_gets_63000()
        {
            var client = await StartShop(ConnectionType.PostgreSql, PostgreSql);
            var withoutHeader = await Assert.ThrowsAsync<CommonException>(() => PostOrder(client, "apple"));
            Assert.Equal(63000, withoutHeader.ResponceBody.Code);
            var unknown = await Assert.ThrowsAsync<CommonException>(() => PostOrder(client, "apple", ("ShardingConnection", "archive")));
            Assert.Equal(63000, unknown.ResponceBody.Code);
        }

        /// <summary>
        /// Builds the context in a scope with no server. With the headers "c_" and "_c", the
        /// history table becomes c_EFMigrationHistory in schema dbo_c, and Orders maps to c_Orders
        /// in dbo_c.
        /// </summary>
        [Fact]
        public void SqlServer_options_use_the_shards_history_table_tables_and_schema()
        {
            var services = new ServiceCollection();
            services.AddDynamicSharding<ShopContext>(settings =>
            {
                settings.ConnectionType = ConnectionType.SqlServer;
                settings.Connections["shop"] = "Server=localhost;Database=teltelin;Trusted_Connection=True";
            });
            using var provider = services.BuildServiceProvider();
            using var scope = provider.CreateScope();
            var httpContext = new DefaultHttpContext();
            httpContext.Request.Headers["ShardingConnection"] = "shop";
            httpContext.Request.Headers["ShardingTable"] = "c_";
            httpContext.Request.Headers["ShardingSchema"] = "_c";
            // Set before ShopContext is resolved, so the resolver reads these headers when the
            // context is built.
            scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = httpContext;

            var db = scope.ServiceProvider.GetRequiredService<ShopContext>();
            Assert.Equal("Microsoft.EntityFrameworkCore.SqlServer", db.Database.ProviderName);
            var relational = RelationalOptionsExtension.Extract(db.GetService<IDbContextOptions>());
            Assert.Equal("c_EFMigrationHistory", relational.MigrationsHistoryTableName);
            Assert.Equal("dbo_c", relational.MigrationsHistoryTableSchema);
            var order = db.Model.FindEntityType(typeof(Order))!;
            Assert.Equal("c_Orders", order.GetTableName());
            Assert.Equal("dbo_c", order.GetSchema());
        }
    }
}
