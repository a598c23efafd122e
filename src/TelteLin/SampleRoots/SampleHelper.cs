namespace TelteLin.SampleRoots
{
    /// <summary>
    /// 示例配置帮助类
    /// </summary>
    public class SampleHelper
    {
        /// <summary>
        /// 程序运行目录
        /// </summary>
        public static string BaseDir { get; set; } = AppContext.BaseDirectory;

        /// <summary>
        /// 存放加密用户id的Claim类型
        /// </summary>
        public static string ClaimUserId { get; set; } = "ClaimUserId";

        /// <summary>
        /// RSA私钥（PEM）
        /// </summary>
        public static string RSAPrivateKey { get; set; }

        /// <summary>
        /// RSA公钥（PEM）
        /// </summary>
        public static string RSAPublicKey { get; set; }
    }
}
