namespace LorsaLio.LocalSound.Features.MultiLanguage;

public class Language
{
}
