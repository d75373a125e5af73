using LorsaLio.LocalSound.Features.Distribution;
using System;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// The about dialog: the product, its version, its website links and its
/// acknowledgments.
/// </summary>
public class AboutViewModel : DialogViewModel
{
    /// <summary>
    /// The name of this product.
    /// </summary>
    public const string ProductName = "LocalSound";

    /// <summary>
    /// The path of the website's support page.
    /// </summary>
    public const string SupportPath = "support";

    /// <summary>
    /// The path of the website's release history page.
    /// </summary>
    public const string ReleaseHistoryPath = "localsound/releases";

    /// <summary>
    /// The path of the website's feature requests page.
    /// </summary>
    public const string FeatureRequestsPath = "tribe";

    // The contact address.
    public const string Author = "contact@lorsalio.example";

    // The display text of the website link.
    public const string UrlText = "lorsalio.example";

    // The website's front page.
    public const string Url = "https://www.lorsalio.example";

    /// <summary>
    /// The version of this build.
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// The URL of a website page: under the language's folder when the language is
    /// one of WebsiteLanguages, otherwise under the site root.
    /// </summary>
    public static string WebsiteUrl(string path, string languageCode)
    {
        // Only the website's languages have a folder of their own — see
        // WebsiteLanguages.
        var language = Array.Find(WebsiteLanguages,
            code => string.Equals(code, languageCode, StringComparison.OrdinalIgnoreCase));

        // WebsiteUrl("support", "DE") gives Url + "/de/support", taking the folder spelling from
        // WebsiteLanguages. "en", null or any unlisted code gives Url + "/support".
        return language == null
            ? $"{Url}/{path}"
            : $"{Url}/{language}/{path}";
    }

    /// <summary>
    /// The URL a link addresses when it is the website's front page, one of its
    /// pages in any language, a site link or an acknowledgment's URL; null
    /// otherwise.
    /// </summary>
    public static string FindWebsite(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            // Null, empty or whitespace input matches no site address.
            return null;
        }

        // The input is trimmed so surrounding whitespace does not defeat the match.
        url = url.Trim();

        // The site's front page
        if (string.Equals(url, Url, StringComparison.OrdinalIgnoreCase))
        {
            return Url;
        }

        // Matching ignores case, but the built URL is returned, so the result has the canonical
        // spelling rather than the input's.
        foreach (var path in WebsitePaths)
        {
            // The page without a language folder, then with each of the
            // website's languages.
            var canonical = WebsiteUrl(path, null);

            if (string.Equals(url, canonical, StringComparison.OrdinalIgnoreCase))
            {
                return canonical;
            }

            foreach (var language in WebsiteLanguages)
            {
                var translated = WebsiteUrl(path, language);

                if (string.Equals(url, translated, StringComparison.OrdinalIgnoreCase))
                {
                    return translated;
                }
            }
        }

        // A notice's markdown links to the site
        if (NoticeMarkdown.IsSiteLink(url))
        {
            // The link is returned in Uri's absolute form rather than as given.
            return new Uri(url).AbsoluteUri;
        }

        // One of the acknowledgments' URLs
        foreach (var credit in Dependencies)
        {
            if (string.Equals(url, credit.Url, StringComparison.OrdinalIgnoreCase))
            {
                // The list's own spelling is returned, not the input's.
                return credit.Url;
            }
        }

        return null;
    }

    public AboutViewModel()
    {
    }

    /// <summary>
    /// The acknowledged products and services, with their websites.
    /// </summary>
    public static readonly AboutCredit[] Dependencies =
    [
        new("MusicBee", "https://www.getmusicbee.com/"),
        new("Photino.NET", "https://github.com/tryphotino/photino.NET"),
        new("BASS (Un4seen Developments)", "https://www.un4seen.com/bass.html"),
        new("LAME", "https://lame.sourceforge.io/"),
        new("TagLibSharp", "https://github.com/mono/taglib-sharp"),
        new("Velopack", "https://github.com/velopack/velopack"),
        new("MusicBrainz", "https://musicbrainz.org/"),
        new("Cover Art Archive", "https://coverartarchive.org/"),
        new("Radio Browser", "https://www.radio-browser.info/")
    ];

    /// <summary>
    /// The languages the website has a folder of its own for.
    /// </summary>
    public static readonly string[] WebsiteLanguages =
    [
        "de",
        "fr",
        "it",
        "es"
    ];

    // The website pages the about dialog links to.
    private static readonly string[] WebsitePaths =
    [
        SupportPath,
        ReleaseHistoryPath,
        FeatureRequestsPath
    ];
}

/// <summary>
/// One acknowledged product: its name and its website URL.
/// </summary>
public class AboutCredit(string name, string url)
{
    public string Name { get; } = name;

    public string Url { get; } = url;
}
