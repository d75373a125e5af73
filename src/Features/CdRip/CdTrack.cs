namespace LorsaLio.LocalSound.Features.CdRip;

/// <summary>
/// One track of an audio CD to rip: its number on the disc, length, whether it is chosen, and its
/// title and performer as typed or looked up.
/// </summary>
public class CdTrack
{
    public int Number { get; set; }

    public double LengthSeconds { get; set; }

    public bool Selected { get; set; } = true;

    public string Title { get; set; } = "";

    public string Performer { get; set; } = "";
}
