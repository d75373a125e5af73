/*
 * Runs before each action it marks. While the library service reports a reorganize in progress, it
 * adds a warning in the current language and answers with the status view model. Otherwise it
 * returns and lets the action run.
 */
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Status;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace LorsaLio.LocalSound.Features.Misc;

/// <summary>
/// Answers with a warning instead of running the action while the library is being reorganized.
/// </summary>
public class NotWhileReorganizingAttribute : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        IServiceProvider services = context.HttpContext.RequestServices;
        if (!services.GetRequiredService<ILibraryService>().IsReorganizing)
        {
            return;
        }

        IStatusService statusService = services.GetRequiredService<IStatusService>();
        statusService.AddMessage(MessageType.Warning, services.GetRequiredService<MultiLanguage.IMultiLanguageService>().GetValue("reorganize/busy"));
        // Setting Result skips the action, and the answer is still 200 OK, carrying the status
        // with the new warning.
        context.Result = new OkObjectResult(statusService.GetStatusViewModel());
    }
}
