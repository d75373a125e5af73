using System.Diagnostics.CodeAnalysis;
using LorsaLio.LocalSound.ViewModels;
using LorsaLio.LocalSound.Features.UserSettings;

namespace LorsaLio.LocalSound.Features.Radio;

public class RadioService : IRadioService
{
    public InternetRadioPageViewModel Page() => throw new NotImplementedException("[radio]");
    public InternetRadioPageViewModel Search(string text) => throw new NotImplementedException("[radio]");
    public InternetRadioPageViewModel More() => throw new NotImplementedException("[radio]");
    public InternetRadioPageViewModel Add(string name, string url) => throw new NotImplementedException("[radio]");
    public InternetRadioPageViewModel AddFromDirectory(string stationUuid) => throw new NotImplementedException("[radio]");
    public bool IsKnownHomepage(string url) => throw new NotImplementedException("[radio]");
    public InternetRadioPageViewModel Remove(Guid id) => throw new NotImplementedException("[radio]");
    public bool TryApplyFilter(string table, string column, string? text, string? exact, string? from, string? to, out string errorKey, out bool exactInvalid, out bool fromInvalid, out bool toInvalid) => throw new NotImplementedException("[radio]");
    public void ClearFilter(string table, string column) => throw new NotImplementedException("[radio]");
    public RadioColumnFilterViewModel FilterForm(string table, string column, string? text, string? exact, string? from, string? to, string? errorKey, bool exactInvalid, bool fromInvalid, bool toInvalid) => throw new NotImplementedException("[radio]");
    public void Play(string table, string id) => throw new NotImplementedException("[radio]");
    public InternetRadioPageViewModel Sort(string table, string column) => throw new NotImplementedException("[radio]");
    public bool Move(IList<int> indexes, int insertBefore) => throw new NotImplementedException("[radio]");
    public RadioContextNavViewModel ContextNav(string table, string id) => throw new NotImplementedException("[radio]");
}
