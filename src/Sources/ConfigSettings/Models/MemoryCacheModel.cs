namespace TelteLin.Models
{
    /// <summary>
    /// Every field, including the user ID and log start time, is a nullable string, so callers must
    /// null-check and parse them.
    /// </summary>
    public class MemoryCacheModel
    {
        /// <summary>
        /// 用户角色信息
        /// </summary>
        public string? SysUserRole { get; set; }
        /// <summary>
        /// 系统角色路由
        /// </summary>
        public string? SysRoleRoute { get; set; }
        /// <summary>
        /// 系统用户ID
        /// </summary>
        public string? SysUserId { get; set; }
        /// <summary>
        /// 系统用户token，判断用户登陆或者退出
        /// </summary>
        public string? SysToken { get; set; }
        /// <summary>
        /// 日志开始时间
        /// </summary>
        public string? LogStart { get; set; }
    }
}
