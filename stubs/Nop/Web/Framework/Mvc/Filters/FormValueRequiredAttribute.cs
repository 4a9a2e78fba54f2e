// Stand-in of the host's action selector: a POST is accepted only when one of the named form keys is present.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Mvc.Filters;

public class FormValueRequiredAttribute : ActionMethodSelectorAttribute
{
    private readonly string[] _names;

    public FormValueRequiredAttribute(params string[] names)
    {
        _names = names;
    }

    public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
    {
        var request = routeContext.HttpContext.Request;
        if (!HttpMethods.IsPost(request.Method) || !request.HasFormContentType)
            return false;

        return _names.Any(name => request.Form.ContainsKey(name));
    }
}
