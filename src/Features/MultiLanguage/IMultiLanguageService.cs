/*
 * Looks up translated strings by key, with the given arguments filled in, as plain text, as HTML
 * or as a fallback value. It also holds the active language and culture that the lookups use.
 */
using Microsoft.AspNetCore.Html;
using System.Globalization;

namespace LorsaLio.LocalSound.Features.MultiLanguage;

public interface IMultiLanguageService
{
    string GetValue(string key, params string[] arguments);
    string GetFallbackValue(string key, params string[] arguments);
    HtmlString GetValueHtml(string key, params string[] arguments);
    string CurrentLanguageCode { get; set; }
    List<Language> SupportedLanguages { get; }
    CultureInfo CurrentCulture { get; }
    // Makes GetValueHtml's global format strings ("{0}, {1}") use the active language's separators.
    void ApplyCulture();
}
