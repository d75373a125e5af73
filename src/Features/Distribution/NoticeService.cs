using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace LorsaLio.LocalSound.Features.Distribution;

/// <summary>
/// Fetches the news notice from LocalSoundOptions.NewsUrl at start (when UserSettings.ShowNews
/// allows) and holds it until the page shows it; a shown notice's id is kept in the user folder so
/// each notice shows once.
/// </summary>
public class NoticeService(IOptions<LocalSoundOptions> options, IUserSettingsService userSettingsService, InstallIdentityService installIdentity,
    IMultiLanguageService multiLanguageService, IStatusService statusService, ILogger<NoticeService> logger) : IHostedService
{
    public const string SeenFileName = "news-seen";
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(20);

    private readonly CancellationTokenSource _stopping = new();
    private Notice? _pending;

    /// <summary>
    /// One notice as the news address answers it: {"id": ..., "markdown": ...}.
    /// </summary>
    public class Notice
    {
        public string Id { get; set; } = "";
        public string Markdown { get; set; } = "";
    }

    /// <summary>
    /// The latest check; done at once when news can't be or mustn't be fetched.
    /// </summary>
    public Task Checking { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// Whether a news address is set at all; the Settings popup offers ShowNews only then.
    /// </summary>
    public bool CanShowNews => Uri.TryCreate(options.Value.NewsUrl, UriKind.Absolute, out Uri? uri)
        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    public bool HasPendingNotice => Volatile.Read(ref _pending) != null;

    public Task StartAsync(CancellationToken cancellationToken)
    {
        Check();
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _stopping.Cancel();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Fetches the news in the background, unless a fetch is still running.
    /// </summary>
    public void Check()
    {
        if (Checking.IsCompleted && CanShowNews && userSettingsService.UserSettings.ShowNews)
        {
            Checking = Task.Run(() => FetchAsync(_stopping.Token));
        }
    }

    /// <summary>
    /// The pending notice for the popup, marked seen; null when none is pending.
    /// </summary>
    public NoticeViewModel? TakeNotice()
    {
        Notice? notice = Interlocked.Exchange(ref _pending, null);
        if (notice == null)
        {
            return null;
        }

        File.WriteAllText(SeenPath, notice.Id);
        return new NoticeViewModel { PopupID = Popup.Notice, IsNews = true, Html = NoticeMarkdown.ToHtml(notice.Markdown) };
    }

    private static string SeenPath => Path.Combine(UserSettingsService.GetUserFolder(), SeenFileName);

    private async Task FetchAsync(CancellationToken cancellationToken)
    {
        try
        {
            using var client = new HttpClient { Timeout = RequestTimeout };
            client.DefaultRequestHeaders.Add(InstallIdentityService.HeaderName, installIdentity.Id);
            string url = options.Value.NewsUrl + (options.Value.NewsUrl.Contains('?') ? "&" : "?")
                + $"version={Uri.EscapeDataString(Program.GetFullVersion())}&language={Uri.EscapeDataString(multiLanguageService.CurrentLanguageCode)}";
            using HttpResponseMessage response = await client.GetAsync(url, cancellationToken);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return;
            }

            Notice? notice = await response.Content.ReadFromJsonAsync<Notice>(JsonSerializerOptions.Web, cancellationToken);
            string seen = File.Exists(SeenPath) ? File.ReadAllText(SeenPath).Trim() : "";
            if (notice == null || string.IsNullOrWhiteSpace(notice.Id) || notice.Id == seen || !userSettingsService.UserSettings.ShowNews)
            {
                return;
            }

            Volatile.Write(ref _pending, notice);
            statusService.NotifyChanged();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or IOException)
        {
            // No news this time: offline, or the news address answers something else.
            logger.LogInformation("No news from {Url}: {Error}", options.Value.NewsUrl, ex.Message);
        }
    }
}
