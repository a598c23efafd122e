/*
 * Tests the authorization pieces together: the ApiKey authentication scheme, the middleware that
 * turns 401/403 into a JSON body, the permission handlers that decrypt an RSA-encrypted user id
 * from a claim, and the global filter that checks tokens, roles and routes kept in Redis. Apps run
 * in memory on TestServer. Shared static state (the key pair, API keys and the Redis client) is
 * set once in the static constructor.
 */
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using TelteLin.BaseRoots;
using TelteLin.Extensions;
using TelteLin.Filters;
using TelteLin.Handlers;
using TelteLin.Models;
using TelteLin.Options;
using TelteLin.SampleRoots;
using Xunit;

namespace TelteLin.Tests
{
    /// <summary>
    /// Gives the global-filter test one action that needs authorization and one marked anonymous.
    /// </summary>
    [ApiController]
    public class ShopController : ControllerBase
    {
        [Authorize, HttpGet("/shop/orders")]
        public string Orders() => "orders";

        [AllowAnonymous, HttpGet("/shop/open")]
        public string Open() => "open";
    }

    public class AuthorizationTests
    {
        /// <summary>
        /// Runs once before the class's tests. A new 2048-bit key pair is generated each run, so
        /// tokens made by Encrypt only decrypt within this process. Key "k-123" is registered under
        /// the name "demo", which the tests then expect as the identity name.
        /// </summary>
        static AuthorizationTests()
        {
            using var rsa = RSA.Create(2048);
            SampleHelper.RSAPrivateKey = rsa.ExportRSAPrivateKeyPem();
            SampleHelper.RSAPublicKey = rsa.ExportRSAPublicKeyPem();
            TalmeRiaRuntimeManager.AuthConfig.ApiKey.Keys["demo"] = "k-123";
            // Points the static RedisHelper at a Redis server that the filter test needs running.
            RedisHelper.Initialization(new CSRedis.CSRedisClient("127.0.0.1:6379,defaultDatabase=9"));
        }

