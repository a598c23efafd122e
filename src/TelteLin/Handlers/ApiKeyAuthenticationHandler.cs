/*
 * Authenticates a request by looking up the value of a configurable header among the configured
 * API keys, reading the settings again on every call from the static
 * TalmeRiaRuntimeManager.AuthConfig. It returns NoResult when the feature is switched off or the
 * header is missing or empty. It returns Fail when the value matches no configured key. On a match
 * it builds a principal whose name is the dictionary key that holds that value.
 */
using TelteLin.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace TelteLin.Handlers
{
    public class ApiKeyAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        private readonly ILogger<ApiKeyAuthenticationHandler> _logger;

        public ApiKeyAuthenticationHandler(
            IOptionsMonitor<AuthenticationSchemeOptions> options,
            ILoggerFactory loggerFactory,
            UrlEncoder encoder,
            ILogger<ApiKeyAuthenticationHandler> logger)
            : base(options, loggerFactory, encoder)
        {
            _logger = logger;
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var apiKeyConfig = TalmeRiaRuntimeManager.AuthConfig.ApiKey;
            if (apiKeyConfig == null || !apiKeyConfig.Enabled)
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }

            // 检查请求头中是否包含 API Key
            if (!Request.Headers.TryGetValue(apiKeyConfig.HeaderName, out var apiKey))
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }

            // StringValues.ToString joins repeated headers with commas, so two headers "a" and "b"
            // yield "a,b", which must then equal one configured value.
            var providedKey = apiKey.ToString();
            if (string.IsNullOrEmpty(providedKey))
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }

            // 验证 API Key
            var validKeys = apiKeyConfig.Keys;
            // Matching is against dictionary values with ordinal, case-sensitive equality; the
            // dictionary keys serve only as names.
            if (validKeys == null || !validKeys.ContainsValue(providedKey))
            {
                _logger?.LogWarning("ApiKey 验证失败");
                return Task.FromResult(AuthenticateResult.Fail("Invalid API Key"));
            }

            // 获取对应的名称
            var keyName = validKeys.FirstOrDefault(k => k.Value == providedKey).Key;

            // If two names share the same key value, keyName is whichever the dictionary
            // enumerates first.
            var claims = new[]
            {
                new Claim(ClaimTypes.Name, keyName),
                new Claim(ClaimTypes.AuthenticationMethod, "ApiKey"),
                new Claim("api_key", keyName)
            };

            // Passing a non-empty authentication type makes identity.IsAuthenticated true.
            var identity = new ClaimsIdentity(claims, Scheme.Name);
            var principal = new ClaimsPrincipal(identity);
            var ticket = new AuthenticationTicket(principal, Scheme.Name);

            _logger?.LogInformation("ApiKey 认证成功：{KeyName}", keyName);
            return Task.FromResult(AuthenticateResult.Success(ticket));
        }
    }
}
