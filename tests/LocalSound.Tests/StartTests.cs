/*
 * Starts the application through AppHost and checks its HTTP surface: the main page and navigation
 * fragments, the access gate, the calendar fragment, the long-poll status endpoint, the
 * first-start popup request and connection keep-alive. Each test starts its own host and disposes
 * it when it ends. Tests reach services through app.Get to cause the changes that the endpoints
 * must then report.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;

namespace LorsaLio.LocalSound.Tests;

public class StartTests
{
    [Fact]
    public void MainPageShowsItsAreasWithNoLibraryOpen()
    {
        using var app = AppHost.Start();
        string page = app.GetString("/");
        Assert.Contains("data-area=\"MainNav\"", page);
        Assert.Contains("class=\"player__grid", page);
        Assert.Contains("/sources/library", page);
        Assert.Contains("data-area=\"Content\"", page);
        Assert.Contains("/css/themes/dark.css", page);
        // The main navigation fragment links to the sound sub-navigation, which renders the
        // mainNavSub element.
        Assert.Contains("/player/mainnavsound", app.GetString("/layout/mainnav"));
        Assert.Contains("mainNavSub", app.GetString("/player/mainnavsound"));
    }

    [Fact]
    public void TheGateAdmitsOnlyTheSplashCodeOrItsCookie()
    {
        using (var app = AppHost.Start())
        {
            // A bare client with no cookies or preset headers is refused at the gate, for both the
            // page and a status route.
            using var stranger = new HttpClient { BaseAddress = new Uri(app.BaseUrl) };
            Assert.Equal(HttpStatusCode.Forbidden, stranger.GetAsync("/").Result.StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, stranger.GetAsync("/status/0123").Result.StatusCode);
            // Static files pass before the gate.
            Assert.Equal(HttpStatusCode.OK, stranger.GetAsync("/img/empty.png").Result.StatusCode);
            // app.Client, as set up by AppHost, passes the gate.
            Assert.Equal(HttpStatusCode.OK, app.Client.GetAsync("/status/startup").Result.StatusCode);

            // Once browser access is allowed in the user settings, a fresh client is let in; its
            // cookie container carries any cookie set by the first answer into the second request.
            app.Get<IUserSettingsService>().UserSettings.AllowBrowserAccess = true;
            var browser = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(app.BaseUrl) };
            Assert.Equal(HttpStatusCode.OK, browser.GetAsync("/").Result.StatusCode);
            Assert.Equal(HttpStatusCode.OK, browser.GetAsync("/layout/mainnav").Result.StatusCode);
        }
    }

    [Fact]
    public void CalendarRendersAMonthGridAndMovesBetweenMonths()
    {
        using var app = AppHost.Start();
        // The grid always has 42 day cells (six weeks of seven days). Its neighbour links are the
        // first days of February and April, and 17 March is marked as selected.
        string march = app.GetString("/calendar?month=2026-03-01&selected=2026-03-17");
        Assert.Contains("data-month=\"2026-03-01\"", march);
        Assert.Equal(42, CountOf(march, "class=\"dateCalendar__day"));
        Assert.Contains("data-month=\"2026-02-01\"", march);
        Assert.Contains("data-month=\"2026-04-01\"", march);
        Assert.Contains("dateCalendar__day--selected", march);
        // In the April view the selected March day is not shown as selected, and the next link
        // moves on to May.
        string april = app.GetString("/calendar?month=2026-04-01&selected=2026-03-17");
        Assert.Contains("data-month=\"2026-05-01\"", april);
        Assert.DoesNotContain("dateCalendar__day--selected", april);
    }

    [Fact]
    public void StatusEventsReturnEarlyWithAnAddedMessage()
    {
        using var app = AppHost.Start();
        // The first poll is answered and thrown away, so the next poll has nothing pending and has
        // to wait.
        app.GetString("/status/events");
        var clock = Stopwatch.StartNew();
        Task<string> events = app.Client.GetStringAsync("/status/events");
        // The half-second pause lets the second poll start waiting before the message arrives; an
        // answer in under ten seconds shows that the message ended the wait early.
        Thread.Sleep(500);
        app.Get<IStatusService>().AddMessage(MessageType.Warning, "Disk nearly full", 0, 0);
        using JsonDocument status = JsonDocument.Parse(events.Result);
        Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10));
        JsonElement message = status.RootElement.GetProperty("status");
        Assert.Equal("Warning", message.GetProperty("type").GetString());
        Assert.Equal("Disk nearly full", message.GetProperty("caption").GetString());
        Assert.False(status.RootElement.GetProperty("hasLibrary").GetBoolean());

        long id = message.GetProperty("messageId").GetInt64();
        using JsonDocument dismissed = JsonDocument.Parse(app.Client.PostAsync($"/status/dismiss?id={id}", null).Result.Content.ReadAsStringAsync().Result);
        Assert.Equal("", dismissed.RootElement.GetProperty("status").GetProperty("caption").GetString());
    }

    [Fact]
    public void AChangeBetweenTwoPollsAnswersTheNextAtOnce()
    {
        using var app = AppHost.Start();
        app.GetString("/status/events");
        // A change signalled between two polls is remembered, so the next poll answers within five
        // seconds instead of waiting.
        app.Get<IStatusService>().NotifyChanged();
        var clock = Stopwatch.StartNew();
        app.GetString("/status/events");
        Assert.True(clock.Elapsed < TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void AStartWithoutALibraryAsksOnceForTheNewLibraryPopup()
    {
        using var app = AppHost.Start();
        // The first events answer names a popup id; that popup is the library form with the create
        // intent.
        string popup = JsonDocument.Parse(app.GetString("/status/events")).RootElement.GetProperty("openPopup").GetString()!;
        Assert.Contains("name=\"Intent\" value=\"create\"", app.GetString("/popup?id=" + popup));
        // A later wake answer carries an empty openPopup, so the popup is requested only once.
        Assert.Equal("", JsonDocument.Parse(app.GetString("/status/wake")).RootElement.GetProperty("openPopup").GetString());
    }

    [Fact]
    public void AnIdleKeepAliveConnectionStaysOpen()
    {
        using var app = AppHost.Start();
        // A raw TCP connection to Program.Port lets the test send two requests over one
        // connection.
        using var connection = new TcpClient("127.0.0.1", Program.Port);
        var reader = new StreamReader(connection.GetStream());
        for (int request = 0; request < 2; request++)
        {
            // The first request goes out at once and the second after three idle seconds; both
            // must get 200 on the same connection.
            Thread.Sleep(request * 3000);
            connection.GetStream().Write("HEAD /img/empty.png HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n"u8);
            Assert.Equal("HTTP/1.1 200 OK", reader.ReadLine());
            // Reads header lines up to the blank line; a HEAD answer has no body, so the next
            // status line comes straight after it.
            while (reader.ReadLine() is { Length: > 0 }) { }
        }
    }

    /// <summary>
    /// Counts occurrences by splitting: "a-b-c" split on "-" gives three parts, so two occurrences.
    /// </summary>
    private static int CountOf(string text, string part) => text.Split(part).Length - 1;
}
