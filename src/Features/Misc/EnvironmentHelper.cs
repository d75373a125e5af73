namespace LorsaLio.LocalSound.Features.Misc;

public static class EnvironmentHelper
{
    public static bool IsDebug => throw new NotImplementedException("[start]");
}
