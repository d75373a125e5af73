using System.Runtime.InteropServices;
using System.Text;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// GTK 3 file chooser dialogs on Linux. Each runs on the GTK thread and returns the chosen path,
/// or null when the dialog is left.
/// </summary>
public static class GtkFileChooser
{
    private const int ActionOpen = 0;
    private const int ActionSave = 1;
    private const int ActionSelectFolder = 2;

    public static string? ShowOpen(string title, string folder, (string Name, string[] Extensions)[]? filters) =>
        Run(title, ActionOpen, folder, null, filters);

    /// <summary>Proposes <paramref name="fileName"/> and asks before overwriting an existing file.</summary>
    public static string? ShowSave(string title, string folder, string fileName, (string Name, string[] Extensions)[]? filters) =>
        Run(title, ActionSave, folder, fileName, filters);

    public static string? ShowFolder(string title, string folder) =>
        Run(title, ActionSelectFolder, folder, null, null);

    private static string? Run(string title, int action, string folder, string? fileName, (string Name, string[] Extensions)[]? filters)
    {
        nint dialog = GtkNative.gtk_file_chooser_native_new(title, GtkNative.FindAppWindow(), action, null, null);
        try
        {
            GtkNative.gtk_native_dialog_set_modal(dialog, true);
            if (!string.IsNullOrEmpty(folder))
                GtkNative.gtk_file_chooser_set_current_folder(dialog, folder);
            if (fileName is not null)
            {
                GtkNative.gtk_file_chooser_set_current_name(dialog, fileName);
                GtkNative.gtk_file_chooser_set_do_overwrite_confirmation(dialog, true);
            }
            foreach (var (name, extensions) in filters ?? [])
            {
                nint filter = GtkNative.gtk_file_filter_new();
                GtkNative.gtk_file_filter_set_name(filter, name);
                foreach (string extension in extensions)
                    GtkNative.gtk_file_filter_add_pattern(filter, ToPattern(extension));
                // The chooser takes the filter's floating reference.
                GtkNative.gtk_file_chooser_add_filter(dialog, filter);
            }

            if (GtkNative.gtk_native_dialog_run(dialog) != GtkNative.GtkResponseAccept)
                return null;
            nint path = GtkNative.gtk_file_chooser_get_filename(dialog);
            if (path == 0)
                return null;
            try
            {
                return Marshal.PtrToStringUTF8(path);
            }
            finally
            {
                GtkNative.g_free(path);
            }
        }
        finally
        {
            GtkNative.g_object_unref(dialog);
        }
    }

    /// <summary>
    /// "m3u", ".m3u" and "*.m3u" all give "*.[mM]3[uU]": GTK's globs match case, Windows' picker
    /// doesn't. An extension with wildcards of its own ("*.*") is kept as it is.
    /// </summary>
    private static string ToPattern(string extension)
    {
        string ext = extension.Trim().TrimStart('*').TrimStart('.');
        if (ext.Length == 0)
            return "*";
        if (ext.IndexOfAny(['*', '?', '[']) >= 0)
            return "*." + ext;
        var pattern = new StringBuilder("*.");
        foreach (char c in ext)
        {
            char lower = char.ToLowerInvariant(c), upper = char.ToUpperInvariant(c);
            if (lower == upper)
                pattern.Append(c);
            else
                pattern.Append('[').Append(lower).Append(upper).Append(']');
        }
        return pattern.ToString();
    }
}
