namespace LorsaLio.LocalSound.Features.MultiLanguage;

/// <summary>
/// A language the app has a strings file for: its code (the file name, e.g. "en") and its name in
/// that language.
/// </summary>
public class Language
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
}
