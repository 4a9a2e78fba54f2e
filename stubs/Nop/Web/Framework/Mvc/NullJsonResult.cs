// Stand-in of the host's empty JSON answer.
using Microsoft.AspNetCore.Mvc;

namespace Nop.Web.Framework.Mvc;

/// <summary>A JSON answer with an empty body.</summary>
public class NullJsonResult : JsonResult
{
    public NullJsonResult() : base(null)
    {
    }

    public override Task ExecuteResultAsync(ActionContext context)
    {
        context.HttpContext.Response.ContentType = "application/json";
        return Task.CompletedTask;
    }
}
