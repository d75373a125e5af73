using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.Features.MusicBrainz;

public class MissingCoversService : IMissingCoversService
{
    public bool IsRunning => false;
    public MissingCoversPlan Plan() => throw new NotImplementedException("[musicbrainz]");
    public bool Start() => throw new NotImplementedException("[musicbrainz]");
    public void Cancel() => throw new NotImplementedException("[musicbrainz]");
    public void CancelAndWait(TimeSpan timeout) => throw new NotImplementedException("[musicbrainz]");
}
