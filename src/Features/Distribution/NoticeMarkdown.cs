using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.Distribution;

/// <summary>
/// Renders the news notice's markdown.
/// </summary>
public static class NoticeMarkdown
{
    // A link [text](url), strong **text**, emphasis *text* or _text_ (an underscore inside a word
    // is not one).
    private static readonly Regex _inline = new(
        @"\[(?<text>[^\]]+)\]\((?<url>[^)\s]+)\)|\*\*(?<strong>.+?)\*\*|\*(?<em>[^*]+)\*|(?<!\w)_(?<em>[^_]+)_(?!\w)");

    /// <summary>
    /// Paragraphs (separated by a blank line), emphasis and links; everything else is text. A site
    /// link becomes a button posting its address with the notice form (the website opens through
    /// FindWebsite); any other link keeps only its text.
    /// </summary>
    public static string ToHtml(string markdown)
    {
        var html = new StringBuilder();
        foreach (string paragraph in Regex.Split((markdown ?? "").Replace("\r\n", "\n"), @"\n[ \t]*\n"))
        {
            if (paragraph.Trim().Length > 0)
            {
                html.Append("<p>").Append(Inline(paragraph.Trim())).Append("</p>\n");
            }
        }
        return html.ToString();
    }

    private static string Inline(string text)
    {
        var html = new StringBuilder();
        int at = 0;
        foreach (Match match in _inline.Matches(text))
        {
            html.Append(WebUtility.HtmlEncode(text[at..match.Index]));
            if (match.Groups["url"].Success)
            {
                string url = match.Groups["url"].Value;
                string content = Inline(match.Groups["text"].Value);
                html.Append(IsSiteLink(url)
                    ? $"<button type=\"submit\" class=\"button button--link notice__link\" name=\"url\" value=\"{WebUtility.HtmlEncode(url)}\">{content}</button>"
                    : content);
            }
            else if (match.Groups["strong"].Success)
            {
                html.Append("<strong>").Append(Inline(match.Groups["strong"].Value)).Append("</strong>");
            }
            else
            {
                html.Append("<em>").Append(Inline(match.Groups["em"].Value)).Append("</em>");
            }
            at = match.Index + match.Length;
        }
        return html.Append(WebUtility.HtmlEncode(text[at..])).ToString();
    }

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
