namespace LorsaLio.LocalSound.Features.Library;

// The folder dialog's three lines: still there, there but the track-sources setting's subfolder switch is off, or gone.
public enum ReorganizeFolderState
{
    /// <summary>
    /// Available is the zero value, so a default state reads as Available.
    /// </summary>
    Available,
    NotRecursive,
    Missing
}
