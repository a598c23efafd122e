/*
 * Guards controller actions by checking the caller's cached token, roles and route permissions in
 * Redis. Each request's start time is stored in HttpContext.Items. Actions marked AllowAnonymous
 * on the method or on the controller skip every check. Otherwise a user id read from
 * HttpContext.Items selects the cached token, then the roles, then each role's routes. The first
 * failed check sets context.Result, which stops the action and returns HTTP 200 with an error code
 * in a ResponceBody.
 */
using TelteLin;
using TelteLin.Helpers;
using TelteLin.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;

namespace TelteLin.SampleRoots
{
    /// <summary>
    /// 全局授权过滤器
    /// </summary>
    public class SampleGlobalAuthorizationFilterAttribute : Attribute, IAuthorizationFilter
    {
        /// <summary>
        /// 授权过滤器中的授权方法
        /// </summary>
        /// <param name="context"></param>
        public virtual void OnAuthorization(AuthorizationFilterContext context)
        {
            var logger = LoggerHelper.ResolveFilterLogger(context);
            logger.LogDebug(LoggerHelper.AuthorEvent, "游客记录");
            //记录游客请求时间
            context.HttpContext.Items[TalmeRiaRuntimeManager.MemoryCacheModel.LogStart] = DateTime.Now;

            //是否允许匿名访问
            var isMethodAnonymous = (context.ActionDescriptor as ControllerActionDescriptor).MethodInfo.GetCustomAttributes(typeof(AllowAnonymousAttribute), true).Any();
            var isClassAnonymous = (context.ActionDescriptor as ControllerActionDescriptor).ControllerTypeInfo.GetCustomAttributes(typeof(AllowAnonymousAttribute), true).Any();
            // Checks are skipped if either the method or its controller carries AllowAnonymous.
            if (!isMethodAnonymous && !isClassAnonymous)
            {
                //获取上下文中的用户Id
                var userId = context.HttpContext.Items?.FirstOrDefault(f => f.Key == TalmeRiaRuntimeManager.MemoryCacheModel.SysUserId).Value?.ToString();

                //获取请求头中的token
                var token = context.HttpContext.Request.Headers.FirstOrDefault(f => f.Key == "Authorization").Value.ToString();

                //redis中取出用户token信息
                var sysToken = RedisHelper.HGet(TalmeRiaRuntimeManager.MemoryCacheModel.SysToken, userId);
                //请求token与缓存token不一样
                if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(sysToken) && token != sysToken)
                {
                    // Rejects only when both the header token and the cached token are non-empty
                    // and differ, so an empty header or an uncached token passes this check.
                    context.Result = new OkObjectResult(new ResponceBody(40001, "Token被抢占已刷新"));
                    return;
                }
                // The path is lowercased so it can be compared with lowercased route templates.
                var requestUrl = context.HttpContext.Request.Path.Value.ToLower();
                //redis中取出当前用户的角色
                var rolesInfo = RedisHelper.HGet<List<BaseRoots.BaseRole>>(TalmeRiaRuntimeManager.MemoryCacheModel.SysUserRole, userId);
                // A missing or empty role list stops the request with code 40002.
                if (rolesInfo == null || rolesInfo.Count == 0)
                {
                    context.Result = new OkObjectResult(new ResponceBody(40002, "角色未分配"));
                    return;
                }

                List<BaseRoots.BaseRoute>? urlList = new List<BaseRoots.BaseRoute>();
                //获取所有角色的URL访问权限
                foreach (var item in rolesInfo)
                {
                    // Routes from all roles are merged and duplicates are kept, which does not
                    // affect the match check below.
                    var roleRoutes = RedisHelper.HGet<List<BaseRoots.BaseRoute>>(TalmeRiaRuntimeManager.MemoryCacheModel.SysRoleRoute, item.Id.ToString());
                    if (roleRoutes != null && roleRoutes.Count > 0)
                    {
                        urlList.AddRange(roleRoutes);
                    }
                }
                if (urlList == null || urlList.Count == 0)
                {
                    context.Result = new OkObjectResult(new ResponceBody(40003, "权限未分配"));
                    return;
                }
                // The match is exact after lowercasing both sides, e.g. path /Api/User/List
                // matches the template /api/user/list.
                if (!urlList.Any(a => a.RouteTemplate.ToLower().Equals(requestUrl)))
                {
                    context.Result = new OkObjectResult(new ResponceBody(40003, "权限级别不足"));
                    return;
                }
            }
        }
    }
}
