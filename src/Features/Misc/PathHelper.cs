namespace LorsaLio.LocalSound.Features.Misc;

public static class PathHelper
{
    // Characters Windows refuses in file names, beside the control characters.
    private static readonly char[] _portableInvalid = ['"', '<', '>', '|', ':', '*', '?', '\\', '/'];

    /// <summary>
    /// The characters a file name may not hold: on this OS, or, when portable, on any OS the file
    /// may be copied to.
    /// </summary>
    public static char[] InvalidFileNameChars(bool portable)
    {
        char[] local = Path.GetInvalidFileNameChars();
        return portable ? local.Concat(_portableInvalid).Concat(Enumerable.Range(0, 32).Select(c => (char)c)).Distinct().ToArray() : local;
    }
}
