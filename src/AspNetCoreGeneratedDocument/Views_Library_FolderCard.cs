/*
 * Renders one folder card of the library settings form as HTML, using a
 * LibraryFolderCardViewModel. ExecuteAsync writes the markup top to bottom in one pass. Each
 * input's name has the form "Folders[Index].Property", so that many cards posted together bind to
 * one list. Each id, label "for" and aria reference is a fixed prefix joined to FieldId, which
 * pairs labels with their own card's inputs. Visible text comes from the injected
 * multiLanguageService, and a PartialTagHelper is run part way through to insert the path pattern
 * help.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    /// <summary>
    /// Links this class to the FolderCard.cshtml view path so the view engine can find it by that
    /// identifier; the hot reload attribute that follows makes an edit produce a new type instead
    /// of patching this one.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Library/FolderCard.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Library_FolderCard : Microsoft.AspNetCore.Mvc.Razor.RazorPage<LorsaLio.LocalSound.ViewModels.LibraryFolderCardViewModel>
    {
        /// <summary>
        /// A single static attribute object that every render shares; it carries the partial's
        /// name="PathPatternHelp", which ExecuteAsync copies into PartialTagHelper.Name and also
        /// records on the execution context.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "PathPatternHelp", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context returned by the scope manager's Begin for the partial tag, and is
        /// replaced by whatever End returns once that tag has been written.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// One runner per page instance; RunAsync calls the tag helpers that were added to a
        /// context so that they fill in its Output.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Stays null until the first tag helper on the page needs a scope; see the lazy getter
        /// below.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            // Builds the manager on first use and passes it the page's StartTagHelperWritingScope
            // and EndTagHelperWritingScope, so a tag helper's child content is written to a buffer
            // and not straight to the response.
            get
            {
                // A render with no tag helper never creates the manager. Once created, it is
                // reused for the rest of this page instance.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Assigned anew through CreateTagHelper on each render. The field only holds the instance
        /// between creation, property setting and the run.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        /// <summary>
        /// Writes the whole card in document order. Literal markup and model values are
        /// interleaved, and the one await point is the partial render, so output order matches
        /// source order.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The outer div wraps all seven rows of the card: path, recursive, watch, extensions,
            // pattern, auto organize and cover file name, followed by the remove button.
            WriteLiteral("\r\n<div class=\"librarySettingsForm__folder\">\r\n    <div class=\"labelInputWrapper\">\r\n        <label");
            // The numeric arguments to BeginWriteAttribute and WriteAttributeValue are character
            // offsets and lengths in the .cshtml markup. They do not affect the HTML that is
            // written. The last argument is how many value parts follow before EndWriteAttribute.
            BeginWriteAttribute("for", " for=\"", 183, "\"", 215, 2);
            WriteAttributeValue("", 189, "input--path-", 189, 12, true);
            #nullable restore
#line (5,21)-(5,35) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// When FieldId is "7", this "for" becomes "input--path-7", which matches the text input's id
// written below. If two cards share a FieldId, both labels point at the first matching element on
// the page.
WriteAttributeValue("", 201, Model.FieldId, 201, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (5,37)-(5,84) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// The label text is looked up by key, so the markup holds no fixed language.
Write(multiLanguageService.GetValue("librarySettings/folder"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n        <div>\r\n            <div class=\"inputButtonWrapper\">\r\n                <input");
            // The id is built from the same prefix and FieldId as the label's "for" above. Those
            // two have to stay in step when either one is renamed.
            BeginWriteAttribute("id", " id=\"", 366, "\"", 397, 2);
            WriteAttributeValue("", 371, "input--path-", 371, 12, true);
            #nullable restore
#line (7,38)-(7,52) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 383, Model.FieldId, 383, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Index picks the list slot and FieldId picks the DOM id, and the two are separate
            // values. With Index 2, this name becomes "Folders[2].AbsoluteFolderPath".
            BeginWriteAttribute("name", " name=\"", 398, "\"", 445, 3);
            WriteAttributeValue("", 405, "Folders[", 405, 8, true);
            #nullable restore
#line (7,65)-(7,76) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// With sequential indexing and the default collection binder, posted cards need indexes 0, 1, 2
// and so on with no gaps. Binding stops at the first missing index.
WriteAttributeValue("", 413, Model.Index, 413, 12, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 425, "].AbsoluteFolderPath", 425, 20, true);
            EndWriteAttribute();
            WriteLiteral(" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 458, "\"", 498, 1);
#nullable restore
#line (7,93)-(7,130) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// The path is written as a non-literal value, so it is HTML-encoded, and quotes or angle brackets
// in a folder name stay inside the value attribute.
WriteAttributeValue("", 466, Model.Folder.AbsoluteFolderPath, 466, 32, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" spellcheck=\"false\" autocomplete=\"off\"");
            // This attribute has only one value part. When that part is null, Razor leaves the
            // whole class attribute out and does not write an empty class="".
            BeginWriteAttribute("class", " class=\"", 537, "\"", 621, 1);
#nullable restore
#line (7,167)-(7,252) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// If PathErrorKey is null or empty, the attribute is dropped. Otherwise the input gets class
// "input--invalid".
WriteAttributeValue("", 545, string.IsNullOrEmpty(Model.Folder.PathErrorKey) ? null : "input--invalid", 545, 76, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // This uses the same test as the class above, so the red styling and
            // aria-invalid="true" always appear together.
            BeginWriteAttribute("aria-invalid", " aria-invalid=\"", 622, "\"", 703, 1);
#nullable restore
#line (7,305)-(7,385) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 637, string.IsNullOrEmpty(Model.Folder.PathErrorKey) ? null : "true", 637, 66, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // type="button" keeps the browse button from submitting the form when it is clicked.
            WriteLiteral(" />\r\n                <button type=\"button\" class=\"button button--browseFolder\">");
#nullable restore
#line (8,79)-(8,130) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
Write(multiLanguageService.GetValue("librarySettings/browse"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n            </div>\r\n");
#nullable restore
#line (10,17)-(10,54) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
            // The error paragraph is written only when a path error key is set. Its check mirrors
            // the class and aria-invalid tests above.
            if (!string.IsNullOrEmpty(Model.Folder.PathErrorKey))
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <p class=\"librarySettingsForm__fieldError\" role=\"alert\">");
#nullable restore
#line (11,75)-(11,130) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// The folder path is passed as an extra argument next to the key, so the localized message can
// include the path that failed.
Write(multiLanguageService.GetValue(Model.Folder.PathErrorKey, Model.Folder.AbsoluteFolderPath));

#line default
#line hidden
#nullable disable
            WriteLiteral("</p>\r\n");
#nullable restore
#line (12,17)-(12,18) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
            }

#line default
#line hidden
#nullable disable
            // The first span is empty, so the checkbox lines up under the input column and not
            // under the labels.
            WriteLiteral(@"        </div>
    </div>
    <div class=""labelInputWrapper"">
        <span></span>
        <div class=""checkboxLabelWrapper"">
            <div class=""checkbox"">
                <input type=""checkbox""");
            // With Index 0, this posts as "Folders[0].Recursive". The checkbox sends its value
            // only while it is ticked.
            BeginWriteAttribute("name", " name=\"", 1309, "\"", 1347, 3);
            WriteAttributeValue("", 1316, "Folders[", 1316, 8, true);
            #nullable restore
#line (17,63)-(17,74) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 1324, Model.Index, 1324, 12, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1336, "].Recursive", 1336, 11, true);
            EndWriteAttribute();
            // A ticked box posts the literal string "true", which binds to a bool.
            WriteLiteral(" value=\"true\"");
            BeginWriteAttribute("id", " id=\"", 1361, "\"", 1397, 2);
            WriteAttributeValue("", 1366, "input--recursive-", 1366, 17, true);
            #nullable restore
#line (17,102)-(17,116) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 1383, Model.FieldId, 1383, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ");
#nullable restore
#line (17,118)-(17,139) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// A null result writes nothing, so an unticked box has no checked attribute at all.
Write(Model.Folder.Recursive ? "checked" : null);

#line default
#line hidden
#nullable disable
            WriteLiteral(@" />
                <div class=""checkbox__display""></div>
            </div>
            <label");
            // The label's "for" matches the "input--recursive-" id, so clicking the label text
            // toggles this card's checkbox.
            BeginWriteAttribute("for", " for=\"", 1541, "\"", 1578, 2);
            WriteAttributeValue("", 1547, "input--recursive-", 1547, 17, true);
            #nullable restore
#line (20,21)-(20,35) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 1564, Model.FieldId, 1564, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (20,37)-(20,88) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
Write(multiLanguageService.GetValue("librarySettings/recursive"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</label>
        </div>
    </div>
    <div class=""labelInputWrapper"">
        <span></span>
        <div class=""checkboxLabelWrapper"">
            <div class=""checkbox"">
                <input type=""checkbox""");
            // This is the watch checkbox, which posts "true" under Folders[Index].WatchForNewFiles
            // when it is ticked.
            BeginWriteAttribute("name", " name=\"", 1855, "\"", 1900, 3);
            WriteAttributeValue("", 1862, "Folders[", 1862, 8, true);
            #nullable restore
#line (26,63)-(26,74) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 1870, Model.Index, 1870, 12, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1882, "].WatchForNewFiles", 1882, 18, true);
            EndWriteAttribute();
            WriteLiteral(" value=\"true\"");
            BeginWriteAttribute("id", " id=\"", 1914, "\"", 1946, 2);
            WriteAttributeValue("", 1919, "input--watch-", 1919, 13, true);
            #nullable restore
#line (26,108)-(26,122) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 1932, Model.FieldId, 1932, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Points to the hint paragraph written later with id "hint--watch-" plus FieldId. Both
            // prefixes have to stay the same for screen readers to read the hint.
            BeginWriteAttribute("aria-describedby", " aria-describedby=\"", 1947, "\"", 1992, 2);
            WriteAttributeValue("", 1966, "hint--watch-", 1966, 12, true);
            #nullable restore
#line (26,156)-(26,170) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 1978, Model.FieldId, 1978, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ");
#nullable restore
#line (26,172)-(26,197) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// The checked state comes from Folder.WatchForNewFiles. When false, the null writes no attribute.
Write(Model.Folder.WatchForNewFiles ? "checked" : null);

#line default
#line hidden
#nullable disable
            WriteLiteral(@" />
                <div class=""checkbox__display""></div>
            </div>
            <input type=""hidden""");
            // This hidden input has the same name as the checkbox and comes after it. An unticked
            // box posts only "false". A ticked box posts "true" first, and the binder takes the
            // first value for a bool. Swapping the order would always bind false.
            BeginWriteAttribute("name", " name=\"", 2157, "\"", 2202, 3);
            WriteAttributeValue("", 2164, "Folders[", 2164, 8, true);
            #nullable restore
#line (29,67)-(29,78) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 2172, Model.Index, 2172, 12, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2184, "].WatchForNewFiles", 2184, 18, true);
            EndWriteAttribute();
            // The hidden field is written right after the checkbox's wrapper closes, before the
            // label.
            WriteLiteral(" value=\"false\" />\r\n            <label");
            BeginWriteAttribute("for", " for=\"", 2240, "\"", 2273, 2);
            WriteAttributeValue("", 2246, "input--watch-", 2246, 13, true);
            #nullable restore
#line (30,25)-(30,39) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 2259, Model.FieldId, 2259, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (30,41)-(30,90) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
Write(multiLanguageService.GetValue("librarySettings/watch"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <p class=\"formHint\"");
            // This id is the target of the checkbox's aria-describedby above.
            BeginWriteAttribute("id", " id=\"", 2371, "\"", 2402, 2);
            WriteAttributeValue("", 2376, "hint--watch-", 2376, 12, true);
            #nullable restore
#line (31,45)-(31,59) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 2388, Model.FieldId, 2388, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (31,61)-(31,164) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// Model.WatchOffOnThisComputer picks which of two hint keys is shown. Either way the checkbox is
// still rendered and can be posted.
Write(multiLanguageService.GetValue(Model.WatchOffOnThisComputer ? "librarySettings/watchOffHint" : "librarySettings/watchHint"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</p>
        </div>
    </div>
    <div class=""labelInputWrapper"">
        <label");
            // The label's "for" matches the id of the extensions text input written below.
            BeginWriteAttribute("for", " for=\"", 2612, "\"", 2650, 2);
            WriteAttributeValue("", 2618, "input--extensions-", 2618, 18, true);
            #nullable restore
#line (35,21)-(35,35) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 2636, Model.FieldId, 2636, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (35,37)-(35,90) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
Write(multiLanguageService.GetValue("librarySettings/extensions"));

#line default
#line hidden
#nullable disable
            // The extensions input uses the "input--extensions-" prefix with FieldId for its id,
            // and Folders[Index].IncludeExtensionWildCardList for its name.
            WriteLiteral("</label>\r\n        <div>\r\n            <input");
            BeginWriteAttribute("id", " id=\"", 2755, "\"", 2792, 2);
            WriteAttributeValue("", 2760, "input--extensions-", 2760, 18, true);
            #nullable restore
#line (37,40)-(37,54) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 2778, Model.FieldId, 2778, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 2793, "\"", 2850, 3);
            WriteAttributeValue("", 2800, "Folders[", 2800, 8, true);
            #nullable restore
#line (37,67)-(37,78) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 2808, Model.Index, 2808, 12, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2820, "].IncludeExtensionWildCardList", 2820, 30, true);
            EndWriteAttribute();
            WriteLiteral(" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 2863, "\"", 2913, 1);
#nullable restore
#line (37,95)-(37,138) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// The wildcard list is posted back as a single string, exactly as typed. This view does not split
// it.
WriteAttributeValue("", 2871, Model.Folder.IncludeExtensionWildCardList, 2871, 42, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" spellcheck=\"false\" autocomplete=\"off\"");
            BeginWriteAttribute("class", " class=\"", 2952, "\"", 3042, 1);
#nullable restore
#line (37,172)-(37,261) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// ExtensionsErrorKey drives the class, aria-invalid and the paragraph below, in the same way the
// path error does.
WriteAttributeValue("", 2960, string.IsNullOrEmpty(Model.Folder.ExtensionsErrorKey) ? null : "input--invalid", 2960, 82, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("aria-invalid", " aria-invalid=\"", 3043, "\"", 3130, 1);
#nullable restore
#line (37,310)-(37,396) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 3058, string.IsNullOrEmpty(Model.Folder.ExtensionsErrorKey) ? null : "true", 3058, 72, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\r\n");
#nullable restore
#line (38,17)-(38,59) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
            // The paragraph is written only when a key is set. An empty string counts as no error.
            if (!string.IsNullOrEmpty(Model.Folder.ExtensionsErrorKey))
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <p class=\"librarySettingsForm__fieldError\" role=\"alert\">");
#nullable restore
#line (39,75)-(39,136) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// Unlike the path error, no argument is passed, so the message is the plain localized text for the
// key.
Write(multiLanguageService.GetValue(Model.Folder.ExtensionsErrorKey));

#line default
#line hidden
#nullable disable
            WriteLiteral("</p>\r\n");
#nullable restore
#line (40,17)-(40,18) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"        </div>
    </div>
    <div class=""labelInputWrapper"">
        <label");
            BeginWriteAttribute("for", " for=\"", 3460, "\"", 3495, 2);
            WriteAttributeValue("", 3466, "input--pattern-", 3466, 15, true);
            #nullable restore
#line (43,21)-(43,35) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 3481, Model.FieldId, 3481, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (43,37)-(43,86) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
Write(multiLanguageService.GetValue("librarySettings/pattern"));

#line default
#line hidden
#nullable disable
            // The pattern input's id, "input--pattern-" plus FieldId, is also handed to the help
            // partial further down as its InputId.
            WriteLiteral("</label>\r\n        <div>\r\n            <input");
            BeginWriteAttribute("id", " id=\"", 3597, "\"", 3631, 2);
            WriteAttributeValue("", 3602, "input--pattern-", 3602, 15, true);
            #nullable restore
#line (45,40)-(45,54) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 3617, Model.FieldId, 3617, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 3632, "\"", 3680, 3);
            WriteAttributeValue("", 3639, "Folders[", 3639, 8, true);
            #nullable restore
#line (45,67)-(45,78) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 3647, Model.Index, 3647, 12, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3659, "].FilePathSavePattern", 3659, 21, true);
            EndWriteAttribute();
            WriteLiteral(" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 3693, "\"", 3734, 1);
#nullable restore
#line (45,95)-(45,134) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// The save pattern value is encoded into the attribute like the other text fields.
WriteAttributeValue("", 3701, Model.Folder.FilePathSavePattern, 3701, 33, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" spellcheck=\"false\" autocomplete=\"off\"");
            BeginWriteAttribute("class", " class=\"", 3773, "\"", 3857, 1);
#nullable restore
#line (45,167)-(45,252) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// This tests PatternError, which is error text, not a key as with the other fields.
WriteAttributeValue("", 3781, string.IsNullOrEmpty(Model.Folder.PatternError) ? null : "input--invalid", 3781, 76, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("aria-invalid", " aria-invalid=\"", 3858, "\"", 3939, 1);
#nullable restore
#line (45,305)-(45,385) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 3873, string.IsNullOrEmpty(Model.Folder.PatternError) ? null : "true", 3873, 66, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\r\n");
#nullable restore
#line (46,17)-(46,54) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
            if (!string.IsNullOrEmpty(Model.Folder.PatternError))
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <p class=\"librarySettingsForm__fieldError\" role=\"alert\">");
#nullable restore
#line (47,75)-(47,103) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// The pattern error is written as is, HTML-encoded but not passed through multiLanguageService, so
// its text must already be ready for display.
Write(Model.Folder.PatternError);

#line default
#line hidden
#nullable disable
            WriteLiteral("</p>\r\n");
#nullable restore
#line (48,17)-(48,18) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("            ");
            // Opens a tag helper scope for a self-closing <partial>. The empty async lambda is the
            // child content, which is empty. The long string is a unique id for this tag, used by
            // the runtime.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "a8f9e8e146d7e0cb633c9f30dff2baef1611c6761ac35bcee208d3d1d5190dfb25281", async() => {
            }
            );
            // A fresh PartialTagHelper is created and added to the context, so RunAsync knows
            // which helpers to call for this tag.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // Name is set from the shared static attribute. Recording that attribute as well keeps
            // it visible in the context's attribute list.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // A new PathPatternHelpViewModel is built on each render. Its InputId repeats the
            // "input--pattern-" prefix and FieldId, so with FieldId "7" the help targets
            // "input--pattern-7".
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = new global::LorsaLio.LocalSound.ViewModels.PathPatternHelpViewModel
            {
                InputId = "input--pattern-" + Model.FieldId
            };
            // Records the model value as a "model" attribute on the context, next to the property
            // that was already set.
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // The partial view is rendered into the tag helper's output here. This is the await
            // point where the view can be found and run.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper changed the content, this call fills Output from the empty child
            // content, so Output is complete before it is written.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // The finished partial output goes into the page at this position, between the pattern
            // field and the closing divs.
            Write(__tagHelperExecutionContext.Output);
            // End pops the scope that Begin pushed. Skipping it would leave later tag helper
            // output in the wrong writing scope.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n    <div class=\"labelInputWrapper\">\r\n        <span></span>\r\n        <div class=\"checkboxLabelWrapper\">\r\n            <div class=\"checkbox\">\r\n                <input type=\"checkbox\"");
            // This checkbox posts "true" under Folders[Index].OrganizeWhenTrackDataAvailable, and
            // its id prefix is "input--autoOrganize-".
            BeginWriteAttribute("name", " name=\"", 4489, "\"", 4548, 3);
            WriteAttributeValue("", 4496, "Folders[", 4496, 8, true);
            #nullable restore
#line (57,63)-(57,74) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 4504, Model.Index, 4504, 12, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4516, "].OrganizeWhenTrackDataAvailable", 4516, 32, true);
            EndWriteAttribute();
            WriteLiteral(" value=\"true\"");
            BeginWriteAttribute("id", " id=\"", 4562, "\"", 4601, 2);
            WriteAttributeValue("", 4567, "input--autoOrganize-", 4567, 20, true);
            #nullable restore
#line (57,113)-(57,127) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 4587, Model.FieldId, 4587, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ");
#nullable restore
#line (57,129)-(57,177) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// The checked attribute is written only when Folder.OrganizeWhenTrackDataAvailable is true.
Write(Model.Folder.OrganizeWhenTrackDataAvailable ? "checked" : null);

#line default
#line hidden
#nullable disable
            WriteLiteral(@" />
                <div class=""checkbox__display""></div>
            </div>
            <input type=""hidden""");
            // This is the same checkbox-then-hidden "false" pair as the watch field, so an
            // unticked box still posts an explicit false for this index.
            BeginWriteAttribute("name", " name=\"", 4780, "\"", 4839, 3);
            WriteAttributeValue("", 4787, "Folders[", 4787, 8, true);
            #nullable restore
#line (60,67)-(60,78) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 4795, Model.Index, 4795, 12, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4807, "].OrganizeWhenTrackDataAvailable", 4807, 32, true);
            EndWriteAttribute();
            WriteLiteral(" value=\"false\" />\r\n            <label");
            BeginWriteAttribute("for", " for=\"", 4877, "\"", 4917, 2);
            WriteAttributeValue("", 4883, "input--autoOrganize-", 4883, 20, true);
            #nullable restore
#line (61,25)-(61,39) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 4903, Model.FieldId, 4903, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (61,41)-(61,95) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
Write(multiLanguageService.GetValue("librarySettings/autoOrganize"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</label>
        </div>
    </div>
    <div class=""labelInputWrapper"">
        <label");
            // The cover file name row uses the "input--coverFileName-" prefix for both the label's
            // "for" and the input's id.
            BeginWriteAttribute("for", " for=\"", 5070, "\"", 5111, 2);
            WriteAttributeValue("", 5076, "input--coverFileName-", 5076, 21, true);
            #nullable restore
#line (65,21)-(65,35) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 5097, Model.FieldId, 5097, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (65,37)-(65,93) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
Write(multiLanguageService.GetValue("librarySettings/coverFileName"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n        <div>\r\n            <input");
            BeginWriteAttribute("id", " id=\"", 5219, "\"", 5259, 2);
            WriteAttributeValue("", 5224, "input--coverFileName-", 5224, 21, true);
            #nullable restore
#line (67,40)-(67,54) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 5245, Model.FieldId, 5245, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // With Index 1, this name becomes "Folders[1].AlbumCoverFileName".
            BeginWriteAttribute("name", " name=\"", 5260, "\"", 5307, 3);
            WriteAttributeValue("", 5267, "Folders[", 5267, 8, true);
            #nullable restore
#line (67,67)-(67,78) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 5275, Model.Index, 5275, 12, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5287, "].AlbumCoverFileName", 5287, 20, true);
            EndWriteAttribute();
            WriteLiteral(" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 5320, "\"", 5360, 1);
#nullable restore
#line (67,95)-(67,132) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 5328, Model.Folder.AlbumCoverFileName, 5328, 32, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The constant 80 becomes maxlength="80", so the browser stops typing at 80
            // characters. The server side still receives whatever is posted.
            BeginWriteAttribute("maxlength", " maxlength=\"", 5361, "\"", 5446, 1);
#nullable restore
#line (67,161)-(67,246) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 5373, 80, 5373, 73, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("placeholder", " placeholder=\"", 5447, "\"", 5532, 1);
#nullable restore
#line (67,293)-(67,379) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// The placeholder appears only while the field is empty and is never posted as a value.
WriteAttributeValue("", 5461, "Cover.*", 5461, 71, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" spellcheck=\"false\" autocomplete=\"off\"");
            BeginWriteAttribute("class", " class=\"", 5571, "\"", 5664, 1);
#nullable restore
#line (67,407)-(67,503) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// CoverFileNameErrorKey follows the same rule as the other keys: null or empty means valid, and
// the attribute is omitted.
WriteAttributeValue("", 5579, string.IsNullOrEmpty(Model.Folder.CoverFileNameErrorKey) ? null : "input--invalid", 5579, 85, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("aria-invalid", " aria-invalid=\"", 5665, "\"", 5755, 1);
#nullable restore
#line (67,541)-(67,628) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
WriteAttributeValue("", 5680, string.IsNullOrEmpty(Model.Folder.CoverFileNameErrorKey) ? null : "true", 5680, 75, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\r\n");
#nullable restore
#line (68,17)-(68,61) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
            // The error paragraph is written before the fixed hint, so when both show, the error
            // comes first.
            if (!string.IsNullOrEmpty(Model.Folder.CoverFileNameErrorKey))
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <p class=\"librarySettingsForm__fieldError\" role=\"alert\">");
#nullable restore
#line (69,75)-(69,143) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// The key is translated without extra arguments.
Write(multiLanguageService.GetValue(Model.Folder.CoverFileNameErrorKey));

#line default
#line hidden
#nullable disable
            WriteLiteral("</p>\r\n");
#nullable restore
#line (70,17)-(70,18) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("            <p class=\"formHint\">");
#nullable restore
#line (71,35)-(71,95) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// This hint is always written for the cover field, whether or not it has an error.
Write(multiLanguageService.GetValue("librarySettings/coverFileNameHint"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</p>
        </div>
    </div>
    <div class=""librarySettingsForm__folderTools"">
        <button type=""button"" class=""button button--removeFolder"" ");
#nullable restore
#line (74,68)-(74,93) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// When ShowRemove is false, the bare word "hidden" is written inside the tag. The button stays in
// the markup but is not displayed. When true, the null writes nothing.
Write(Model.ShowRemove ? null : "hidden");

#line default
#line hidden
#nullable disable
            WriteLiteral(">");
#nullable restore
#line (74,102)-(74,156) 3 "D:\Coding\LocalSound\src\UI\Views\Library\FolderCard.cshtml"
// The button label is localized. type="button" keeps it from submitting the form.
Write(multiLanguageService.GetValue("librarySettings/removeFolder"));

#line default
#line hidden
#nullable disable
            // Closes the tools div and the outer card div opened at the start of ExecuteAsync.
            WriteLiteral(@"</button>
    </div>
</div>
");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The view activator sets these inject properties before ExecuteAsync runs.
        /// multiLanguageService provides every label, hint and keyed error text on the card.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::LorsaLio.LocalSound.Features.MultiLanguage.IMultiLanguageService multiLanguageService { get; private set; }
        /// <summary>
        /// This is the model expression provider made available to the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// This is the URL helper made available to the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        /// <summary>
        /// This is the view component helper made available to the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        /// <summary>
        /// This is the JSON helper made available to the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// This HTML helper is typed to the same LibraryFolderCardViewModel as Model.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<LorsaLio.LocalSound.ViewModels.LibraryFolderCardViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
