namespace LorsaLio.LocalSound.Features.Misc;

public class LoopbackAccessPolicy : ILoopbackAccessPolicy
{
    public bool AllowCookieOnRoot => throw new NotImplementedException("[start]");
}
