/*
 * Holds five settable string properties with no logic or defaults, so each stays null until code
 * elsewhere assigns it.
 */
namespace TelteLin.Models
{
    public class ContOrKeyModel
    {
        /// <summary>
        /// 日志起始地址的Key
        /// </summary>
        public string ClaimLogStart { get; set; }

        /// <summary>
        /// 用户id值
        /// </summary>
        public string ClaimUserId { get; set; }

        public string RedisUserToken { get; set; }

        public string RedisUserRole { get; set; }

        public string RedisRoleRoute { get; set; }
    }
}
