namespace LorsaLio.LocalSound.Features.Misc;

/// <summary>
/// The per-run code and cookie that admit the window, and browsers the user allows, to the loopback server.
/// </summary>
public class LoopbackSession
{
    public string CookieValue => throw new NotImplementedException("[start]");

    public string GetSplashUrl(int port) => throw new NotImplementedException("[start]");

    public string GetReadyCheckUrl(int port) => throw new NotImplementedException("[start]");
}
