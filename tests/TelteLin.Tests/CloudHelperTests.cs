/*
 * Tests the SMS and DNS helpers through their static settings. Each test sets the helper's static
 * properties, then checks the success value and the CommonException codes raised on bad input.
 * Values set here stay in place for later tests in the process.
 */
using TelteLin.Helpers;
using TelteLin.Models;
using Xunit;

namespace TelteLin.Tests
{
    public class CloudHelperTests
    {
        [Fact]
        public void Alibaba_sends_to_a_mainland_mobile_and_rejects_a_malformed_number()
        {
            AlibabaCloudHelper.SignName = "TelteLin";
            AlibabaCloudHelper.TemplateCode = "SMS_0001";
            Assert.Equal("短信已发送，服务器保密", AlibabaCloudHelper.ClientSendCode("13800138000", "123456"));

            // Ten digits instead of eleven fails the mobile-number check, giving code 65000.
            var malformed = Assert.Throws<CommonException>(() => AlibabaCloudHelper.ClientSendCode("1380013800", "123456"));
            Assert.Equal(65000, malformed.ResponceBody.Code);
            Assert.Equal("手机号码验证不通过", malformed.ResponceBody.Message);
        }

        [Fact]
        public async Task Tencent_sends_to_a_number_and_a_refused_send_ends_in_66000()
        {
            TencentCloudHelper.SmsSdkAppId = "1400000000";
            TencentCloudHelper.TemplateId = "100001";
            TencentCloudHelper.SignName = "TelteLin";
            Assert.Equal("短信已发送，服务器保密", await TencentCloudHelper.ClientSendCode("13800138000", "123456"));

            // With SignName cleared, the send is refused, and the helper must report code 66000.
            TencentCloudHelper.SignName = null;
            var refused = await Assert.ThrowsAsync<CommonException>(() => TencentCloudHelper.ClientSendCode("13800138000", "123456"));
            Assert.Equal(66000, refused.ResponceBody.Code);
        }

        /// <summary>
        /// Adding the same value twice returns the same record id, while a different value gets a
        /// new id. Once the first record is removed, adding its value again gives a new id.
        /// </summary>
        [Fact]
        public async Task Dnspod_txt_record_is_added_once_per_value_and_removed_by_its_id()
        {
            var first = await TencentCloudHelper.DomainAddTxTRecord("teltelin.example", "challenge-1");
            Assert.Equal(first, await TencentCloudHelper.DomainAddTxTRecord("teltelin.example", "challenge-1"));
            Assert.NotEqual(first, await TencentCloudHelper.DomainAddTxTRecord("teltelin.example", "challenge-2"));

            await TencentCloudHelper.DomainRemoveTxtRecord("teltelin.example", first);
            Assert.NotEqual(first, await TencentCloudHelper.DomainAddTxTRecord("teltelin.example", "challenge-1"));
        }
    }
}
