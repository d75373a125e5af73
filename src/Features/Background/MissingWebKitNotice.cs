using LorsaLio.LocalSound.Features.ExceptionHandler;
using LorsaLio.LocalSound.Features.MultiLanguage;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// Tells the user when the native window cannot be made because WebKitGTK or glibc is missing.
/// </summary>
public static class MissingWebKitNotice
{
    private const int GtkDialogModal = 1;
    private const int GtkMessageError = 3;
    private const int GtkButtonsOk = 1;

    /// <summary>
    /// True when the exception is Photino's native library (or what it links, WebKitGTK) failing to
    /// load, also wrapped as Photino's "Native code exception"; the user has then been told, on
    /// stderr, in the log and in a GTK message box where a display allows. False for anything else.
    /// </summary>
    public static bool TryHandle(Exception exception, IMultiLanguageService multiLanguageService)
    {
        Exception? loadFailure = FindLoadFailure(exception);
        if (loadFailure is null)
            return false;

        // On Linux the load failure's first line is the runtime's generic advice, the next is the
        // loader's own reason (the first library path it tried, the one shipped with the program).
        string[] lines = loadFailure.Message.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        string reason = lines.Length > 1 ? lines[1] : loadFailure.Message;
        string message = multiLanguageService.GetValue("startup/missingWebKit", reason);
        Console.Error.WriteLine(message);
        ExceptionHandlerService.ExceptionLogFile.logWarning(message);
        ShowMessageBox(message);
        return true;
    }

    private static Exception? FindLoadFailure(Exception? exception) => exception switch
    {
        null => null,
        DllNotFoundException or BadImageFormatException or EntryPointNotFoundException => exception,
        AggregateException aggregate => aggregate.InnerExceptions.Select(FindLoadFailure).FirstOrDefault(e => e is not null),
        _ => FindLoadFailure(exception.InnerException),
    };

    private static void ShowMessageBox(string message)
    {
        if (!OperatingSystem.IsLinux()
            || string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))
            && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WAYLAND_DISPLAY")))
            return;
        try
        {
            if (!GtkNative.gtk_init_check(0, 0))
                return;
            nint dialog = GtkNative.gtk_message_dialog_new(0, GtkDialogModal, GtkMessageError, GtkButtonsOk, "%s", message);
            GtkNative.gtk_window_set_title(dialog, Program.GetAppTitle());
            GtkNative.gtk_dialog_run(dialog);
            GtkNative.gtk_widget_destroy(dialog);
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
        {
            // No GTK either: stderr and the log have it.
        }
    }
}
