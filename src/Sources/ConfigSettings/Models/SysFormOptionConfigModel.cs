namespace TelteLin.Models
{
    /// <summary>
    /// Both limits default to 0 when unset; 131072 is 128MB when counted in kilobytes.
    /// </summary>
    public class SysFormOptionConfigModel
    {
        /// <summary>
        /// 缓冲Key限制,如传入一个list有3401个参数
        /// </summary>
        public int CountLimit { get; set; }
        /// <summary>
        /// 总文件大小限制131072（128MB）
        /// </summary>
        public int SizeLimit { get; set; }

    }
}
