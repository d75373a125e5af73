namespace LorsaLio.LocalSound.Features.UsbImport;

/// <summary>
/// How many files of one format an import found, copied, skipped and failed.
/// </summary>
public class UsbImportFormatCount
{
    public string Format { get; set; } = "";

    public int Files { get; set; }

    public int Imported { get; set; }

    public int Skipped { get; set; }

    public int Failed { get; set; }

    /// <summary>
    /// The counts of all formats together.
    /// </summary>
    public static UsbImportFormatCount Sum(IEnumerable<UsbImportFormatCount> formats)
    {
        var total = new UsbImportFormatCount();
        foreach (UsbImportFormatCount format in formats)
        {
            total.Files += format.Files;
            total.Imported += format.Imported;
            total.Skipped += format.Skipped;
            total.Failed += format.Failed;
        }
        return total;
    }
}
