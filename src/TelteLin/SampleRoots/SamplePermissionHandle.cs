/*
 * Authorizes a request by reading a user-id claim, RSA-decrypting it with a private key, and
 * storing the result in the current request's Items before marking the requirement satisfied. A
 * missing claim or an empty decryption result throws CommonException with code 40001 rather than
 * leaving the requirement unmet.
 */
using System.Linq;
using System.Threading.Tasks;
using TelteLin.Models;
using TelteLin.BaseRoots;
using TelteLin.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;

namespace TelteLin.SampleRoots
{
    public class SamplePermissionHandle : AuthorizationHandler<BaseAuthorizationRequirement>, IAuthorizationRequirement
    {
        public SamplePermissionHandle(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        readonly IHttpContextAccessor _httpContextAccessor;

        /// <summary>
        /// 覆盖API基础请求判断
        /// </summary>
        /// <param name="context"></param>
        /// <param name="requirement"></param>
        /// <returns></returns>
        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, BaseAuthorizationRequirement requirement)
        {
            var userIdClaim = context.User.Claims.FirstOrDefault(f => f.Type == SampleHelper.ClaimUserId);
            if (userIdClaim == null)
            {
                throw new CommonException(new ResponceBody(40001, "Token不属于本系统", null));
            }

            var userId = userIdClaim.Value.DecryptWithRSA(SampleHelper.RSAPrivateKey);
            if (string.IsNullOrEmpty(userId))
            {
                throw new CommonException(new ResponceBody(40001, "Token好像被篡改", null));
            }

            // TryAdd keeps any value already stored under this key, so a second pass in the same
            // request does not overwrite it.
            _httpContextAccessor.HttpContext.Items.TryAdd(TalmeRiaRuntimeManager.MemoryCacheModel.SysUserId, userId);
            context.Succeed(requirement);
        }

        /// <summary>
        /// The base implementation calls HandleRequirementAsync for each pending
        /// BaseAuthorizationRequirement in the context.
        /// </summary>
        public override Task HandleAsync(AuthorizationHandlerContext context)
        {
            return base.HandleAsync(context);
        }
    }
}
