// Stand-in of the host's base view component.
using Microsoft.AspNetCore.Mvc;

namespace Nop.Web.Framework.Components;

public abstract class NopViewComponent : ViewComponent
{
    /// <summary>Renders the view with the model (the view name is found through the view locations or taken as a path).</summary>
    protected virtual Task<IViewComponentResult> ViewAsync(string viewName, object model)
    {
        return Task.FromResult<IViewComponentResult>(View(viewName, model));
    }
}
