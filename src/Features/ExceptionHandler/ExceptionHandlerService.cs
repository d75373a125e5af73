using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalSound.Features.ExceptionHandler;

public class ExceptionHandlerService : IExceptionHandlerService
{
    public void HandleException(Exception exception, ILogger logger) => throw new NotImplementedException("[start]");

    /// <summary>
    /// The log file in the user folder.
    /// </summary>
    public static class ExceptionLogFile
    {
        public static void logException(Exception exception) => throw new NotImplementedException("[start]");

        public static void logWarning(string message) => throw new NotImplementedException("[start]");
    }
}
