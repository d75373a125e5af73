namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// Ends a process that hangs after its host stopped.
/// </summary>
public static class ExitGuard
{
    public static TimeSpan ShutdownTimeout => throw new NotImplementedException("[start]");

    public static void Start() => throw new NotImplementedException("[start]");
}
