using System.Reflection;
using Newtonsoft.Json;

namespace TelteLin.BaseRoots
{
    /// <summary>
    /// 路由信息
    /// </summary>
    public class BaseRoute
    {
        /// <summary>
        /// 路由模板
        /// </summary>
        public string RouteTemplate { get; set; }

        /// <summary>
        /// 控制器全名
        /// </summary>
        public string ControllerFullName { get; set; }

        /// <summary>
        /// 控制器注释
        /// </summary>
        public string ControllerSummary { get; set; }

        /// <summary>
        /// 方法名
        /// </summary>
        public string Display { get; set; }

        /// <summary>
        /// 方法注释
        /// </summary>
        public string DisplaySummary { get; set; }

        /// <summary>
        /// 方法反射信息（不缓存）
        /// </summary>
        [JsonIgnore]
        public MethodInfo RefMethodInfo { get; set; }
    }
}
