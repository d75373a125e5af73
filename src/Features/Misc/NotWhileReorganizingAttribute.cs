using Microsoft.AspNetCore.Mvc.Filters;

namespace LorsaLio.LocalSound.Features.Misc;

/// <summary>
/// Answers with a warning instead of running the action while the library is being reorganized.
/// </summary>
public class NotWhileReorganizingAttribute : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context) => throw new NotImplementedException("[start]");
}