        /// <summary>
        /// Makes tokens in the form the handlers decrypt: the UTF-8 user id, encrypted with the
        /// public key using PKCS#1 v1.5 padding, then Base64. The padding is random, so two calls
        /// for the same id give different strings.
        /// </summary>
        private static string Encrypt(string userId)
        {
            using var rsa = RSA.Create();
            rsa.ImportFromPem(SampleHelper.RSAPublicKey);
            return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(userId), RSAEncryptionPadding.Pkcs1));
        }

        /// <summary>
        /// The app has only the ApiKey scheme. UseAuthorizationResponse is added first, so it sits
        /// outside authentication and authorization in the pipeline. /me needs any authenticated
        /// user and echoes the name, /admin needs the admin role, and /auth calls the scheme
        /// directly with no authorization.
        /// </summary>
        private static async Task<HttpClient> StartApiKeyApp(Action<AuthorizationResponseOptions>? configure = null)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseTestServer();
            builder.Services.AddAuthentication("ApiKey").AddScheme<AuthenticationSchemeOptions, ApiKeyAuthenticationHandler>("ApiKey", null);
            builder.Services.AddAuthorization();
            builder.Services.AddAuthorizationResponse(configure);
            var app = builder.Build();
            app.UseAuthorizationResponse();
            app.UseAuthentication();
            app.UseAuthorization();
            app.MapGet("/me", (ClaimsPrincipal user) => user.Identity!.Name).RequireAuthorization();
            app.MapGet("/admin", () => "admin").RequireAuthorization(policy => policy.RequireRole("admin"));
            app.MapGet("/auth", async (HttpContext context) =>
            {
                var result = await context.AuthenticateAsync("ApiKey");
                // Maps the three AuthenticateResult outcomes to text: the name on success, "none"
                // when the handler returned no result, and "fail" otherwise.
                return result.Succeeded ? result.Principal!.Identity!.Name : result.None ? "none" : "fail";
            });
            await app.StartAsync();
            return app.GetTestClient();
        }

        private static async Task<HttpResponseMessage> Get(HttpClient client, string path, string? header = null, string? value = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            // TryAddWithoutValidation skips HttpClient's header parsing, so a raw Base64 token can
            // be sent as Authorization.
            if (header != null) request.Headers.TryAddWithoutValidation(header, value);
            return await client.SendAsync(request);
        }

        private static async Task<JsonElement> Json(HttpResponseMessage response)
        {
            // The test fails unless the response declares JSON, so a passed-through response
            // cannot be parsed by mistake.
            Assert.Equal("application/json", response.Content.Headers.ContentType?.MediaType);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        /// <summary>
        /// With default options, a 401 gives code 40001 plus a traceId. Key "k-123" authenticates
        /// as "demo" but lacks the admin role, so /admin gives 403 and code 40003. A second app
        /// with IncludePath adds extensions holding "GET /me" and a positive timestamp.
        /// </summary>
        [Fact]
        public async Task Unauthenticated_and_forbidden_requests_get_a_json_body()
        {
            var client = await StartApiKeyApp();
            var unauthorized = await Get(client, "/me");
            Assert.Equal(HttpStatusCode.Unauthorized, unauthorized.StatusCode);
            var body = await Json(unauthorized);
            Assert.Equal(40001, body.GetProperty("code").GetInt32());
            Assert.Equal("未登录或Token已失效", body.GetProperty("message").GetString());
            Assert.False(string.IsNullOrEmpty(body.GetProperty("traceId").GetString()));

            var forbidden = await Get(client, "/admin", "X-Api-Key", "k-123");
            Assert.Equal(HttpStatusCode.Forbidden, forbidden.StatusCode);
            Assert.Equal(40003, (await Json(forbidden)).GetProperty("code").GetInt32());

            var withPath = await StartApiKeyApp(options => options.IncludePath = true);
            var extensions = (await Json(await Get(withPath, "/me"))).GetProperty("extensions");
            Assert.Equal("GET /me", extensions.GetProperty("path").GetString());
            Assert.True(extensions.GetProperty("timestamp").GetInt64() > 0);
        }

        /// <summary>
        /// An excluded path keeps the bare 401 with an empty body. 404 is not among the intercepted
        /// status codes, so it is also untouched. A valid key still reaches /me and returns "demo".
        /// </summary>
        [Fact]
        public async Task Excluded_paths_and_other_statuses_pass_through_untouched()
        {
            var client = await StartApiKeyApp(options => options.ExcludePaths.Add("/me"));
            var excluded = await Get(client, "/me");
            Assert.Equal(HttpStatusCode.Unauthorized, excluded.StatusCode);
            Assert.Empty(await excluded.Content.ReadAsStringAsync());

            var notFound = await Get(client, "/missing");
            Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
            Assert.Empty(await notFound.Content.ReadAsStringAsync());

            var allowed = await Get(client, "/me", "X-Api-Key", "k-123");
            Assert.Equal("demo", await allowed.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Covers the three handler outcomes. The right key succeeds, a wrong key fails, and no
        /// header gives no result. Turning ApiKey off in the static AuthConfig makes even a valid
        /// key give no result. The finally block turns it back on so later tests see the scheme
        /// enabled.
        /// </summary>
        [Fact]
        public async Task Api_key_authenticates_under_its_name_fails_when_wrong_and_is_silent_without_header_or_when_disabled()
        {
            var client = await StartApiKeyApp();
            Assert.Equal("demo", await (await Get(client, "/auth", "X-Api-Key", "k-123")).Content.ReadAsStringAsync());
            Assert.Equal("fail", await (await Get(client, "/auth", "X-Api-Key", "wrong")).Content.ReadAsStringAsync());
            Assert.Equal("none", await (await Get(client, "/auth")).Content.ReadAsStringAsync());

            TalmeRiaRuntimeManager.AuthConfig.ApiKey.Enabled = false;
            try
            {
                Assert.Equal("none", await (await Get(client, "/auth", "X-Api-Key", "k-123")).Content.ReadAsStringAsync());
            }
            finally
            {
                TalmeRiaRuntimeManager.AuthConfig.ApiKey.Enabled = true;
            }
        }

        /// <summary>
        /// Builds a handler context with one BaseAuthorizationRequirement and no resource. The user
        /// holds the user-id claim, or no claims at all when claimValue is null.
        /// </summary>
        private static AuthorizationHandlerContext PermissionContext(string? claimValue)
        {
            var claims = claimValue == null ? Array.Empty<Claim>() : new[] { new Claim(SampleHelper.ClaimUserId, claimValue) };
            return new AuthorizationHandlerContext(new[] { new BaseAuthorizationRequirement() }, new ClaimsPrincipal(new ClaimsIdentity(claims, "Test")), null);
        }

        /// <summary>
        /// Runs the same checks on both handler types, which differ only in the code raised for a
        /// missing claim: 40001 versus 41000. Each handler is created by reflection with the
        /// accessor as its only constructor argument.
        /// </summary>
        [Theory]
        [InlineData(typeof(SamplePermissionHandle), 40001)]
        [InlineData(typeof(SampleGlobalPermissionHandle), 41000)]
        public async Task Permission_handlers_put_the_decrypted_user_id_where_the_filter_reads_it(Type handlerType, int missingClaimCode)
        {
            var accessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext() };
            var handler = (IAuthorizationHandler)Activator.CreateInstance(handlerType, accessor)!;

            var context = PermissionContext(Encrypt("42"));
            await handler.HandleAsync(context);
            Assert.True(context.HasSucceeded);
            // The decrypted id "42" must appear in HttpContext.Items under the SysUserId key.
            Assert.Equal("42", accessor.HttpContext.Items[TalmeRiaRuntimeManager.MemoryCacheModel.SysUserId]);

            var missing = await Assert.ThrowsAsync<CommonException>(() => handler.HandleAsync(PermissionContext(null)));
            Assert.Equal(missingClaimCode, missing.ResponceBody.Code);
            var token = Encrypt("42");
            // Swapping the first Base64 character for another letter keeps the text decodable but
            // corrupts the ciphertext. The handler must then report tampering.
            var tampered = await Assert.ThrowsAsync<CommonException>(() => handler.HandleAsync(PermissionContext((token[0] == 'A' ? "B" : "A") + token[1..])));
            Assert.Equal("Token好像被篡改", tampered.ResponceBody.Message);
            // Input that is not Base64 makes DecryptWithRSA return an empty string instead of
            // throwing.
            Assert.Equal(string.Empty, "not base64".DecryptWithRSA(SampleHelper.RSAPrivateKey));
        }

        /// <summary>
        /// Seeds Redis so each user hits one branch. User 1 holds the token that is sent and role
        /// 10, which lists the Orders action. User 2's stored token differs from the one sent. User
        /// 3 has no roles. Role 20 (user 4) has no routes. Role 30 (user 5) has routes, but not
        /// this one.
        /// </summary>
        [Fact]
        public async Task Global_filter_checks_token_roles_and_routes_in_redis()
        {
            var keys = TalmeRiaRuntimeManager.MemoryCacheModel;
            // Clears the three hashes first, so data left in the database by earlier runs cannot
            // change the outcomes.
            RedisHelper.Del(keys.SysToken, keys.SysUserRole, keys.SysRoleRoute);
            var tokens = new[] { "1", "2", "3", "4", "5" }.ToDictionary(id => id, Encrypt);
            RedisHelper.HSet(keys.SysToken, "1", tokens["1"]);
            RedisHelper.HSet(keys.SysToken, "2", "a-newer-token");
            RedisHelper.HSet(keys.SysUserRole, "1", new List<BaseRole> { new BaseRole { Id = 10 } });
            RedisHelper.HSet(keys.SysUserRole, "2", new List<BaseRole> { new BaseRole { Id = 10 } });
            RedisHelper.HSet(keys.SysUserRole, "4", new List<BaseRole> { new BaseRole { Id = 20 } });
            RedisHelper.HSet(keys.SysUserRole, "5", new List<BaseRole> { new BaseRole { Id = 30 } });
            // The template's casing differs from the requested /shop/orders, yet user 1 is still
            // allowed. User 5's route has another path and no method info, and is refused.
            RedisHelper.HSet(keys.SysRoleRoute, "10", new List<BaseRoute> { new BaseRoute { RouteTemplate = "/Shop/Orders", RefMethodInfo = typeof(ShopController).GetMethod("Orders") } });
            RedisHelper.HSet(keys.SysRoleRoute, "30", new List<BaseRoute> { new BaseRoute { RouteTemplate = "/shop/refunds" } });

            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseTestServer();
            builder.Services.AddControllers(options => options.Filters.Add(new SampleGlobalAuthorizationFilterAttribute()))
                .AddApplicationPart(typeof(ShopController).Assembly);
            builder.Services.AddHttpContextAccessor();
            builder.Services.AddSingleton<IAuthorizationHandler, SamplePermissionHandle>();
            // The default policy carries BaseAuthorizationRequirement, so [Authorize] on Orders
            // runs SamplePermissionHandle. That handler needs the accessor registered above.
            builder.Services.AddAuthorization(options => options.DefaultPolicy = new AuthorizationPolicyBuilder().AddRequirements(new BaseAuthorizationRequirement()).Build());
            var app = builder.Build();
            // Replaces authentication: whatever the Authorization header holds becomes the user-id
            // claim. A request without the header gets an empty claim value.
            app.Use((context, next) =>
            {
                var token = context.Request.Headers.Authorization.ToString();
                context.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(SampleHelper.ClaimUserId, token) }, "Test"));
                return next(context);
            });
            app.UseAuthorization();
            app.MapControllers();
            await app.StartAsync();
            var client = app.GetTestClient();

            Assert.Equal("orders", await (await Get(client, "/shop/orders", "Authorization", tokens["1"])).Content.ReadAsStringAsync());
            // The anonymous action is served with no token at all.
            Assert.Equal("open", await (await Get(client, "/shop/open")).Content.ReadAsStringAsync());
            // Each tuple holds the user id, the expected code and the expected message. The
            // filter's refusal must come back as a JSON body.
            foreach (var (userId, code, message) in new[] { ("2", 40001, "Token被抢占已刷新"), ("3", 40002, "角色未分配"), ("4", 40003, "权限未分配"), ("5", 40003, "权限级别不足") })
            {
                var body = await Json(await Get(client, "/shop/orders", "Authorization", tokens[userId]));
                Assert.Equal(code, body.GetProperty("code").GetInt32());
                Assert.Equal(message, body.GetProperty("message").GetString());
            }
        }
    }
}
