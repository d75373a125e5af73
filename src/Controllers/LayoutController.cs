using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The main page and the partials of its areas.
/// </summary>
public class LayoutController : Controller
{
    public IActionResult Index() => View();

    public IActionResult MainNav() => PartialView();
}
