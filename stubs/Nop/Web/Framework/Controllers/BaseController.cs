// Stand-in of the host's base controller: the helpers the plug-in's controllers call.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Nop.Web.Framework.Controllers;

public abstract class BaseController : Controller
{
    /// <summary>Answers 403 with a short page.</summary>
    protected virtual IActionResult AccessDeniedView()
    {
        return new ContentResult
        {
            StatusCode = StatusCodes.Status403Forbidden,
            ContentType = "text/plain; charset=utf-8",
            Content = "Access denied."
        };
    }

    /// <summary>Answers a JSON error saying that access is denied.</summary>
    protected virtual Task<IActionResult> AccessDeniedJsonAsync()
    {
        return Task.FromResult<IActionResult>(ErrorJson("Access denied."));
    }

    /// <summary>Answers a JSON object with the error text: { "error": ... }.</summary>
    protected JsonResult ErrorJson(string error)
    {
        return Json(new { error });
    }
}
