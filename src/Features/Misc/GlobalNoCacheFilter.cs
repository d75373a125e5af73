using Microsoft.AspNetCore.Mvc.Filters;

namespace LorsaLio.LocalSound.Features.Misc;

/// <summary>
/// Keeps every MVC answer out of the caches: the pages always show the live state.
/// </summary>
public class GlobalNoCacheFilter : IResultFilter
{
    public void OnResultExecuting(ResultExecutingContext context)
    {
        var headers = context.HttpContext.Response.Headers;
        headers.CacheControl = "no-store, no-cache, must-revalidate";
        headers.Pragma = "no-cache";
        headers.Expires = "0";
    }

    public void OnResultExecuted(ResultExecutedContext context)
    {
    }
}
