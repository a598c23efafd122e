/*
 * Fills an injected DynamicShardInfo from the current HTTP request by copying request headers and
 * pipeline items into its dictionaries, then setting three sharding options from named headers,
 * and returns that same instance.
 */
using TelteLin.DynamicShard.Core.Interface;
using TelteLin.DynamicShard.Models;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;

namespace TelteLin.DynamicShard.Core.Impl
{
    /// <summary>
    /// 动态分表信息生成器（写入分表选项），进行简洁封装，方便业务层调用
    /// </summary>
    public class DynamicShardInfoGenerator : IDynamicShardInfoGenerator
    {
        /// <summary>
        /// Injected instance that each call mutates and returns, so values persist across calls.
        /// </summary>
        private readonly DynamicShardInfo dynamicShardInfo;
        public DynamicShardInfoGenerator(DynamicShardInfo dynamicShardInfo)
        {
            this.dynamicShardInfo = dynamicShardInfo;
        }

        public DynamicShardInfo GenerateDynamicShardInfo(object sender, HttpContext httpContext)
        {
            // TryAdd keeps any key already present, so repeat calls don't overwrite earlier
            // values.
            foreach (var header in httpContext.Request.Headers)
                dynamicShardInfo.RequestHeaders.TryAdd(header.Key, header.Value);

            foreach (var item in httpContext.Items)
                dynamicShardInfo.PipelineItems.TryAdd(item.Key.ToString(), item.Value?.ToString());

            var headers = httpContext?.Request?.Headers;
            // A missing header casts to null, and several values cast to one comma-joined string.
            dynamicShardInfo.ShardingConnection = headers == null ? null : (string)headers["ShardingConnection"];
            dynamicShardInfo.ShardingSchema = headers == null ? null : (string)headers["ShardingSchema"];
            dynamicShardInfo.ShardingTable = headers == null ? null : (string)headers["ShardingTable"];

            return dynamicShardInfo;
        }
    }
}
