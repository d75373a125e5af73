using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.UsbImport;

public class UsbImportService : IUsbImportService
{
    public UsbImportScan Scan(string sourcePath, TracksSourceFolder folder, bool recursive) => throw new NotImplementedException("[computer]");
    public string? SourceError(string sourcePath, TracksSourceFolder folder, bool recursive) => throw new NotImplementedException("[computer]");
    public void Start(UsbImportRequest request) => throw new NotImplementedException("[computer]");
    public void Stop() => throw new NotImplementedException("[computer]");
    public void StopAndWait(TimeSpan timeout) => throw new NotImplementedException("[computer]");
    public StatusViewModel_UsbImport GetStatus() => new();
    public bool IsRunning => false;
    public UsbImportRequest? RunningRequest => throw new NotImplementedException("[computer]");
}
