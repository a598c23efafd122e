/*
 * Pairs an HTTP request type key with its list of allowed values; either may be null.
 */
using System.Collections.Generic;

namespace TelteLin.Models
{
    public class HttpMethodConfigure
    {
        /// <summary>
        /// HTTP请求类型
        /// </summary>
        public string? MethodKey { get; set; }

        /// <summary>
        /// 允许的请求值
        /// </summary>
        public List<string>? MethodVal { get; set; }

    }
}
