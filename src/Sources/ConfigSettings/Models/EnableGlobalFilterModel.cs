/*
 * Holds two boolean switches turning global action filtering and global exception handling on or
 * off.
 */
namespace TelteLin.Models
{
    public class EnableGlobalFilterModel
    {
        /// <summary>
        /// 是否启用全局Action过滤，若为true启用
        /// </summary>
        public bool GlobalActionFilter { get; set; }
        /// <summary>
        /// 是否启用全局异常处理
        /// </summary>
        public bool GlobalExceptionFilter { get; set; }

    }
}
