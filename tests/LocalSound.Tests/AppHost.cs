using System.Net;
using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Features.MultiLanguage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorsaLio.LocalSound.Tests;

/// <summary>
/// The program's own windowless host on 127.0.0.1 with a fresh user folder, started as Main starts
/// it, and a client admitted through the splash address the way the window is.
/// </summary>
public sealed class AppHost : IDisposable
{
    public IHost Host { get; }
    public HttpClient Client { get; }
    public string ConfigHome { get; }
    public string BaseUrl => $"http://127.0.0.1:{Program.Port}";

    private AppHost(string configHome)
    {
        ConfigHome = configHome;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
        // One program runs here after another: the tag writes closed by the last one's shutdown open again.
        typeof(Features.Library.MusicFileWrites).GetField("_closed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .SetValue(Features.Library.MusicFileWrites.Shared, false);
        // An outside address no test set stays on this machine: a closed loopback port.
        foreach (string name in new[] { "NewsUrl", "UpdateUrl", "MusicBrainzUrl", "CoverArtArchiveUrl", "RadioBrowserUrl" })
            Environment.SetEnvironmentVariable("LocalSound__" + name, Environment.GetEnvironmentVariable("LocalSound__" + name) ?? "http://127.0.0.1:9/");
        Host = Program.CreateHostBuilder(["nophotino"]).Build();
        Host.Services.GetRequiredService<IMultiLanguageService>();
        var window = Host.Services.GetRequiredService<PhotinoAppWindow>();
        window.MarkContentReady();
        Host.Start();
        window.StartWithoutWindow();
        Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(BaseUrl) };
        Client.GetAsync(Get<LoopbackSession>().GetSplashUrl(Program.Port)).Result.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Starts on a new user folder, or on the given one to see what a restart keeps.
    /// </summary>
    public static AppHost Start(string? configHome = null)
    {
        configHome ??= Directory.CreateTempSubdirectory("localsound-test-").FullName;
        return new AppHost(configHome);
    }

    public T Get<T>() where T : notnull => Host.Services.GetRequiredService<T>();

    public string GetString(string url)
    {
        HttpResponseMessage response = Client.GetAsync(url).Result;
        string body = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.IsSuccessStatusCode, $"{url}: {(int)response.StatusCode} {body}");
        return body;
    }

    public void Dispose()
    {
        Client.Dispose();
        Host.StopAsync().Wait();
        Host.Dispose();
    }
}
