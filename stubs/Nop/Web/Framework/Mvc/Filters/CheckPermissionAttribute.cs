// Stand-in of the host's permission filter: asks IPermissionService and answers 403 when refused.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Nop.Services.Security;

namespace Nop.Web.Framework.Mvc.Filters;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
public sealed class CheckPermissionAttribute : TypeFilterAttribute
{
    public CheckPermissionAttribute(string permissionSystemName) : base(typeof(CheckPermissionFilter))
    {
        PermissionSystemName = permissionSystemName;
        Arguments = [permissionSystemName];
    }

    public string PermissionSystemName { get; }

    private sealed class CheckPermissionFilter : IAsyncAuthorizationFilter
    {
        private readonly string _permissionSystemName;
        private readonly IPermissionService _permissionService;

        public CheckPermissionFilter(string permissionSystemName, IPermissionService permissionService)
        {
            _permissionSystemName = permissionSystemName;
            _permissionService = permissionService;
        }

        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (!await _permissionService.AuthorizeAsync(_permissionSystemName))
                context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
        }
    }
}
