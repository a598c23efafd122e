namespace TelteLin.Models
{
    /// <summary>
    /// 统一响应体
    /// </summary>
    public class ResponceBody
    {
        public ResponceBody(int code, string message, object? data = null)
        {
            Code = code;
            Message = message;
            Data = data;
        }

        /// <summary>
        /// 业务状态码
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public object? Data { get; set; }

        /// <summary>
        /// 请求追踪id
        /// </summary>
        public string? TraceId { get; set; }

        /// <summary>
        /// 扩展信息
        /// </summary>
        public Dictionary<string, object?>? Extensions { get; set; }
    }
}
