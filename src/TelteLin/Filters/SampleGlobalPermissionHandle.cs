/*
 * Authorizes a request only if its user has a "ClaimUserId" claim whose value decrypts with the
 * RSA private key. The decrypted id is then stored in the current HttpContext.Items so later code
 * in the same request can read it. A missing claim or an empty decryption result throws
 * CommonException with code 41000 instead of leaving the requirement unmet.
 */
using TelteLin.BaseRoots;
using TelteLin.Extensions;
using TelteLin.Models;
using TelteLin.SampleRoots;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TelteLin.Filters
{
    public class SampleGlobalPermissionHandle
        : AuthorizationHandler<BaseAuthorizationRequirement>, IAuthorizationRequirement
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public SampleGlobalPermissionHandle(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, BaseAuthorizationRequirement requirement)
        {
            //解密加密
            var claim = context.User.Claims.FirstOrDefault(f => f.Type== "ClaimUserId");
            if (claim==null)
            {
                throw new CommonException(new ResponceBody(41000,"Token不属于本系统"));
            }
            var claimValue = claim.Value.DecryptWithRSA(SampleHelper.RSAPrivateKey);
            if (string.IsNullOrEmpty(claimValue))
            {
                throw new CommonException(new ResponceBody(41000, "Token好像被篡改"));
            }
            // TryAdd keeps any value already stored under this key, so a second run in the same
            // request neither overwrites it nor throws.
            _httpContextAccessor.HttpContext.Items.TryAdd(TalmeRiaRuntimeManager.MemoryCacheModel.SysUserId, claimValue);
            context.Succeed(requirement);
        }

        public override Task HandleAsync(AuthorizationHandlerContext context)
        {
            return base.HandleAsync(context);
        }
    }
}
