using Microsoft.AspNetCore.Http;

namespace LorsaLio.LocalSound.Features.ExceptionHandler;

public class ExceptionHandlingMiddleware
{
    private readonly RequestDelegate _next;

    public ExceptionHandlingMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public Task InvokeAsync(HttpContext context) => throw new NotImplementedException("[start]");
}
