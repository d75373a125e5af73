namespace LorsaLio.LocalSound.Features.UsbExport;

public class UsbExportPlan
{
}
