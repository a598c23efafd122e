namespace TelteLin.DynamicShard.Models
{
    /// <summary>
    /// 当前请求的分库分表信息
    /// </summary>
    public class DynamicShardInfo
    {
        /// <summary>
        /// 请求头
        /// </summary>
        public Dictionary<string, string?> RequestHeaders { get; } = new();

        /// <summary>
        /// 管道中的Items
        /// </summary>
        public Dictionary<string, string?> PipelineItems { get; } = new();

        /// <summary>
        /// 连接名(请求头ShardingConnection)
        /// </summary>
        public string? ShardingConnection { get; set; }

        /// <summary>
        /// 架构后缀(请求头ShardingSchema)
        /// </summary>
        public string? ShardingSchema { get; set; }

        /// <summary>
        /// 表前缀(请求头ShardingTable)
        /// </summary>
        public string? ShardingTable { get; set; }
    }
}
