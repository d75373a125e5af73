using LorsaLio.LocalSound.Forms;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The popup that the status asks the page to open (StatusViewModel.OpenPopup), by its id.
/// </summary>
public class PopupController : Controller
{
    public IActionResult Index(string id) => id == LibraryController.PopupID
        ? RedirectToAction(nameof(LibraryController.Settings), "Library", new { intent = LibrarySettingsForm.CreateIntent })
        : NotFound();
}
