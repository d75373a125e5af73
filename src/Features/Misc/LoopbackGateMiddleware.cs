/*
 * Gates every request to the loopback server. A request passes straight on when it carries the
 * session's cookie or asks for exactly the splash address. When the policy allows it, a request
 * for the root is given the cookie and passes too. Every other request ends here with 403 and
 * never reaches the next handler.
 */
using Microsoft.AspNetCore.Http;

namespace LorsaLio.LocalSound.Features.Misc;

/// <summary>
/// Admits requests that carry the loopback cookie or the splash address, and refuses the rest.
/// </summary>
public class LoopbackGateMiddleware
{
    private readonly RequestDelegate _next;

    public LoopbackGateMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public Task InvokeAsync(HttpContext context, LoopbackSession session, ILoopbackAccessPolicy policy)
    {
        PathString path = context.Request.Path;
        if (session.IsAdmitted(context.Request.Cookies[LoopbackSession.CookieName])
            || path.Equals("/status/" + session.Code, StringComparison.Ordinal))
        {
            return _next(context);
        }

        // Only the bare root is given the cookie, so any deeper path without the cookie still
        // falls through to the refusal below.
        if (policy.AllowCookieOnRoot && (path == "/" || path == PathString.Empty))
        {
            SetCookie(context, session);
            return _next(context);
        }

        context.Response.StatusCode = StatusCodes.Status403Forbidden;
        return Task.CompletedTask;
    }

    public static void SetCookie(HttpContext context, LoopbackSession session)
    {
        context.Response.Cookies.Append(LoopbackSession.CookieName, session.CookieValue,
            new CookieOptions { Path = "/", HttpOnly = true, SameSite = SameSiteMode.Strict });
    }
}
