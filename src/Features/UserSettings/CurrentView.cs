namespace LorsaLio.LocalSound.Features.UserSettings;

public class CurrentView
{
}
