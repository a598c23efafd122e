namespace TelteLin.Models
{
    public class RedisConfigModel
    {
        /// <summary>
        /// 模式
        /// </summary>
        public string Pattern { get; set; }
        /// <summary>
        /// 单机连接字符串
        /// </summary>
        public string Single { get; set; }
        /// <summary>
        /// 哨兵连接
        /// </summary>
        public SentinelModel SentinelModel { get; set; }
        /// <summary>
        /// 集群连接字符串
        /// </summary>
        public string Cluster { get; set; }
    }
    public class SentinelModel
    {
        public string Master { get; set; }
        public string Slave { get; set; }
    }
}
