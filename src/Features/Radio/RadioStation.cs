namespace LorsaLio.LocalSound.Features.Radio;

public class RadioStation
{
}
