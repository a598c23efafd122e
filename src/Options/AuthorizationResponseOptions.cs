using Microsoft.AspNetCore.Http;

namespace TelteLin.Options
{
    /// <summary>
    /// 授权响应中间件配置
    /// </summary>
    public class AuthorizationResponseOptions
    {
        /// <summary>
        /// 是否启用
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// 不拦截的请求路径
        /// </summary>
        public List<string> ExcludePaths { get; set; } = new();

        /// <summary>
        /// 需要拦截的状态码
        /// </summary>
        public List<int> InterceptStatusCodes { get; set; } = new() { StatusCodes.Status401Unauthorized, StatusCodes.Status403Forbidden };

        /// <summary>
        /// 未认证(401)时的响应
        /// </summary>
        public AuthorizationErrorResponse UnauthorizedResponse { get; set; } = new(40001, "未登录或Token已失效");

        /// <summary>
        /// 无权限(403)时的响应
        /// </summary>
        public AuthorizationErrorResponse ForbiddenResponse { get; set; } = new(40003, "权限级别不足");

        /// <summary>
        /// 是否记录拦截日志
        /// </summary>
        public bool EnableLogging { get; set; } = true;

        /// <summary>
        /// 响应中是否包含追踪id
        /// </summary>
        public bool IncludeTraceId { get; set; } = true;

        /// <summary>
        /// 响应中是否包含请求路径与时间戳
        /// </summary>
        public bool IncludePath { get; set; }

        /// <summary>
        /// 自定义处理，返回true表示已处理
        /// </summary>
        public Func<HttpContext, int, Task<bool>>? CustomResponseHandler { get; set; }
    }

    /// <summary>
    /// 授权错误响应内容
    /// </summary>
    public class AuthorizationErrorResponse
    {
        /// <summary>
        /// Code is a business code carried in the JSON body and is separate from the HTTP status.
        /// The option defaults are 40001 for 401 and 40003 for 403, and the tests read these back
        /// as "code" and "message".
        /// </summary>
        public AuthorizationErrorResponse(int code, string message)
        {
            Code = code;
            Message = message;
        }

        /// <summary>
        /// 业务状态码
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }
    }
}
