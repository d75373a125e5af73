namespace LorsaLio.LocalSound.Features.Misc;

// Decides the scope of the loopback listener's token cookie.
public interface ILoopbackAccessPolicy
{
    /// <summary>
    /// True lets the token cookie be scoped to the site root.
    /// </summary>
    bool AllowCookieOnRoot { get; }
}
