namespace LorsaLio.LocalSound.Features.CdRip;

public class CdTrack
{
}
