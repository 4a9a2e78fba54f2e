// The example host standing in for the shop: its start page leads to the admin product list.
using Microsoft.AspNetCore.Mvc;

namespace Host.Controllers;

public class HomeController : Controller
{
    public IActionResult Index()
    {
        return Redirect("/Admin/Product/List");
    }
}
