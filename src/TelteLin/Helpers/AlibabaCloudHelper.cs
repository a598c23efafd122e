/*
 * Sends an SMS verification code through the Alibaba Cloud Dysmsapi client. It uses static
 * credential, signature and template properties, which must be assigned before the first send.
 * ClientSendCode checks the phone number and builds a new client through CreateClient on every
 * call. It puts the code into the template's JSON parameter and turns a non-200 HTTP status into a
 * CommonException with code 65000.
 */
using AlibabaCloud.OpenApiClient.Models;
using AlibabaCloud.SDK.Dysmsapi20170525;
using AlibabaCloud.SDK.Dysmsapi20170525.Models;
using AlibabaCloud.TeaUtil.Models;
using TelteLin.Models;
using Microsoft.AspNetCore.Http;

namespace TelteLin.Helpers
{
    public class AlibabaCloudHelper
    {
        /// <summary>
        /// 云账号AccessKey
        /// </summary>
        public static string AccessKeyId { get; set; }

        /// <summary>
        /// 密钥
        /// </summary>
        public static string AccessKeySecret { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public static string SignName { get; set; }

        /// <summary>
        /// 模板id
        /// </summary>
        public static string TemplateCode { get; set; }

        /// <summary>
        /// 使用AK&SK初始化账号Client
        /// </summary>
        private static Client CreateClient()
        {
            // The credential values are read each time this runs, so changing the static
            // properties affects the next send.
            Config config = new Config
            {
                AccessKeyId = AccessKeyId,
                AccessKeySecret = AccessKeySecret,
            };
            // 访问的域名
            config.Endpoint = "dysmsapi.aliyuncs.com";
            return new Client(config);
        }

        public static string ClientSendCode(string userPhone, string code)
        {
            // An invalid number is rejected before any client is created, so no remote call is
            // made for it.
            if (!ValidateHelper.IsMobile(userPhone))
            {
                throw new CommonException(new ResponceBody(65000, "手机号码验证不通过", null));
            }

            Client client = CreateClient();
            // The code is concatenated into a JSON object, so "1234" becomes {"code":"1234"},
            // which fills the template's code placeholder.
            SendSmsRequest sendSmsRequest = new SendSmsRequest()
            {
                PhoneNumbers = userPhone,
                SignName = SignName,
                TemplateCode = TemplateCode,
                TemplateParam = "{\"code\":\"" + code + "\"}"
            };
            RuntimeOptions runtime = new RuntimeOptions();
            var res = client.SendSmsWithOptions(sendSmsRequest, runtime);
            // Success is decided only by the HTTP status of the response. The caller gets a fixed
            // message rather than the code itself.
            if (res.StatusCode == StatusCodes.Status200OK)
            {
                return "短信已发送，服务器保密";
            }
            else
            {
                throw new CommonException(new ResponceBody(65000, "短信发送失败", null));
            }
        }
    }
}
