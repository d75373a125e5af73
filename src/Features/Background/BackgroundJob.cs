namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// One job of the background queue, with the data it works on.
/// </summary>
public class BackgroundJob
{
    public BackgroundJob(BackgroundJobType type, object? data = null)
    {
        Type = type;
        Data = data;
    }

    public BackgroundJobType Type { get; }

    public object? Data { get; }
}
