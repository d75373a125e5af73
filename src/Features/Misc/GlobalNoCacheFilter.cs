using Microsoft.AspNetCore.Mvc.Filters;

namespace LorsaLio.LocalSound.Features.Misc;

/// <summary>
/// Keeps every MVC answer out of the caches.
/// </summary>
public class GlobalNoCacheFilter : IResultFilter
{
    public void OnResultExecuting(ResultExecutingContext context) => throw new NotImplementedException("[start]");

    public void OnResultExecuted(ResultExecutedContext context)
    {
    }
}
