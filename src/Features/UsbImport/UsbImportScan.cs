/*
 * Result of scanning a source folder: its file counts by format.
 */
namespace LorsaLio.LocalSound.Features.UsbImport;

public class UsbImportScan
{
    public List<UsbImportFormatCount> Formats { get; set; } = [];
}
