#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using LorsaLio.LocalSound;
    using LorsaLio.LocalSound.ViewModels;
    using LorsaLio.LocalSound.Features.Background;
    using LorsaLio.LocalSound.Features.Library;
    using LorsaLio.LocalSound.Features.UserSettings;
    using LorsaLio.LocalSound.Features.Player;
    using LorsaLio.LocalSound.Features.MultiLanguage;
    #line hidden
    // Player fragment view. It is typed to object and reads all of its state from injected
    // services rather than from a model.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Player/Index.cshtml")]
    #nullable restore
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Player_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<object>
    #nullable disable
    {
        #line hidden
        /// <summary>
        /// Shared static attribute naming the "Rating" partial. It is immutable, so reuse across
        /// renders is fine.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "Rating", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 0649
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning restore 0649
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// The scope manager is created on first use, so pages that never reach a tag helper do not
        /// allocate one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Derived strings are computed once at the top because several of them are used in more
        /// than one place. trackCaption, for example, appears in two title attributes and in the
        /// caption text.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
#nullable restore
#line 2 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"

    // The format is chosen from the track length, not the position, so both labels share one
    // layout. A 3725-second track shows "1:02:05" as its length, and position 65 then shows
    // "0:01:05" rather than "1:05". The colons are escaped because TimeSpan custom format strings
    // treat an unescaped ":" as an error.
    string positionFormat = "m\\:ss";
    // The threshold is exactly one hour. A 3599-second track still uses "m\:ss" and shows "59:59",
    // while 3600 switches to "h\:mm\:ss" and shows "1:00:00".
    if(playerService.LengthSeconds >= 3600)
    {
        positionFormat = "h\\:mm\\:ss";
    }

    string positionText = TimeSpan.FromSeconds(playerService.PositionSeconds).ToString(positionFormat);
    string lengthText = TimeSpan.FromSeconds(playerService.LengthSeconds).ToString(positionFormat);

    // With no current track the rating falls back to 0. The group name "playerRating" is passed
    // through to the Rating partial unchanged.
    var ratingViewModel = new RatingViewModel()
    {
        Rating = libraryService.CurrentPlayQueueTrack?.Rating ?? 0,
        Editable = true,
        CssClass = "playerTrack__rating",
        Group = "playerRating"
    };
    // Invariant culture keeps the decimal point a "." in both the range value and the CSS custom
    // property. For example, 42.5 stays "42.5" under a culture that would write "42,5". A radio
    // stream has no seekable position, so its slider is pinned at 0.
    string progressValue = playerService.IsRadio ? "0" : playerService.PositionPercent.ToString(System.Globalization.CultureInfo.InvariantCulture);
    // Invariant culture for the same reason as progressValue, since the value lands in both an
    // HTML attribute and CSS.
    string volume = playerService.VolumePercent.ToString(System.Globalization.CultureInfo.InvariantCulture);
    var radioCaption = playerService.RadioCaption;
    var radioNowPlayingRaw = playerService.RadioNowPlaying;
    var radioMetaCombined = radioCaption;
    if (!string.IsNullOrEmpty(radioNowPlayingRaw))
    {
        // Joins station caption and now-playing text with an em dash when both are present.
        // "Station" and "Song" give "Station — Song". With only "Song" the result is "Song". With
        // no now-playing text the caption is kept as it is, including when it is null or empty.
        radioMetaCombined = string.IsNullOrEmpty(radioMetaCombined) ? radioNowPlayingRaw : radioMetaCombined + " — " + radioNowPlayingRaw;
    }
    // EscapeDataString percent-encodes the whole query value, so "A & B" becomes "A%20%26%20B" and
    // cannot split the query string. The URL is null whenever there is no now-playing text, and
    // that null is what suppresses the search link further down.
    var radioNowPlayingSearchUrl = string.IsNullOrEmpty(radioNowPlayingRaw) ? null : "https://www.youtube.com/results?search_query=" + Uri.EscapeDataString(radioNowPlayingRaw);
    string trackCaption = playerService.IsRadio ? radioMetaCombined : libraryService.CurrentPlayQueueTrack?.Caption;
    // Only a null favicon falls back to the placeholder image, so an empty favicon string is
    // passed through as the src. For local tracks the cover is fetched by track ID, and the
    // placeholder is used when nothing is queued.
    string imageUrl = playerService.IsRadio ? (playerService.RadioFaviconUrl ?? "/img/empty.png") :
        (libraryService.CurrentPlayQueueTrack != null ? "/coverimage?id=" + libraryService.CurrentPlayQueueTrack.ID : "/img/empty.png");

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
<div class=""player__grid"">
    <div");
            BeginWriteAttribute("class", " class=\"", 1996, "\"", 2105, 3);
            WriteAttributeValue("", 2004, "playerWidgets", 2004, 13, true);
            WriteAttributeValue(" ", 2017, 
#nullable restore
#line 40 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                       playerService.IsPlaying ? "isPlaying" : "", 2018, 45, false);
#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 2063, 
#nullable restore
#line 40 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                               playerService.IsRadio ? "isRadio" : "", 2064, 41, false);
#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-live=\"");
#nullable restore
#line 40 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                                                              // The localized "live" label is also exposed as data
                                                                                                                              // on the container, alongside the isPlaying and
                                                                                                                              // isRadio state classes.
                                                                                                                              Write(multiLanguageService.GetValue("player/live"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@""">
        <button class=""button button--plain button--playerPrevious"" value=""previous""");
            BeginWriteAttribute("title", " title=\"", 2250, "\"", 2307, 1);
#nullable restore
#line 41 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 2258, multiLanguageService.GetValue("player/previous"), 2258, 49, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ");
#nullable restore
#line 41 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                                          // A null write emits nothing. For local tracks this
                                                                                                          // leaves only the preceding space, and for radio it
                                                                                                          // adds a bare disabled attribute. The same pattern
                                                                                                          // is used on every control that makes no sense for a
                                                                                                          // live stream.
                                                                                                          Write(playerService.IsRadio ? "disabled" : null);

#line default
#line hidden
#nullable disable
            WriteLiteral(@">
            <span class=""button__icon fa fa-step-backward""></span>
        </button>
        <button class=""button button--plain button--playerStart"" value=""startOrContinue""");
            BeginWriteAttribute("title", " title=\"", 2528, "\"", 2582, 1);
#nullable restore
#line 44 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 2536, multiLanguageService.GetValue("player/start"), 2536, 46, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@">
            <span class=""button__icon fa fa-play""></span>
        </button>
        <button class=""button button--plain button--playerPause"" value=""pause""");
            BeginWriteAttribute("title", " title=\"", 2739, "\"", 2793, 1);
#nullable restore
#line 47 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 2747, multiLanguageService.GetValue("player/pause"), 2747, 46, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@">
            <span class=""button__icon fa fa-pause""></span>
        </button>
        <button class=""button button--plain button--playerNext"" value=""next""");
            BeginWriteAttribute("title", " title=\"", 2949, "\"", 3002, 1);
#nullable restore
#line 50 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 2957, multiLanguageService.GetValue("player/next"), 2957, 45, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ");
#nullable restore
#line 50 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                                    Write(playerService.IsRadio ? "disabled" : null);

#line default
#line hidden
#nullable disable
            WriteLiteral(@">
            <span class=""button__icon fa fa-step-forward""></span>
        </button>
        <button");
            // The loop and random buttons get "on" from persisted user settings rather than player
            // state, so they keep their toggle state across renders and streams.
            BeginWriteAttribute("class", " class=\"", 3149, "\"", 3255, 4);
            WriteAttributeValue("", 3157, "button", 3157, 6, true);
            WriteAttributeValue(" ", 3163, "button--plain", 3164, 14, true);
            WriteAttributeValue(" ", 3177, "button--playerLoop", 3178, 19, true);
            WriteAttributeValue(" ", 3196, 
#nullable restore
#line 53 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                            userSettingsService.UserSettings.PlayerLoop ? "on" : "", 3197, 58, false);
#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" value=\"loop\"");
            BeginWriteAttribute("title", " title=\"", 3269, "\"", 3322, 1);
#nullable restore
#line 53 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 3277, multiLanguageService.GetValue("player/loop"), 3277, 45, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ");
#nullable restore
#line 53 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                                     Write(playerService.IsRadio ? "disabled" : null);

#line default
#line hidden
#nullable disable
            WriteLiteral(@">
            <span class=""button__icon fa fa-infinity""></span>
        </button>
        <button");
            BeginWriteAttribute("class", " class=\"", 3465, "\"", 3575, 4);
            WriteAttributeValue("", 3473, "button", 3473, 6, true);
            WriteAttributeValue(" ", 3479, "button--plain", 3480, 14, true);
            WriteAttributeValue(" ", 3493, "button--playerRandom", 3494, 21, true);
            WriteAttributeValue(" ", 3514, 
#nullable restore
#line 56 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                               userSettingsService.UserSettings.PlayerRandom ? "on" : "", 3515, 60, false);
#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" value=\"random\"");
            BeginWriteAttribute("title", " title=\"", 3591, "\"", 3646, 1);
#nullable restore
#line 56 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 3599, multiLanguageService.GetValue("player/random"), 3599, 47, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ");
#nullable restore
#line 56 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                                      Write(playerService.IsRadio ? "disabled" : null);

#line default
#line hidden
#nullable disable
            WriteLiteral(@">
            <span class=""button__icon fa fa-random""></span>
        </button>
    </div>
");
#nullable restore
#line 59 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
     if(playerService.IsRadio)
    {

#line default
#line hidden
#nullable disable
            // A radio stream has no library track, so the track ID is empty and editing is always
            // off.
            WriteLiteral("    <div class=\"playerTrack\" data-trackid=\"\" data-editable=\"false\">\n");
#nullable restore
#line 62 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
    }
    else
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"playerTrack\" data-trackid=\"");
#nullable restore
#line 65 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                     // With no current track the ID writes nothing, which leaves
                                     // data-trackid empty, the same as the radio branch.
                                     Write(libraryService.CurrentPlayQueueTrack?.ID);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-editable=\"");
#nullable restore
#line 65 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                      // A track is marked editable only when something is
                                                                                      // queued and the library service recognises its ID
                                                                                      // as a library track. Otherwise "false" is written,
                                                                                      // so the attribute is always present.
                                                                                      Write((!playerService.IsRadio && libraryService.CurrentPlayQueueTrack != null && libraryService.IsLibraryTrack(libraryService.CurrentPlayQueueTrack.ID)) ? "true" : "false");

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\n");
#nullable restore
#line 66 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"playerTrack__titleWrapper\"");
            BeginWriteAttribute("title", " title=\"", 4228, "\"", 4244, 1);
#nullable restore
#line 67 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 4236, trackCaption, 4236, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\n            <span class=\"playerTrack__positionSeconds\">");
#nullable restore
#line 68 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                // For radio the position slot is left empty because
                                                // a stream has no elapsed time to show.
                                                Write(playerService.IsRadio ? "" : positionText);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\n            <span class=\"playerTrack__caption\" data-station-link-title=\"");
#nullable restore
#line 69 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                  // These two data attributes carry the same localized
                                                                  // titles used on the homepage and search links
                                                                  // below. This keeps both available on the caption
                                                                  // element even when a link is not rendered.
                                                                  Write(multiLanguageService.GetValue("player/radioHomepage"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-track-link-title=\"");
#nullable restore
#line 69 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                                                               Write(multiLanguageService.GetValue("player/searchYouTube"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\n");
#nullable restore
#line 70 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                // Radio caption layout follows these rules. The station name links to its homepage
                // when one is known and is plain text otherwise. The dash separator appears only
                // when both the station name and the now-playing text are present. Now-playing
                // text is only ever rendered as a search link, never as plain text.
                if(playerService.IsRadio){
                    if(!string.IsNullOrEmpty(radioCaption)){
                        if(!string.IsNullOrEmpty(playerService.RadioHomepage))
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <a class=\"radioExternal playerTrack__link\"");
            BeginWriteAttribute("href", " href=\"", 4887, "\"", 4922, 1);
#nullable restore
#line 75 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 4894, playerService.RadioHomepage, 4894, 28, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 4923, "\"", 4985, 1);
#nullable restore
#line 75 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 4931, multiLanguageService.GetValue("player/radioHomepage"), 4931, 54, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 75 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                                                                                                        Write(radioCaption);

#line default
#line hidden
#nullable disable
            WriteLiteral("</a>\n");
#nullable restore
#line 76 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                        }
                        else
                        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 79 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                       Write(radioCaption);

#line default
#line hidden
#nullable disable
#nullable restore
#line 79 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                         
                        }
                    }
                    // Mirrors the joining rule used for radioMetaCombined, so the visible text
                    // matches the title attribute built from trackCaption.
                    if(!string.IsNullOrEmpty(radioCaption) && !string.IsNullOrEmpty(radioNowPlayingRaw))
                    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 82 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                   Write(" — ");

#line default
#line hidden
#nullable disable
#nullable restore
#line 82 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                       
                    }
                    // This is non-null exactly when radioNowPlayingRaw is non-empty. With no
                    // station caption, the link appears alone and no dash precedes it.
                    if(!string.IsNullOrEmpty(radioNowPlayingSearchUrl))
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <a class=\"radioExternal playerTrack__link\"");
            BeginWriteAttribute("href", " href=\"", 5498, "\"", 5516, 1);
#nullable restore
#line 85 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 5505, radioNowPlayingSearchUrl, 5505, 11, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 5517, "\"", 5579, 1);
#nullable restore
#line 85 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 5525, multiLanguageService.GetValue("player/searchYouTube"), 5525, 54, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 85 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                                                                                              Write(radioNowPlayingRaw);

#line default
#line hidden
#nullable disable
            WriteLiteral("</a>\n");
#nullable restore
#line 86 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                    }
                }
                else
                {

#line default
#line hidden
#nullable disable
#nullable restore
#line 89 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
            // For local tracks the caption is written as text. A null caption writes nothing.
            Write(trackCaption);

#line default
#line hidden
#nullable disable
#nullable restore
#line 89 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                             
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </span>\n            ");
            // Renders the partial named "Rating" with ratingViewModel as its model. The element is
            // self-closing, so the body delegate is empty.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "e5ea3f2d798835ba01dab0c904aaab4cafef77505b111a02c5c2d085e11df3e121187", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
#nullable restore
#line 92 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
// The partial receives the same RatingViewModel instance built at the top of the page.
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = ratingViewModel;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the partial left the content untouched, the tag's own (empty) child content is
            // rendered instead.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End must pair with the Begin above. It restores the enclosing execution context,
            // which is null at this level.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n            <span class=\"playerTrack__lengthSeconds\">");
#nullable restore
#line 93 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                               // For radio the length slot shows the localized
                                               // "live" label, the same text carried by data-live
                                               // on the widget container.
                                               Write(playerService.IsRadio ? multiLanguageService.GetValue("player/live") : lengthText);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</span>
        </div>   
        <label class=""visuallyHidden"" for=""player-position"">");
#nullable restore
#line 95 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                       Write(multiLanguageService.GetValue("player/position"));

#line default
#line hidden
#nullable disable
            // step="any" lets the slider hold fractional percentages such as 42.5 without
            // snapping. The volume slider below uses whole steps.
            WriteLiteral("</label>\n        <input id=\"player-position\" class=\"playerTrack__progress\" type=\"range\" min=\"0\" max=\"100\" step=\"any\"");
            BeginWriteAttribute("value", " value=\"", 6194, "\"", 6216, 1);
#nullable restore
#line 96 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 6202, progressValue, 6202, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Produces, for example, style="--value: 42.5%;", so the filled part of the track
            // follows the current value. The space comes from the second part's prefix.
            BeginWriteAttribute("style", " style=\"", 6217, "\"", 6252, 3);
            WriteAttributeValue("", 6225, "--value:", 6225, 8, true);
            WriteAttributeValue(" ", 6233, 
#nullable restore
#line 96 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                               progressValue

#line default
#line hidden
#nullable disable
            , 6234, 16, false);
            WriteAttributeValue("", 6250, "%;", 6250, 2, true);
            EndWriteAttribute();
            WriteLiteral(" ");
#nullable restore
#line 96 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                                                                    Write(playerService.IsRadio ? "disabled" : null);

#line default
#line hidden
#nullable disable
            WriteLiteral(@" />
    </div>
    <div class=""playerVolume"">
        <button type=""button""");
            // The mute button's "on" class comes from the player's own mute flag, independent of
            // the volume value.
            BeginWriteAttribute("class", " class=\"", 6373, "\"", 6454, 4);
            WriteAttributeValue("", 6381, "button", 6381, 6, true);
            WriteAttributeValue(" ", 6387, "button--plain", 6388, 14, true);
            WriteAttributeValue(" ", 6401, "button--playerMute", 6402, 19, true);
            WriteAttributeValue(" ", 6420, 
#nullable restore
#line 98 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                             playerService.Mute ? "on" : "", 6421, 33, false);
#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" value=\"mute\">\n            <span class=\"visuallyHidden\">");
#nullable restore
#line 99 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                    Write(multiLanguageService.GetValue("player/mute"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\n        </button>\n        <label class=\"visuallyHidden\" for=\"player-volume\">");
#nullable restore
#line 101 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                   Write(multiLanguageService.GetValue("player/volume"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\n        <input id=\"player-volume\" class=\"playerVolume__slider\" type=\"range\" min=\"0\" max=\"100\" step=\"1\"");
            BeginWriteAttribute("value", " value=\"", 6798, "\"", 6818, 1);
#nullable restore
#line 102 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 6806, volume, 6806, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Same pattern as the position slider: a volume of 80 gives style="--value: 80%;".
            BeginWriteAttribute("style", " style=\"", 6819, "\"", 6852, 3);
            WriteAttributeValue("", 6827, "--value:", 6827, 8, true);
            WriteAttributeValue(" ", 6835, 
#nullable restore
#line 102 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                           volume

#line default
#line hidden
#nullable disable
            , 6836, 14, false);
            WriteAttributeValue("", 6850, "%;", 6850, 2, true);
            EndWriteAttribute();
            WriteLiteral(" />\n");
#nullable restore
#line 103 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
        // Mini-player controls appear only in mini mode. The pin button additionally requires the
        // window to support pinning, while the end-mini button is always offered in mini mode.
        if(userSettingsService.UserSettings.MiniPlayer)
        {
            // Read once so the "on" class and aria-pressed cannot disagree within one render.
            bool miniPlayerPinned = userSettingsService.UserSettings.MiniPlayerPinned;
            if(appWindow.CanPin)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button type=\"button\"");
            BeginWriteAttribute("class", " class=\"", 7286, "\"", 7354, 4);
            WriteAttributeValue("", 7294, "button", 7294, 6, true);
            WriteAttributeValue(" ", 7300, "button--plain", 7301, 14, true);
            WriteAttributeValue(" ", 7314, "button--playerPin", 7315, 18, true);
            WriteAttributeValue(" ", 7332, 
#nullable restore
#line 106 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                                                                 miniPlayerPinned ? "on" : "", 7333, 21, false);
#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" value=\"pin\"");
            BeginWriteAttribute("aria-pressed", " aria-pressed=\"", 7367, "\"", 7410, 1);
#nullable restore
#line 106 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
// aria-pressed is given the literal strings "true" and "false" rather than a bool. Razor drops an
// attribute whose value is false, so a bool would remove aria-pressed entirely instead of
// announcing "false".
WriteAttributeValue("", 7382, miniPlayerPinned ? "true" : "false", 7382, 28, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 7411, "\"", 7471, 1);
#nullable restore
#line 106 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 7419, multiLanguageService.GetValue("player/alwaysOnTop"), 7419, 52, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\n                    <span class=\"visuallyHidden\">");
#nullable restore
#line 107 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                            Write(multiLanguageService.GetValue("player/alwaysOnTop"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\n                </button>\n");
#nullable restore
#line 109 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("            <button type=\"button\" class=\"button button--plain button--playerEndMini\" value=\"endMini\"");
            BeginWriteAttribute("title", " title=\"", 7723, "\"", 7785, 1);
#nullable restore
#line 112 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 7731, multiLanguageService.GetValue("player/endMiniPlayer"), 7731, 54, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\n                <span class=\"visuallyHidden\">");
#nullable restore
#line 113 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                        Write(multiLanguageService.GetValue("player/endMiniPlayer"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\n            </button>\n");
#nullable restore
#line 115 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("    </div>\n    <div class=\"playerCover\"");
            BeginWriteAttribute("title", " title=\"", 7966, "\"", 7982, 1);
#nullable restore
#line 117 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
// The cover tooltip uses the same caption as the title bar: the combined radio text or the track
// caption.
WriteAttributeValue("", 7974, trackCaption, 7974, 8, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-homepage=\"");
#nullable restore
#line 117 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
                                               // Written for local tracks too. A null homepage
                                               // leaves the attribute empty.
                                               Write(playerService.RadioHomepage);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\n        <img");
            BeginWriteAttribute("src", " src=\"", 8042, "\"", 8057, 1);
#nullable restore
#line 118 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
WriteAttributeValue("", 8048, imageUrl, 8048, 9, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"playerCover__image\" />\n    </div>\n</div>\n<div class=\"playerBackgroundFader\"></div>");
        }
        #pragma warning restore 1998
#nullable restore
#line 1 "C:\Users\garvivan\Documents\Projects\LocalSound\src\Views\Player\Index.cshtml"
      
    /// <summary>
    /// Services are assigned by the view activator after construction. default! only satisfies
    /// nullability until then, so none of them should be read before rendering starts.
    /// </summary>
    [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
    public IAppWindow appWindow { get; private set; } = default!;
    [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
    public ILibraryService libraryService { get; private set; } = default!;
    [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
    public IUserSettingsService userSettingsService { get; private set; } = default!;
    [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
    public IPlayerService playerService { get; private set; } = default!;
    [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
    public IMultiLanguageService multiLanguageService { get; private set; } = default!;

#line default
#line hidden
#nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
