using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalSound.Features.ExceptionHandler;

/// <summary>
/// Catches what a request throws: it is logged and shown in the status, and the request answers 500
/// with the message.
/// </summary>
public class ExceptionHandlingMiddleware
{
    private readonly RequestDelegate _next;

    public ExceptionHandlingMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context, IExceptionHandlerService exceptionHandlerService, ILogger<ExceptionHandlingMiddleware> logger)
    {
        try
        {
            await _next(context);
        }
        catch (OperationCanceledException) when (context.RequestAborted.IsCancellationRequested)
        {
            // The client went away; nothing to tell anyone.
        }
        catch (Exception ex)
        {
            exceptionHandlerService.HandleException(ex, logger);
            if (!context.Response.HasStarted)
            {
                context.Response.Clear();
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                context.Response.ContentType = "text/plain; charset=utf-8";
                await context.Response.WriteAsync(ex.Message);
            }
        }
    }
}
