// 替身：腾讯云 SDK（TencentCloudSDK.Common、Sms、Dnspod）的最小替代，本机的包源不提供该 SDK，也无法访问腾讯云。
// 只含 TencentCloudHelper 调用的类型与成员；短信在本地按请求计算每个号码的发送状态，DNSPod 记录按域名保存在进程内存中。
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using TencentCloud.Common;
using TencentCloud.Common.Profile;
using TencentCloud.Dnspod.V20210323.Models;
using TencentCloud.Sms.V20210111.Models;

namespace TencentCloud.Common
{
    public class Credential
    {
        public string SecretId { get; set; }
        public string SecretKey { get; set; }
    }
}

namespace TencentCloud.Common.Profile
{
    public class HttpProfile
    {
        public string Endpoint { get; set; }
    }

    public class ClientProfile
    {
        public HttpProfile HttpProfile { get; set; }
    }
}

namespace TencentCloud.Sms.V20210111.Models
{
    public class SendSmsRequest
    {
        public string[] PhoneNumberSet { get; set; }
        public string TemplateId { get; set; }
        public string SmsSdkAppId { get; set; }
        public string SignName { get; set; }
        public string[] TemplateParamSet { get; set; }
    }

    public class SendStatus
    {
        public string Code { get; set; }
    }

    public class SendSmsResponse
    {
        public SendStatus[] SendStatusSet { get; set; }
    }
}

namespace TencentCloud.Sms.V20210111
{
    public class SmsClient
    {
        /// <summary>
        /// Credential, region and profile are ignored here, unlike the real SmsClient, which uses
        /// them to sign requests and choose the endpoint.
        /// </summary>
        public SmsClient(Credential credential, string region, ClientProfile profile)
        {
        }

        /// <summary>
        /// 为每个号码给出发送状态：号码为+开头的国际格式且签名、模板、应用id齐全时为Ok
        /// </summary>
        public Task<SendSmsResponse> SendSms(SendSmsRequest request)
        {
            var complete = !string.IsNullOrEmpty(request.SignName) && !string.IsNullOrEmpty(request.TemplateId) && !string.IsNullOrEmpty(request.SmsSdkAppId);
            var statuses = (request.PhoneNumberSet ?? Array.Empty<string>()).Select(number => new SendStatus
            {
                Code = !complete ? "MissingParameter"
                    : Regex.IsMatch(number ?? string.Empty, @"^\+\d{6,15}$") ? "Ok"
                    : "InvalidParameterValue.IncorrectPhoneNumber"
            });
            return Task.FromResult(new SendSmsResponse { SendStatusSet = statuses.ToArray() });
        }
    }
}

namespace TencentCloud.Dnspod.V20210323.Models
{
    public class RecordListItem
    {
        public ulong? RecordId { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
    }

    public class DescribeRecordListRequest
    {
        public string Domain { get; set; }
        public string RecordType { get; set; }
    }

    public class DescribeRecordListResponse
    {
        public RecordListItem[] RecordList { get; set; }
    }

    public class CreateTXTRecordRequest
    {
        public string Domain { get; set; }
        public string SubDomain { get; set; }
        public string RecordLine { get; set; }
        public string Value { get; set; }
    }

    public class CreateTXTRecordResponse
    {
        public ulong? RecordId { get; set; }
    }

    public class DeleteRecordRequest
    {
        public string Domain { get; set; }
        public ulong? RecordId { get; set; }
    }

    public class DeleteRecordResponse
    {
    }
}

namespace TencentCloud.Dnspod.V20210323
{
    public class DnspodClient
    {
        private static readonly ConcurrentDictionary<string, List<RecordListItem>> Records = new();
        private static long lastRecordId;

        /// <summary>
        /// As in SmsClient, the arguments are ignored. Every DnspodClient therefore shares one
        /// static record store, whatever account it was built for.
        /// </summary>
        public DnspodClient(Credential credential, string region, ClientProfile profile)
        {
        }

        private static List<RecordListItem> DomainRecords(string domain)
        {
            if (string.IsNullOrEmpty(domain)) throw new ArgumentException("Domain不能为空");
            return Records.GetOrAdd(domain, _ => new List<RecordListItem>());
        }

        public Task<DescribeRecordListResponse> DescribeRecordList(DescribeRecordListRequest request)
        {
            var records = DomainRecords(request.Domain);
            lock (records)
            {
                var list = records.Where(r => request.RecordType == null || r.Type == request.RecordType).ToArray();
                return Task.FromResult(new DescribeRecordListResponse { RecordList = list });
            }
        }

        public Task<CreateTXTRecordResponse> CreateTXTRecord(CreateTXTRecordRequest request)
        {
            if (string.IsNullOrEmpty(request.Value)) throw new ArgumentException("Value不能为空");
            var records = DomainRecords(request.Domain);
            // Ids come from one process-wide counter shared by all domains, starting at 1, rather
            // than being assigned by DNSPod. SubDomain and RecordLine are not stored, so listed
            // records carry neither, unlike the real service.
            var record = new RecordListItem { RecordId = (ulong)Interlocked.Increment(ref lastRecordId), Value = request.Value, Type = "TXT" };
            lock (records)
            {
                records.Add(record);
            }
            return Task.FromResult(new CreateTXTRecordResponse { RecordId = record.RecordId });
        }

        public Task<DeleteRecordResponse> DeleteRecord(DeleteRecordRequest request)
        {
            var records = DomainRecords(request.Domain);
            lock (records)
            {
                records.RemoveAll(r => r.RecordId == request.RecordId);
            }
            return Task.FromResult(new DeleteRecordResponse());
        }
    }
}
