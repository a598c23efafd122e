using TelteLin.DynamicShard.Models.Enum;

namespace TelteLin.DynamicShard.Models
{
    /// <summary>
    /// 当前请求解析出的分库分表选项
    /// </summary>
    public class DynamicShardOption
    {
        /// <summary>
        /// 连接字符串
        /// </summary>
        public string? ConnectionName { get; set; }

        /// <summary>
        /// 连接类型
        /// </summary>
        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// 表前缀
        /// </summary>
        public string? TablePrefix { get; set; }

        /// <summary>
        /// 架构后缀
        /// </summary>
        public string? SchemaPostfix { get; set; }
    }
}
