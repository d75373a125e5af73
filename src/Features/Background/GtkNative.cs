using System.Runtime.InteropServices;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// The GTK 3 and GLib calls of the Linux window helpers. Strings go as UTF-8, gboolean as bool.
/// </summary>
internal static class GtkNative
{
    /// <summary>
    /// Versioned sonames, the names the runtime packages install.
    /// </summary>
    private const string Gtk = "libgtk-3.so.0";
    private const string GLib = "libglib-2.0.so.0";
    private const string GObject = "libgobject-2.0.so.0";

    /// <summary>
    /// GTK_WINDOW_TOPLEVEL in GtkWindowType.
    /// </summary>
    public const int GtkWindowToplevel = 0;
    /// <summary>
    /// GTK_RESPONSE_ACCEPT in GtkResponseType.
    /// </summary>
    public const int GtkResponseAccept = -3;

    /// <summary>The first visible toplevel window of this process (the app's window), or 0.</summary>
    public static nint FindAppWindow()
    {
        // The list is new but its windows are not referenced. Only the list is freed, never the
        // windows.
        nint list = gtk_window_list_toplevels();
        try
        {
            // A GList node is { data, next, prev }.
            for (nint node = list; node != 0; node = Marshal.ReadIntPtr(node, IntPtr.Size))
            {
                nint window = Marshal.ReadIntPtr(node);
                if (gtk_window_get_window_type(window) == GtkWindowToplevel && gtk_widget_get_visible(window))
                    return window;
            }
            return 0;
        }
        finally
        {
            g_list_free(list);
        }
    }

    /// <summary>
    /// bool marshals as a 4-byte value by default, the size of gboolean. argc and argv are
    /// pointers, and 0 passes NULL.
    /// </summary>
    [DllImport(Gtk)] public static extern bool gtk_init_check(nint argc, nint argv);
    [DllImport(Gtk)] public static extern nint gtk_window_list_toplevels();
    [DllImport(Gtk)] public static extern int gtk_window_get_window_type(nint window);
    [DllImport(Gtk)] public static extern bool gtk_widget_get_visible(nint widget);
    [DllImport(Gtk)] public static extern void gtk_widget_destroy(nint widget);
    [DllImport(Gtk)] public static extern void gtk_window_set_startup_id(nint window, string startupId);
    [DllImport(Gtk)] public static extern void gtk_window_present(nint window);
    [DllImport(Gtk)] public static extern void gtk_window_set_title(nint window, string title);
    // Variadic in C: the format "%s" takes the one text argument.
    [DllImport(Gtk)] public static extern nint gtk_message_dialog_new(nint parent, int flags, int type, int buttons, string format, string text);
    [DllImport(Gtk)] public static extern int gtk_dialog_run(nint dialog);
    /// <summary>
    /// Null labels leave GTK's default button labels.
    /// </summary>
    [DllImport(Gtk)] public static extern nint gtk_file_chooser_native_new(string title, nint parent, int action, string? acceptLabel, string? cancelLabel);
    [DllImport(Gtk)] public static extern void gtk_native_dialog_set_modal(nint dialog, bool modal);
    [DllImport(Gtk)] public static extern int gtk_native_dialog_run(nint dialog);
    [DllImport(Gtk)] public static extern bool gtk_file_chooser_set_current_folder(nint chooser, string folder);
    [DllImport(Gtk)] public static extern void gtk_file_chooser_set_current_name(nint chooser, string name);
    [DllImport(Gtk)] public static extern void gtk_file_chooser_set_do_overwrite_confirmation(nint chooser, bool confirm);
    /// <summary>
    /// The chooser takes ownership of the filter's floating reference.
    /// </summary>
    [DllImport(Gtk)] public static extern void gtk_file_chooser_add_filter(nint chooser, nint filter);
    /// <summary>
    /// A newly allocated string that the caller frees with g_free, or 0 when nothing was chosen.
    /// </summary>
    [DllImport(Gtk)] public static extern nint gtk_file_chooser_get_filename(nint chooser);
    [DllImport(Gtk)] public static extern nint gtk_file_filter_new();
    [DllImport(Gtk)] public static extern void gtk_file_filter_set_name(nint filter, string name);
    [DllImport(Gtk)] public static extern void gtk_file_filter_add_pattern(nint filter, string pattern);
    [DllImport(GLib)] public static extern void g_list_free(nint list);
    [DllImport(GLib)] public static extern void g_free(nint memory);
    /// <summary>
    /// The native file chooser is a GObject rather than a widget, so it is released by unref and
    /// not by gtk_widget_destroy.
    /// </summary>
    [DllImport(GObject)] public static extern void g_object_unref(nint gObject);
}
