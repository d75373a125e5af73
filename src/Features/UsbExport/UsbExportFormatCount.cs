namespace LorsaLio.LocalSound.Features.UsbExport;

public class UsbExportFormatCount
{
}
