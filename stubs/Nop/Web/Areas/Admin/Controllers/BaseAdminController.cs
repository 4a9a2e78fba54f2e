// Stand-in of the host's base controller of the admin area.
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;

namespace Nop.Web.Areas.Admin.Controllers;

[Area(AreaNames.ADMIN)]
public abstract class BaseAdminController : BaseController
{
}
