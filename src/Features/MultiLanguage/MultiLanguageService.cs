using Microsoft.AspNetCore.Html;
using System.Globalization;

namespace LorsaLio.LocalSound.Features.MultiLanguage;

public class MultiLanguageService : IMultiLanguageService
{
    public string GetValue(string key, params string[] arguments) => throw new NotImplementedException("[start]");
    public string GetFallbackValue(string key, params string[] arguments) => throw new NotImplementedException("[start]");
    public HtmlString GetValueHtml(string key, params string[] arguments) => throw new NotImplementedException("[start]");
    public string CurrentLanguageCode { get => throw new NotImplementedException("[start]"); set => throw new NotImplementedException("[start]"); }
    public List<Language> SupportedLanguages => throw new NotImplementedException("[start]");
    public CultureInfo CurrentCulture => throw new NotImplementedException("[start]");
    public void ApplyCulture() => throw new NotImplementedException("[start]");
}
