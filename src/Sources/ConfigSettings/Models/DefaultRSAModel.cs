namespace TelteLin.Models
{
    /// <summary>
    /// Both keys are nullable, so callers must handle a missing key.
    /// </summary>
    public class DefaultRSAModel
    {
        /// <summary>
        /// 公钥
        /// </summary>
        public string? PublicKey { get; set; }
        /// <summary>
        /// 私钥
        /// </summary>
        public string? PrivateKey { get; set; }
    }
}
