namespace LorsaLio.LocalSound;

/// <summary>
/// The addresses of the outside services, bound from the "LocalSound" section of appsettings.json.
/// </summary>
public class LocalSoundOptions
{
}
