using TelteLin.DynamicShard.Models;
using Microsoft.AspNetCore.Http;

namespace TelteLin.DynamicShard.Core.Interface
{
    /// <summary>
    /// 动态分表信息生成器
    /// </summary>
    public interface IDynamicShardInfoGenerator
    {
        /// <summary>
        /// 由请求生成分库分表信息
        /// </summary>
        DynamicShardInfo GenerateDynamicShardInfo(object sender, HttpContext httpContext);
    }
}
