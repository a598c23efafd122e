// 替身：阿里云短信 SDK（AlibabaCloud.SDK.Dysmsapi20170525 及其依赖）的最小替代，本机的包源不提供该 SDK，也无法访问阿里云。
// 只含 AlibabaCloudHelper 调用的类型与成员；发送在本地按请求计算结果，不发出任何网络请求。
using System.Text.RegularExpressions;
using AlibabaCloud.OpenApiClient.Models;
using AlibabaCloud.SDK.Dysmsapi20170525.Models;
using AlibabaCloud.TeaUtil.Models;

namespace AlibabaCloud.OpenApiClient.Models
{
    public class Config
    {
        public string AccessKeyId { get; set; }
        public string AccessKeySecret { get; set; }
        public string Endpoint { get; set; }
    }
}

namespace AlibabaCloud.TeaUtil.Models
{
    public class RuntimeOptions
    {
    }
}

namespace AlibabaCloud.SDK.Dysmsapi20170525.Models
{
    public class SendSmsRequest
    {
        public string PhoneNumbers { get; set; }
        public string SignName { get; set; }
        public string TemplateCode { get; set; }
        public string TemplateParam { get; set; }
    }

    public class SendSmsResponse
    {
        public int? StatusCode { get; set; }
    }
}

namespace AlibabaCloud.SDK.Dysmsapi20170525
{
    public class Client
    {
        /// <summary>
        /// The config is ignored here, unlike the real client, which uses its keys and endpoint to
        /// sign and send requests.
        /// </summary>
        public Client(Config config)
        {
        }

        /// <summary>
        /// 每个号码（逗号分隔）都合法且签名、模板齐全时受理(200)，否则拒绝(400)
        /// </summary>
        public SendSmsResponse SendSmsWithOptions(SendSmsRequest request, RuntimeOptions runtime)
        {
            var numbers = (request.PhoneNumbers ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var accepted = numbers.Length > 0
                && numbers.All(number => Regex.IsMatch(number, @"^\d{6,15}$"))
                && !string.IsNullOrEmpty(request.SignName)
                && !string.IsNullOrEmpty(request.TemplateCode);
            return new SendSmsResponse { StatusCode = accepted ? 200 : 400 };
        }
    }
}
