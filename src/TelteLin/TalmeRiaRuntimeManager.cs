using TelteLin.Models;

namespace TelteLin
{
    /// <summary>
    /// 运行时配置
    /// </summary>
    public static class TalmeRiaRuntimeManager
    {
        /// <summary>
        /// 认证配置
        /// </summary>
        public static AuthConfig AuthConfig { get; set; } = new AuthConfig();

        /// <summary>
        /// 缓存与上下文的键名
        /// </summary>
        public static MemoryCacheModel MemoryCacheModel { get; set; } = new MemoryCacheModel
        {
            SysUserRole = "SysUserRole",
            SysRoleRoute = "SysRoleRoute",
            SysUserId = "ClaimUserId",
            SysToken = "SysToken",
            LogStart = "LogStart"
        };
    }
}
