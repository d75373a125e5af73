using System.Net.Http.Headers;
using System.Text.Json.Serialization;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.Options;

namespace LorsaLio.LocalSound.Features.Radio;

public class RadioBrowserClient : IRadioBrowserClient
{
    public IReadOnlyList<RadioDirectoryHit> Search(string name, int offset, int limit) => throw new NotImplementedException("[radio]");
    public int? Mp3StationCount() => throw new NotImplementedException("[radio]");
    public string? TryClick(string stationUuid) => throw new NotImplementedException("[radio]");
    public string? ResolvePlaylist(string url) => throw new NotImplementedException("[radio]");
}
