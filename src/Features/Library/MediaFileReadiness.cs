namespace LorsaLio.LocalSound.Features.Library;

// GetFileReadiness' verdict: the size held since last time, still moving, or gone.
public enum MediaFileReadiness
{
    /// <summary>
    /// Import is the zero value, so an unset verdict reads as Import.
    /// </summary>
    Import,
    Wait,
    Drop
}
