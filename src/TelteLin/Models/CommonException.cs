/*
 * Defines an exception that carries a ResponceBody and takes its message from that body's Message.
 * A null body throws while the base message is read.
 */
namespace TelteLin.Models
{
    /// <summary>
    /// 业务异常，携带统一响应体
    /// </summary>
    public class CommonException : Exception
    {
        public CommonException(ResponceBody responceBody) : base(responceBody.Message)
        {
            ResponceBody = responceBody;
        }

        /// <summary>
        /// 异常对应的响应体
        /// </summary>
        public ResponceBody ResponceBody { get; }
    }
}
