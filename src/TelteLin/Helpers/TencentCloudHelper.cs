/*
 * Calls Tencent Cloud's SMS and DNSPod APIs using static credentials and SMS settings that must be
 * set before use. Each public method builds a new client for the ap-beijing region through
 * CreateCredential. ClientSendCode sends a code to a +86 number and fails with a CommonException
 * with code 66000 unless a status reports OK. DomainAddTxTRecord reuses a TXT record that already
 * has the same value, or creates one under a fixed subdomain, and returns its id as a string.
 * DomainRemoveTxtRecord deletes a record only after confirming that the id exists. Both private
 * lookups turn any exception into null.
 */
using TelteLin.Models;
using TencentCloud.Common;
using TencentCloud.Common.Profile;
using TencentCloud.Dnspod.V20210323;
using TencentCloud.Dnspod.V20210323.Models;
using TencentCloud.Sms.V20210111;
using TencentCloud.Sms.V20210111.Models;

namespace TelteLin.Helpers
{
    public class TencentCloudHelper
    {
        /// <summary>
        /// 秘钥id
        /// </summary>
        
        public static string SecretId { get; set; }

        /// <summary>
        /// 秘钥
        /// </summary>
        
        public static string SecretKey { get; set; }

        /// <summary>
        /// 短信签名
        /// </summary>
        
        public static string SignName { get; set; }

        /// <summary>
        /// 短信模板Id
        /// </summary>
        
        public static string TemplateId { get; set; }

        /// <summary>
        /// 短信鉴权应用id
        /// </summary>
        
        public static string SmsSdkAppId { get; set; }

        /// <summary>
        /// The credential is built from the current static values on every call, so updated keys
        /// take effect on the next request.
        /// </summary>
        private static Credential CreateCredential()
        {
            return new Credential
            {
                SecretId = SecretId,
                SecretKey = SecretKey
            };
        }

        /// <summary>
        /// 短信发送
        /// </summary>
        public static async Task<string> ClientSendCode(string userPhone, string code)
        {
            // 实例化一个client选项，可选的，没有特殊需求可以跳过
            ClientProfile clientProfile = new ClientProfile();
            // 实例化一个Http选项，可选的，没有特殊需求可以跳过
            HttpProfile httpProfile = new HttpProfile();
            httpProfile.Endpoint = "sms.tencentcloudapi.com";
            clientProfile.HttpProfile = httpProfile;
            // 实例化要请求产品的client对象,clientProfile是可选的
            SmsClient client = new SmsClient(CreateCredential(), "ap-beijing", clientProfile);
            // 实例化一个请求对象,每个接口都会对应一个request对象
            SendSmsRequest req = new SendSmsRequest();

            // The caller passes the number without a country code. For example, "13800000000" is
            // sent as "+8613800000000".
            req.PhoneNumberSet = new string[] {"+86" + userPhone};
            req.TemplateId = TemplateId;
            req.SmsSdkAppId = SmsSdkAppId;
            req.SignName = SignName;
            // Template parameters are positional. The code fills the first slot, and the second is
            // always the string "6".
            req.TemplateParamSet = new string[] {code + "", 6 + ""};
            // 返回的resp是一个SendSmsResponse的实例，与请求对象对应
            SendSmsResponse resp = await client.SendSms(req);
            // The send counts as successful if any returned status has the code "OK", compared
            // without regard to case. With a single number, that is this number's status.
            if (resp.SendStatusSet.Any(a => a.Code.ToLower() == "OK".ToLower()))
            {
                return "短信已发送，服务器保密";
            }
            else
            {
                // Code 66000 separates Tencent send failures from the 65000 used by the Alibaba
                // sender.
                throw new CommonException(new ResponceBody(66000, "短信发送失败", null));
            }
        }

