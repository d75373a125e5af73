namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// Ends a process that hangs after its host stopped.
/// </summary>
public static class ExitGuard
{
    /// <summary>How long the host may take to stop, and how long the process may live on after it stopped.</summary>
    public static TimeSpan ShutdownTimeout { get; } = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Called once the host stopped: if the process is still alive <see cref="ShutdownTimeout"/> later
    /// (a foreground thread or a dispose that never returns), it is ended.
    /// </summary>
    public static void Start()
    {
        // A background thread doesn't itself keep the process alive.
        new Thread(() =>
        {
            Thread.Sleep(ShutdownTimeout);
            Environment.Exit(Environment.ExitCode);
        })
        { IsBackground = true, Name = "ExitGuard" }.Start();
    }
}
