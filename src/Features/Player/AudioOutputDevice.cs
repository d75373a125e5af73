/*
 * An output device as the player lists it, with id and name.
 */
namespace LorsaLio.LocalSound.Features.Player;

public class AudioOutputDevice
{
    public string Id { get; set; } = "";

    public string Name { get; set; } = "";
}
