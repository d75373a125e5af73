/*
 * Renders the library reorganize dialog as a POST form to /library/reorganize, built from a
 * ReorganizeViewModel whose Plan holds folders, planned moves and conflicts. ExecuteAsync opens a
 * form tag-helper scope and passes it a body lambda that writes one block per folder: a selection
 * checkbox, the folder's pattern, its state or move statistics, and its conflicts. After that come
 * the overall total and the submit buttons. Begin does not run the lambda. It runs later, when the
 * form's content is requested, after the tag helpers and attributes are attached. The mutable
 * fields are per-render scratch state that ExecuteAsync reuses in a fixed order. Localised text
 * comes from multiLanguageService keys throughout.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using System.Threading.Tasks;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Razor.Internal;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.Hosting;
using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace AspNetCoreGeneratedDocument
{
    /// <summary>
    /// Razor page typed to ReorganizeViewModel. Model.Plan must be non-null because ExecuteAsync
    /// reads Plan.Moves before writing any form markup.
    /// </summary>
    [RazorCompiledItemMetadata("Identifier", "/Views/Library/Reorganize.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_Library_Reorganize : RazorPage<ReorganizeViewModel>
    {
        /// <summary>
        /// The id must match the '#reorganizeForm' selector that the closing script passes to
        /// bindDialog, or the dialog script will not find the form.
        /// </summary>
        private static readonly TagHelperAttribute FormIdAttribute =
            new TagHelperAttribute("id", new HtmlString("reorganizeForm"), HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute FormClassAttribute =
            new TagHelperAttribute("class", new HtmlString("form dialogForm reorganizeForm"), HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds a plain string rather than an HtmlString because its value is cast to string and
        /// assigned to FormTagHelper.Method. An HtmlString would make that cast throw.
        /// </summary>
        private static readonly TagHelperAttribute FormMethodAttribute =
            new TagHelperAttribute("method", "post", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute FormActionAttribute =
            new TagHelperAttribute("action", new HtmlString("/library/reorganize"), HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute FormAutocompleteAttribute =
            new TagHelperAttribute("autocomplete", new HtmlString("off"), HtmlAttributeValueStyle.DoubleQuotes);

        /// <summary>
        /// Current tag-helper context. Begin sets it and End resets it. It is only valid between
        /// those two calls inside ExecuteAsync.
        /// </summary>
        private TagHelperExecutionContext tagHelperExecutionContext;
        /// <summary>
        /// Scratch holder for an attribute value captured by
        /// BeginWriteTagHelperAttribute/EndWriteTagHelperAttribute. Each data-* attribute
        /// overwrites it immediately before use.
        /// </summary>
        private string tagHelperStringValueBuffer;
        private TagHelperScopeManager tagHelperScopeManager;
        private FormTagHelper formTagHelper;
        private RenderAtEndOfFormTagHelper renderAtEndOfFormTagHelper;
        private readonly TagHelperRunner tagHelperRunner = new TagHelperRunner();

        [RazorInject]
        public IMultiLanguageService multiLanguageService { get; private set; }

        [RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        [RazorInject]
        public IUrlHelper Url { get; private set; }

        [RazorInject]
        public IViewComponentHelper Component { get; private set; }

        [RazorInject]
        public IJsonHelper Json { get; private set; }

        [RazorInject]
        public IHtmlHelper<ReorganizeViewModel> Html { get; private set; }

        /// <summary>
        /// Created lazily on first use and then reused, so every Begin/End pair in a render shares
        /// one manager and its stack of contexts.
        /// </summary>
        private TagHelperScopeManager TagHelperScopeManager
        {
            get
            {
                if (tagHelperScopeManager == null)
                {
                    tagHelperScopeManager = new TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return tagHelperScopeManager;
            }
        }

        public override async Task ExecuteAsync()
        {
            WriteLiteral("\n");
            var plan = Model.Plan;
            // Counted once from Plan.Moves and shared by the total message, the warning and the
            // run button. The per-folder ToMove figures are displayed separately and are never
            // summed here.
            var moves = plan.Moves.Count;

            // The lambda captures plan and moves. It is only stored here and runs when the form's
            // content is produced.
            tagHelperExecutionContext = TagHelperScopeManager.Begin("form", TagMode.StartTagAndEndTag,
                "e92c70b598bdb943443c2ca23aca6386f689a620685c50405539a1710b51e8837032", async () =>
            {
                WriteLiteral("\n");
                // This hidden submit button comes before the visible ones, so it is the form's
                // default button. Pressing Enter in the form submits Button=preview rather than
                // Button=run.
                WriteLiteral("    <button type=\"submit\" name=\"Button\"");
                BeginWriteAttribute("value", " value=\"", 500, "\"", 567, 1);
                WriteAttributeValue("", 508, "preview", 508, 59, false);
                EndWriteAttribute();
                WriteLiteral(" class=\"hiddenDefaultButton\">");
                Write(multiLanguageService.GetValue("reorganize/title"));
                WriteLiteral("</button>\n    <input type=\"hidden\" name=\"PopupID\"");
                BeginWriteAttribute("value", " value=\"", 696, "\"", 718, 1);
                // PopupID goes back to the server with both the preview and run submissions.
                WriteAttributeValue("", 704, Model.PopupID, 704, 14, false);
                EndWriteAttribute();
                WriteLiteral(" />\n    <p class=\"reorganizeForm__intro\">");
                Write(multiLanguageService.GetValue("reorganize/intro"));
                WriteLiteral("</p>\n\n    <fieldset class=\"reorganizeForm__folders\">\n        <legend class=\"visuallyHidden\">");
                Write(multiLanguageService.GetValue("reorganize/folders"));
                WriteLiteral("</legend>\n");

                // The loop index names both the form fields and the element ids. Folder i posts as
                // Folders[i], so the indices run from 0 to Count-1 without gaps, in plan order.
                for (var index = 0; index < plan.Folders.Count; index++)
                {
                    var folder = plan.Folders[index];
                    // Only the Available state enables a folder. Every other state greys out the
                    // row and disables its checkbox.
                    var isAvailable = folder.State == ReorganizeFolderState.Available;
                    // Conflicts are matched to the folder by equality of conflict.Root with
                    // folder.Path. This rescans every conflict for each folder, and a conflict
                    // whose Root matches no folder path is never shown.
                    var conflicts = plan.Conflicts.Where(conflict => conflict.Root == folder.Path).ToList();

                    WriteLiteral("            <div");
                    BeginWriteAttribute("class", " class=\"", 1265, "\"", 1380, 3);
                    WriteAttributeValue("", 1273, "librarySettingsForm__folder", 1273, 27, true);
                    WriteAttributeValue(" ", 1300, "reorganizeForm__folder", 1301, 23, true);
                    // When the folder is available the value is null, so this part and its leading
                    // space are left out. An available row then gets class
                    // "librarySettingsForm__folder reorganizeForm__folder".
                    WriteAttributeValue(" ", 1323, isAvailable ? null : "reorganizeForm__folder--disabled", 1324, 56, false);
                    EndWriteAttribute();
                    WriteLiteral(">\n                <div class=\"labelInputWrapper\">\n                    <span class=\"reorganizeForm__label\">");
                    Write(multiLanguageService.GetValue("librarySettings/folder"));
                    WriteLiteral("</span>\n                    <div class=\"checkboxLabelWrapper\">\n                        <div class=\"checkbox\">\n                            <input type=\"checkbox\"");
                    BeginWriteAttribute("name", " name=\"", 1703, "\"", 1730, 3);
                    WriteAttributeValue("", 1710, "Folders[", 1710, 8, true);
                    // For index 2 this produces name="Folders[2].Selected".
                    WriteAttributeValue("", 1718, index, 1718, 2, false);
                    WriteAttributeValue("", 1720, "].Selected", 1720, 10, true);
                    EndWriteAttribute();
                    WriteLiteral(" value=\"true\"");
                    BeginWriteAttribute("id", " id=\"", 1744, "\"", 1769, 2);
                    WriteAttributeValue("", 1749, "reorganize-folder-", 1749, 18, true);
                    WriteAttributeValue("", 1767, index, 1767, 2, false);
                    EndWriteAttribute();
                    WriteLiteral(" ");
                    // Writing null outputs nothing, so the bare checked and disabled attributes
                    // appear only when their conditions hold.
                    Write(folder.Selected ? "checked" : null);
                    WriteLiteral(" ");
                    Write(isAvailable ? null : "disabled");
                    // Points the checkbox at the status block below, whose id is built from the
                    // same index.
                    BeginWriteAttribute("aria-describedby", " aria-describedby=\"", 1841, "\"", 1885, 2);
                    WriteAttributeValue("", 1860, "reorganize-folder-info-", 1860, 23, true);
                    WriteAttributeValue("", 1883, index, 1883, 2, false);
                    EndWriteAttribute();
                    WriteLiteral(" />\n                            <div class=\"checkbox__display\"></div>\n                        </div>\n                        <label");
                    // The label's for value repeats the checkbox id pattern, so clicking the path
                    // toggles the box.
                    BeginWriteAttribute("for", " for=\"", 2017, "\"", 2043, 2);
                    WriteAttributeValue("", 2023, "reorganize-folder-", 2023, 18, true);
                    WriteAttributeValue("", 2041, index, 2041, 2, false);
                    EndWriteAttribute();
                    WriteLiteral(" class=\"reorganizeForm__path\"");
                    BeginWriteAttribute("title", " title=\"", 2073, "\"", 2093, 1);
                    WriteAttributeValue("", 2081, folder.Path, 2081, 12, false);
                    EndWriteAttribute();
                    WriteLiteral(">");
                    Write(folder.Path);
                    WriteLiteral("</label>\n                    </div>\n                    <input type=\"hidden\"");
                    // This hidden "false" field follows the checkbox in document order. A checked
                    // box posts "true" then "false". An unchecked box, or a disabled one (browsers
                    // do not submit disabled inputs), posts only "false". The field is never
                    // missing from the submission.
                    BeginWriteAttribute("name", " name=\"", 2183, "\"", 2210, 3);
                    WriteAttributeValue("", 2190, "Folders[", 2190, 8, true);
                    WriteAttributeValue("", 2198, index, 2198, 2, false);
                    WriteAttributeValue("", 2200, "].Selected", 2200, 10, true);
                    EndWriteAttribute();
                    WriteLiteral(" value=\"false\" />\n                    <input type=\"hidden\"");
                    // Sends the folder path back alongside Selected, so each posted Folders[i]
                    // entry identifies its folder by path as well as by position.
                    BeginWriteAttribute("name", " name=\"", 2269, "\"", 2292, 3);
                    WriteAttributeValue("", 2276, "Folders[", 2276, 8, true);
                    WriteAttributeValue("", 2284, index, 2284, 2, false);
                    WriteAttributeValue("", 2286, "].Path", 2286, 6, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("value", " value=\"", 2293, "\"", 2313, 1);
                    WriteAttributeValue("", 2301, folder.Path, 2301, 12, false);
                    EndWriteAttribute();
                    WriteLiteral(" />\n                </div>\n                <div class=\"labelInputWrapper\">\n                    <span class=\"reorganizeForm__label\">");
                    Write(multiLanguageService.GetValue("librarySettings/pattern"));
                    WriteLiteral("</span>\n                    <code class=\"reorganizeForm__pattern\">");
                    Write(folder.Pattern);
                    WriteLiteral("</code>\n                </div>\n                <div class=\"labelInputWrapper\"");
                    BeginWriteAttribute("id", " id=\"", 2660, "\"", 2690, 2);
                    WriteAttributeValue("", 2665, "reorganize-folder-info-", 2665, 23, true);
                    WriteAttributeValue("", 2688, index, 2688, 2, false);
                    EndWriteAttribute();
                    WriteLiteral(">\n                    <span></span>\n");

                    // The three branches are exclusive. NotRecursive shows a hint. Missing shows
                    // an error. Any other state, including Available, shows the move, in-place and
                    // conflict counts.
                    if (folder.State == ReorganizeFolderState.NotRecursive)
                    {
                        WriteLiteral("                        <p class=\"formHint\">");
                        Write(multiLanguageService.GetValue("reorganize/folderNotRecursive"));
                        WriteLiteral("</p>\n");
                    }
                    else if (folder.State == ReorganizeFolderState.Missing)
                    {
                        WriteLiteral("                        <p class=\"librarySettingsForm__fieldError\">");
                        Write(multiLanguageService.GetValue("reorganize/folderMissing"));
                        WriteLiteral("</p>\n");
                    }
                    else
                    {
                        WriteLiteral("                        <dl class=\"reorganizeForm__stats\">\n                            <div class=\"reorganizeForm__stat\">\n                                <dt>");
                        Write(multiLanguageService.GetValue("reorganize/statMove"));
                        WriteLiteral("</dt>\n                                <dd>");
                        // "#,##0" adds group separators and drops decimals using the current
                        // culture. For example, 12345 renders as "12,345" under en-US, and 0
                        // renders as "0".
                        Write(folder.ToMove.ToString("#,##0"));
                        WriteLiteral("</dd>\n                            </div>\n                            <div class=\"reorganizeForm__stat\">\n                                <dt>");
                        Write(multiLanguageService.GetValue("reorganize/statInPlace"));
                        WriteLiteral("</dt>\n                                <dd>");
                        Write(folder.InPlace.ToString("#,##0"));
                        WriteLiteral("</dd>\n                            </div>\n                            <div class=\"reorganizeForm__stat\">\n                                <dt>");
                        Write(multiLanguageService.GetValue("reorganize/statConflicts"));
                        WriteLiteral("</dt>\n                                <dd>");
                        Write(folder.Conflicts.ToString("#,##0"));
                        WriteLiteral("</dd>\n                            </div>\n                        </dl>\n");
                    }
                    WriteLiteral("                </div>\n");

                    // The conflict list is written only when at least one conflict matched this
                    // folder's path.
                    if (conflicts.Count > 0)
                    {
                        WriteLiteral("                    <div class=\"labelInputWrapper\">\n                        <span class=\"reorganizeForm__label\">");
                        Write(multiLanguageService.GetValue("reorganize/conflictsTitle"));
                        WriteLiteral("</span>\n                        <div class=\"reorganizeForm__conflicts\">\n                            <ul>\n");
                        foreach (var conflict in conflicts)
                        {
                            WriteLiteral("                                    <li");
                            // The tooltip holds the full source file path and the full target
                            // separated by an arrow. The visible text shows the shorter relative
                            // paths.
                            BeginWriteAttribute("title", " title=\"", 4682, "\"", 4733, 3);
                            WriteAttributeValue("", 4690, conflict.Track.FullFilePath, 4690, 28, false);
                            WriteAttributeValue(" ", 4718, "→", 4719, 2, true);
                            WriteAttributeValue(" ", 4720, conflict.To, 4721, 12, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(conflict.RelativeFrom);
                            WriteLiteral(" → ");
                            Write(conflict.RelativeTo);
                            WriteLiteral("</li>\n");
                        }
                        WriteLiteral("                            </ul>\n                        </div>\n                    </div>\n");
                    }
                    WriteLiteral("            </div>\n");
                }

                WriteLiteral("    </fieldset>\n\n    <p class=\"reorganizeForm__total\">\n        ");
                // Picks the message by count. 0 uses totalNone, 1 uses totalOne, and anything
                // larger passes the formatted count to "reorganize/total". For example, 1500 moves
                // passes "1,500".
                Write(moves == 0 ? multiLanguageService.GetValue("reorganize/totalNone")
                    : moves == 1 ? multiLanguageService.GetValue("reorganize/totalOne")
                    : multiLanguageService.GetValue("reorganize/total", moves.ToString("#,##0")));
                WriteLiteral("\n    </p>\n");
                // The warning appears only when at least one file would move.
                if (moves > 0)
                {
                    WriteLiteral("        <p class=\"formHint reorganizeForm__warning\">");
                    Write(multiLanguageService.GetValue("reorganize/warning"));
                    WriteLiteral("</p>\n");
                }

                WriteLiteral("\n    <div class=\"formActions\">\n        <button type=\"submit\" name=\"Button\"");
                BeginWriteAttribute("value", " value=\"", 5485, "\"", 5548, 1);
                WriteAttributeValue("", 5493, "run", 5493, 55, false);
                EndWriteAttribute();
                WriteLiteral(" class=\"button button--main\" ");
                // With no moves the run button is disabled, and Enter still submits only the
                // preview button above.
                Write(moves == 0 ? "disabled" : null);
                WriteLiteral(">");
                Write(multiLanguageService.GetValue("reorganize/startButton"));
                // type="button" keeps the cancel button from submitting the form.
                WriteLiteral("</button>\n        <button type=\"button\" class=\"button button--cancel\">");
                Write(multiLanguageService.GetValue("forms/cancelButton"));
                WriteLiteral("</button>\n    </div>\n");
            });

            // Both tag helpers are attached to the same form context and run together by
            // tagHelperRunner.
            formTagHelper = CreateTagHelper<FormTagHelper>();
            tagHelperExecutionContext.Add(formTagHelper);
            renderAtEndOfFormTagHelper = CreateTagHelper<RenderAtEndOfFormTagHelper>();
            tagHelperExecutionContext.Add(renderAtEndOfFormTagHelper);
            tagHelperExecutionContext.AddHtmlAttribute(FormIdAttribute);
            tagHelperExecutionContext.AddHtmlAttribute(FormClassAttribute);
            // The method goes into the tag helper's Method property and is also recorded as a
            // tag-helper attribute. FormTagHelper receives it through the property, not as a plain
            // HTML attribute.
            formTagHelper.Method = (string)FormMethodAttribute.Value;
            tagHelperExecutionContext.AddTagHelperAttribute(FormMethodAttribute);
            tagHelperExecutionContext.AddHtmlAttribute(FormActionAttribute);
            tagHelperExecutionContext.AddHtmlAttribute(FormAutocompleteAttribute);

            // Write HTML-encodes PopupID into a capture buffer. Html.Raw below then adds the
            // encoded text as-is, so it is not encoded a second time.
            BeginWriteTagHelperAttribute();
            Write(Model.PopupID);
            tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            tagHelperExecutionContext.AddHtmlAttribute("data-popup-id", Html.Raw(tagHelperStringValueBuffer), HtmlAttributeValueStyle.DoubleQuotes);

            BeginWriteTagHelperAttribute();
            Write(multiLanguageService.GetValue("reorganize/title"));
            tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            tagHelperExecutionContext.AddHtmlAttribute("data-popup-title", Html.Raw(tagHelperStringValueBuffer), HtmlAttributeValueStyle.DoubleQuotes);

            // The tag helpers run before the body is rendered.
            await tagHelperRunner.RunAsync(tagHelperExecutionContext);
            // If no tag helper replaced the content, SetOutputContentAsync runs the body lambda.
            // This is the point where the folder markup is actually written.
            if (!tagHelperExecutionContext.Output.IsContentModified)
            {
                await tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(tagHelperExecutionContext.Output);
            // Pops this form's context and restores the enclosing scope. It must pair with the
            // Begin call above.
            tagHelperExecutionContext = TagHelperScopeManager.End();

            // The script comes after the form markup so that bindDialog can find
            // '#reorganizeForm'. It also passes the PopupID used in the form's data-popup-id and
            // hidden field.
            WriteLiteral("\n<script>\n    lorsaLio.localSound.reorganize.bindDialog('#reorganizeForm', '");
            Write(Model.PopupID);
            WriteLiteral("');\n</script>\n");
        }
    }
}
#pragma warning restore 1591
