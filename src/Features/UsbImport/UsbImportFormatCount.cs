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

    public static UsbImportFormatCount Sum(IEnumerable<UsbImportFormatCount> formats) => throw new NotImplementedException("[computer]");
}
