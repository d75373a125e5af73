namespace LorsaLio.LocalSound.Features.UsbExport;

/// <summary>
/// How many tracks of one source format an export copies, converts and skips (planned, or done
/// while it runs), how many failed, and the bytes it plans to write for them.
/// </summary>
public class UsbExportFormatCount
{
    public string Format { get; set; } = "";

    public int Files { get; set; }

    public int Copied { get; set; }

    public int Converted { get; set; }

    public int Skipped { get; set; }

    public int Failed { get; set; }

    public long Bytes { get; set; }

    /// <summary>
    /// The counts of all formats together.
    /// </summary>
    public static UsbExportFormatCount Sum(IEnumerable<UsbExportFormatCount> formats)
    {
        var total = new UsbExportFormatCount();
        foreach (UsbExportFormatCount format in formats)
        {
            total.Files += format.Files;
            total.Copied += format.Copied;
            total.Converted += format.Converted;
            total.Skipped += format.Skipped;
            total.Failed += format.Failed;
            total.Bytes += format.Bytes;
        }
        return total;
    }
}
