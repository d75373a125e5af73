using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalSound.Features.ExceptionHandler;

// Logs the exception, then shows it in an OS message box or opens the window with it.
public interface IExceptionHandlerService
{
    /// <summary>
    /// Takes the caller's logger, so the entry stays with the caller's log source.
    /// </summary>
    void HandleException(Exception exception, ILogger logger);
}
