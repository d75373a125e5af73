using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.AspNetCore.Html;
using System.Globalization;
using System.Net;
using System.Text.Json;

namespace LorsaLio.LocalSound.Features.MultiLanguage;

/// <summary>
/// Reads the flat "key": "text" strings files in Languages/ (one per language, English being the
/// fallback) and picks the language and regional format from the user settings.
/// </summary>
public class MultiLanguageService : IMultiLanguageService
{
    public const string FallbackLanguageCode = "en";
    public static readonly string LanguagesFolder = Path.Combine(AppContext.BaseDirectory, "Features", "MultiLanguage", "Languages");

    // The culture the process started with, so "Automatic" still finds it after ApplyCulture.
    private static readonly CultureInfo _systemCulture = CultureInfo.CurrentCulture;

    private readonly IUserSettingsService _userSettingsService;
    private readonly ILogger<MultiLanguageService> _logger;
    private readonly Dictionary<string, Dictionary<string, string>> _strings = new(StringComparer.OrdinalIgnoreCase);

    public MultiLanguageService(IUserSettingsService userSettingsService, ILogger<MultiLanguageService> logger)
    {
        _userSettingsService = userSettingsService;
        _logger = logger;
        foreach (string file in Directory.GetFiles(LanguagesFolder, "*.json").Order(StringComparer.Ordinal))
        {
            string code = Path.GetFileNameWithoutExtension(file);
            _strings[code] = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))!;
            SupportedLanguages.Add(new Language { Code = code, Name = CultureInfo.GetCultureInfo(code).NativeName });
        }
        ApplyCulture();
    }

    public string GetValue(string key, params string[] arguments)
    {
        return Format(Text(CurrentLanguageCode, key), arguments);
    }

    public string GetFallbackValue(string key, params string[] arguments)
    {
        return Format(Text(FallbackLanguageCode, key), arguments);
    }

    public HtmlString GetValueHtml(string key, params string[] arguments)
    {
        // The text is the strings file's own HTML; only the arguments come from outside.
        return new HtmlString(Format(Text(CurrentLanguageCode, key), arguments.Select(argument => WebUtility.HtmlEncode(argument)).ToArray()));
    }

    /// <summary>
    /// The stored code when it has a strings file, else the system's language when it has one,
    /// else English.
    /// </summary>
    public string CurrentLanguageCode
    {
        get
        {
            string? stored = _userSettingsService.UserSettings.CurrentLanguageCode;
            if (!string.IsNullOrEmpty(stored) && _strings.ContainsKey(stored))
                return stored;
            string system = _systemCulture.TwoLetterISOLanguageName;
            return _strings.ContainsKey(system) ? system : FallbackLanguageCode;
        }
        set
        {
            _userSettingsService.UserSettings.CurrentLanguageCode = value;
            _userSettingsService.Save();
        }
    }

    public List<Language> SupportedLanguages { get; } = new();

    /// <summary>
    /// The regional format setting when it names a known culture, else ("Automatic", empty or
    /// unknown) the culture the system started the app with.
    /// </summary>
    public CultureInfo CurrentCulture
    {
        get
        {
            string? name = _userSettingsService.UserSettings.RegionalFormat;
            if (!string.IsNullOrWhiteSpace(name))
            {
                try
                {
                    return CultureInfo.GetCultureInfo(name, predefinedOnly: true);
                }
                catch (CultureNotFoundException)
                {
                }
            }
            return _systemCulture;
        }
    }

    /// <summary>
    /// What the "Automatic" regional format means.
    /// </summary>
    public static CultureInfo SystemCulture => _systemCulture;

    /// <summary>
    /// The regional formats the app ships, for the Settings popup.
    /// </summary>
    public static IReadOnlyList<CultureInfo> RegionalFormats { get; } =
        new[] { "en-US", "en-GB", "de-DE", "de-CH", "fr-FR", "it-IT", "es-ES", "nl-NL", "sv-SE", "ja-JP" }.Select(CultureInfo.GetCultureInfo).ToList();

    public void ApplyCulture()
    {
        CultureInfo culture = CurrentCulture;
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }

    // The language's text, else the English one, else the key itself.
    private string Text(string languageCode, string key)
    {
        if (_strings.TryGetValue(languageCode, out var strings) && strings.TryGetValue(key, out string? text))
            return text;
        if (_strings.TryGetValue(FallbackLanguageCode, out strings) && strings.TryGetValue(key, out text))
            return text;
        _logger.LogWarning("No text for the key {Key}.", key);
        return key;
    }

    // Without arguments the text stays as it is, so a caller can still format "{0}" itself.
    private string Format(string text, string[] arguments)
    {
        return arguments.Length == 0 ? text : string.Format(CurrentCulture, text, arguments);
    }
}
