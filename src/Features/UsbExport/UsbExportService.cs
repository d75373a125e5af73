using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.UsbExport;

public class UsbExportService : IUsbExportService
{
    public bool IsRunning => false;
    public UsbExportRequest? RunningRequest => throw new NotImplementedException("[export]");
    public UsbExportPlan Plan(UsbExportRequest request, CancellationToken cancellationToken = default) => throw new NotImplementedException("[export]");
    public bool TryStart(UsbExportRequest request, out int deletesToConfirm) => throw new NotImplementedException("[export]");
    public void Stop() => throw new NotImplementedException("[export]");
    public void StopAndWait(TimeSpan timeout) => throw new NotImplementedException("[export]");
    public StatusViewModel_UsbExport GetStatus() => new();
}
