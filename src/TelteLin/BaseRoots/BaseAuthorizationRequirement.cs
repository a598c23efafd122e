using Microsoft.AspNetCore.Authorization;

namespace TelteLin.BaseRoots
{
    /// <summary>
    /// 基础授权要求，由权限处理器判断
    /// </summary>
    public class BaseAuthorizationRequirement : IAuthorizationRequirement
    {
    }
}