        /// <summary>
        /// 使用tencentcloud进行dns验证(先于CommonHelper.ChallengKey调用，需要不报错才能继续调用)
        /// </summary>
        /// <param name="domain">根域名，如baidu.com</param>
        /// <param name="recordValue">记录的txt值</param>
        /// <returns>配置成功的txt记录id</returns>
        public static async Task<string> DomainAddTxTRecord(string domain, string recordValue)
        {
            ClientProfile clientProfile = new ClientProfile();
            HttpProfile httpProfile = new HttpProfile();
            httpProfile.Endpoint = "dnspod.tencentcloudapi.com";
            clientProfile.HttpProfile = httpProfile;
            DnspodClient client = new DnspodClient(CreateCredential(), "ap-beijing", clientProfile);


            //先进行是否已存在的txt检测
            var hasRecord = await DomainGetTxtWithRecordValue(client, domain, recordValue);
            // If the lookup failed with an exception, it returned null, so a new record is created
            // even though a matching one might exist.
            if (hasRecord != null)
            {
                return hasRecord.RecordId + "";
            }

            //只支持txt记录添加
            CreateTXTRecordRequest req = new CreateTXTRecordRequest();
            req.Domain = domain;
            req.RecordLine = "默认";
            req.Value = recordValue;
            // The record is always created at _acme-challenge_dnshelp under the given root domain.
            req.SubDomain = "_acme-challenge_dnshelp";
            CreateTXTRecordResponse response = await client.CreateTXTRecord(req);
            // The numeric RecordId is returned as a string. Callers pass this string back to
            // DomainRemoveTxtRecord.
            return response.RecordId + "";
        }

        /// <summary>
        /// 删除txt解析记录
        /// </summary>
        /// <param name="domain">根域名，如baidu.com</param>
        /// <param name="recordId">记录的解析id</param>
        public static async Task DomainRemoveTxtRecord(string domain, string recordId)
        {
            ClientProfile clientProfile = new ClientProfile();
            HttpProfile httpProfile = new HttpProfile();
            httpProfile.Endpoint = "dnspod.tencentcloudapi.com";
            clientProfile.HttpProfile = httpProfile;
            DnspodClient client = new DnspodClient(CreateCredential(), "ap-beijing", clientProfile);


            //先进行是否已存在的txt检测
            var hasRecord = await DomainGetTxtWithRecordId(client, domain, recordId);
            // A missing id, or any lookup error, makes the removal a silent no-op.
            if (hasRecord != null)
            {
                DeleteRecordRequest req = new DeleteRecordRequest();
                req.Domain = domain;
                // This line is reached only when the lookup matched a record, which means the id
                // string already converted to a number.
                req.RecordId = Convert.ToUInt64(recordId);
                await client.DeleteRecord(req);
            }
        }


        /// <summary>
        /// 获取域名的txt解析id
        /// </summary>
        /// <param name="recordValueOrId">记录值或记录的id</param>
        private static async Task<RecordListItem?> DomainGetTxtWithRecordValue(DnspodClient dnspodClient, string domain,
            string recordValueOrId)
        {
            try
            {
                DescribeRecordListRequest req = new DescribeRecordListRequest();
                req.Domain = domain;
                req.RecordType = "TXT";
                DescribeRecordListResponse response = await dnspodClient.DescribeRecordList(req);
                // Only the record Value is compared here. The first TXT record with an equal value
                // is returned, or null when none matches.
                return response.RecordList.FirstOrDefault(f => f.Value == recordValueOrId);
            }
            catch (Exception)
            {
                // Any exception, whether from the API call or from reading the list, is treated as
                // if no record exists.
                return null;
            }
        }

        private static async Task<RecordListItem?> DomainGetTxtWithRecordId(DnspodClient dnspodClient, string domain,
            string recordValueOrId)
        {
            try
            {
                DescribeRecordListRequest req = new DescribeRecordListRequest();
                req.Domain = domain;
                req.RecordType = "TXT";
                DescribeRecordListResponse response = await dnspodClient.DescribeRecordList(req);
                // Convert.ToUInt64 runs inside the try for each listed record. A non-numeric id
                // therefore throws, is caught, and results in null rather than an error. An empty
                // list never runs the conversion.
                return response.RecordList.FirstOrDefault(f => f.RecordId == Convert.ToUInt64(recordValueOrId));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
