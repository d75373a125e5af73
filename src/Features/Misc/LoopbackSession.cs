using System.Security.Cryptography;

namespace LorsaLio.LocalSound.Features.Misc;

/// <summary>
/// The per-run code and cookie that admit the window, and browsers the user allows, to the
/// loopback server.
/// </summary>
public class LoopbackSession
{
    public const string CookieName = "loopback";

    /// <summary>
    /// The code of the splash address; a request to /status/{Code} is given the cookie.
    /// </summary>
    public string Code { get; } = RandomNumberGenerator.GetHexString(32, true);

    public string CookieValue { get; } = RandomNumberGenerator.GetHexString(32, true);

    public string GetSplashUrl(int port) => $"http://127.0.0.1:{port}/status/{Code}";

    /// <summary>
    /// The main page: gated, and served as soon as MVC serves.
    /// </summary>
    public string GetReadyCheckUrl(int port) => $"http://127.0.0.1:{port}/";

    public bool IsAdmitted(string? cookie) =>
        cookie != null && CryptographicOperations.FixedTimeEquals(
            System.Text.Encoding.ASCII.GetBytes(cookie), System.Text.Encoding.ASCII.GetBytes(CookieValue));
}
