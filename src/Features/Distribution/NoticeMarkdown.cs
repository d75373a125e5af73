using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.Distribution;

/// <summary>
/// Renders the news notice's markdown.
/// </summary>
public static class NoticeMarkdown
{
    /// <summary>
    /// Whether a link points at a page of the product's website over https.
    /// </summary>
    public static bool IsSiteLink(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)
            && uri.Scheme == Uri.UriSchemeHttps
            && string.Equals(uri.Host, new Uri(AboutViewModel.Url).Host, StringComparison.OrdinalIgnoreCase);
    }
}
