using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalSound.Features.ExceptionHandler;

/// <summary>
/// Logs an exception to the log and the log file, and shows its message in the window's status.
/// </summary>
public class ExceptionHandlerService(IServiceProvider serviceProvider) : IExceptionHandlerService
{
    public void HandleException(Exception exception, ILogger logger)
    {
        logger.LogError(exception, "{Message}", exception.Message);
        ExceptionLogFile.logException(exception);
        // Resolved here: the status service depends on services that depend on this one.
        serviceProvider.GetService<IStatusService>()?.AddMessage(MessageType.Error, exception.Message, 0, 0);
    }

    /// <summary>
    /// The log file in the user folder: one file a day, LocalSound-yyyy-MM-dd.log in Logs.
    /// </summary>
    public static class ExceptionLogFile
    {
        private static readonly object _gate = new();

        public static string Folder => Path.Combine(UserSettingsService.GetUserFolder(), "Logs");

        public static void logException(Exception exception) => Write("ERROR", exception.ToString());

        public static void logWarning(string message) => Write("WARNING", message);

        private static void Write(string level, string text)
        {
            try
            {
                lock (_gate)
                {
                    Directory.CreateDirectory(Folder);
                    File.AppendAllText(Path.Combine(Folder, $"LocalSound-{DateTime.Now:yyyy-MM-dd}.log"),
                        $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {text}{Environment.NewLine}");
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Logging must never take the program down with it.
                Console.Error.WriteLine($"{level} {text}");
            }
        }
    }
}
