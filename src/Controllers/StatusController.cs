using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Features.Player;
using LorsaLio.LocalSound.Features.Status;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The splash address, the splash's start-up poll and the page's status channel.
/// </summary>
public class StatusController(IStatusService statusService, IAppWindow appWindow, IPlayerService playerService, LoopbackSession loopbackSession) : Controller
{
    /// <summary>
    /// How long an events request waits for a change; while something moves (a message to expire,
    /// a progress, a playing track) the page is answered every second.
    /// </summary>
    private static readonly TimeSpan IdleWait = TimeSpan.FromSeconds(25);
    private static readonly TimeSpan BusyWait = TimeSpan.FromSeconds(1);

    /// <summary>
    /// The splash: a matching code admits this client with the cookie.
    /// </summary>
    public IActionResult Index(string code)
    {
        if (code != loopbackSession.Code)
        {
            return NotFound();
        }

        LoopbackGateMiddleware.SetCookie(HttpContext, loopbackSession);
        appWindow.NoteSplashServed();
        return Content(appWindow.GetSplashHtml(), "text/html; charset=utf-8");
    }

    /// <summary>
    /// Answers 2xx once the window's content is ready, 503 before.
    /// </summary>
    public IActionResult Startup()
    {
        appWindow.NoteSplashPolled();
        return appWindow.IsContentReady ? Ok() : StatusCode(StatusCodes.Status503ServiceUnavailable);
    }

    public async Task<IActionResult> Events()
    {
        TimeSpan wait = statusService.HasTransientStatus || playerService.IsPlaying ? BusyWait : IdleWait;
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(HttpContext.RequestAborted);
        timeout.CancelAfter(wait);
        try
        {
            await statusService.WaitForChangeAsync(timeout.Token, sinceStatusTaken: true);
        }
        catch (OperationCanceledException) when (!HttpContext.RequestAborted.IsCancellationRequested)
        {
            // Waited long enough: the page gets the status as it is.
        }

        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The page tells that the computer woke up.
    /// </summary>
    public IActionResult Wake()
    {
        playerService.HandleWake();
        return Ok(statusService.GetStatusViewModel());
    }

    public IActionResult Dismiss(long id)
    {
        statusService.DismissMessage(id);
        return Ok(statusService.GetStatusViewModel());
    }
}
