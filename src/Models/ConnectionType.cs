/*
 * Picks a shard's database provider; None (0) matches no provider case.
 */
using TelteLin.Models;

namespace TelteLin.DynamicShard.Models.Enum
{
    /// <summary>
    /// 连接类型
    /// </summary>
    public enum ConnectionType
    {
        None = 0,
        Mysql = 1,
        SqlServer = 2,
        PostgreSql = 3,
    }
}
