using TelteLin.DynamicShard.Models.Enum;
using Microsoft.EntityFrameworkCore;

namespace TelteLin.DynamicShard.Models
{
    /// <summary>
    /// 分库分表配置
    /// </summary>
    /// <typeparam name="TDbContext"></typeparam>
    public class DynamicShardSettings<TDbContext> where TDbContext : DbContext
    {
        /// <summary>
        /// 连接类型
        /// </summary>
        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// 连接名与连接字符串
        /// </summary>
        public Dictionary<string, string> Connections { get; set; } = new();

        /// <summary>
        /// 按分库分表选项配置DbContext
        /// </summary>
        public Action<DynamicShardOption, DbContextOptionsBuilder>? DbContextOptionDelegate { get; set; }
    }
}
