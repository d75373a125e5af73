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

    public Task InvokeAsync(HttpContext context) => throw new NotImplementedException("[start]");
}
