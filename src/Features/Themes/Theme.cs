namespace LorsaLio.LocalSound.Features.Themes;

public class Theme
{
    public string Code { get; set; } = "";
}
