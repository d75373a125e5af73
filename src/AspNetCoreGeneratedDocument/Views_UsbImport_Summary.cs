/*
 * Renders the body of a USB import summary table as HTML. It writes one row per format with file,
 * imported, skipped and failed counts, followed by a totals row, or a single message row when
 * there are no formats. The totals are computed once from Model.Formats through
 * UsbImportFormatCount.Sum. The opening tbody tag also carries the total file count and any source
 * error as data attributes. The imported, skipped and failed cells stay blank unless
 * Model.ShowResults is set, while file counts are always written. Localized labels come from the
 * injected multiLanguageService.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Builder;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Forms;
    using global::Microsoft.AspNetCore.Components.Routing;
    using global::Microsoft.AspNetCore.Components.Web;
    using global::Microsoft.AspNetCore.Components.Web.Virtualization;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Mvc.TagHelpers;
    #nullable restore
    #line (1,2)-(12,3) "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"

#nullable disable

    #nullable restore
#line (1,4)-(1,32) 1 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
using LorsaLio.LocalSound.Features.UsbImport;

#line default
#line hidden
#nullable disable

    #nullable restore
    /// <summary>
    /// The Identifier metadata ties this class to the view path "/Views/UsbImport/Summary.cshtml",
    /// which is the path view lookup resolves. The generic argument makes Model a
    /// UsbImportSummaryViewModel.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/UsbImport/Summary.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_UsbImport_Summary : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<LorsaLio.LocalSound.ViewModels.UsbImportSummaryViewModel>
    #nullable disable
    {
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Lazily creates the tag helper scope manager on first access, wiring it to the page's
        /// StartTagHelperWritingScope and EndTagHelperWritingScope. Later reads return the same
        /// instance.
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
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
#nullable restore
#line (14,2)-(14,12) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
            
            // The totals are computed before any output because they are needed twice: in the
            // tbody's data-files attribute and again in the totals row.
            var counts = UsbImportFormatCount.Sum(Model.Formats);
            // Hides outcome numbers until results exist. For example, with ShowResults false,
            // count(3) yields "", and with ShowResults true it yields "3". File counts bypass this
            // helper, so they always show.
            Func<int, string> count = value => Model.ShowResults ? value.ToString() : "";


#line default
#line hidden
#nullable disable
            WriteLiteral("<tbody class=\"usbImport__rows\" data-files=\"");
#nullable restore
#line (20,63)-(20,75) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
            // The same total is written again in the totals row, so the attribute and the visible
            // total stay equal.
            Write(counts.Files);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-error=\"");
#nullable restore
#line (20,86)-(20,105) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
            // A null SourceError writes nothing, leaving the attribute as data-error="".
            Write(Model.SourceError);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\n");
#nullable restore
#line (21,2)-(40,9) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
            // An empty format list takes this branch alone, so in that case no per-format rows and
            // no totals row are rendered.
            if (Model.Formats.Count == 0)
            {

#line default
#line hidden
#nullable disable
            // The colspan of 5 matches the five cells of each format row and of the totals row.
            WriteLiteral("        <tr>\n            <td colspan=\"5\" class=\"usbImport__empty\">");
#nullable restore
#line (23,57)-(23,141) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
            // A source error takes precedence. The localized "usbImport/noFiles" text appears only
            // when SourceError is null.
            Write(Model.SourceError ?? multiLanguageService.GetValue("usbImport/noFiles"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n        </tr>\n");
#nullable restore
#line (25,6)-(25,13) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable

#nullable restore
#line (27,4)-(37,5) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
                foreach (var format in Model.Formats)
                {

#line default
#line hidden
#nullable disable
            // Each format is written twice: once as the row's data-format attribute and once as
            // the visible first cell.
            WriteLiteral("            <tr class=\"usbImport__format\" data-format=\"");
#nullable restore
#line (29,59)-(29,77) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
                                                Write(format.Format);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\n                <td>");
#nullable restore
#line (30,22)-(30,36) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
               Write(format.Format);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                <td class=\"usbImport__count\">");
#nullable restore
#line (31,48)-(31,61) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
                                        // The per-format file count is written unconditionally,
                                        // unlike the three outcome cells that follow.
                                        Write(format.Files);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                <td class=\"usbImport__count usbImport__imported\">");
#nullable restore
#line (32,66)-(32,98) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
                                              // Imported, skipped and failed all go through count,
                                              // so with ShowResults false all three cells render
                                              // empty.
                                              Write(count(format.Imported));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                <td class=\"usbImport__count usbImport__skipped\">");
#nullable restore
#line (33,64)-(33,95) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
                                            Write(count(format.Skipped));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n                <td class=\"usbImport__count usbImport__failed\">");
#nullable restore
#line (34,63)-(34,93) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
                                           Write(count(format.Failed));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n            </tr>\n");
#nullable restore
#line (36,5)-(36,12) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
                }

#line default
#line hidden
#nullable disable
            // The totals row sits after the loop but inside the non-empty branch, so it appears
            // exactly once, below the last format row.
            WriteLiteral("        <tr class=\"usbImport__total\">\n            <td>");
#nullable restore
#line (38,22)-(38,63) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
               Write(multiLanguageService.GetValue("usbImport/total"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n            <td class=\"usbImport__count\">");
#nullable restore
#line (39,48)-(39,61) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
                                        Write(counts.Files);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n            <td class=\"usbImport__count usbImport__imported\">");
#nullable restore
#line (40,66)-(40,91) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
                                              // The totals use the same count helper, so they hide
                                              // and show together with the per-format outcome
                                              // cells.
                                              Write(count(counts.Imported));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n            <td class=\"usbImport__count usbImport__skipped\">");
#nullable restore
#line (41,64)-(41,88) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
                                            Write(count(counts.Skipped));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n            <td class=\"usbImport__count usbImport__failed\">");
#nullable restore
#line (42,63)-(42,86) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
                                           Write(count(counts.Failed));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\n        </tr>\n");
#nullable restore
#line (44,2)-(44,9) 4 "/Users/dev/src/LocalSound/LocalSound/Views/UsbImport/Summary.cshtml"
            }

#line default
#line hidden
#nullable disable
            // The closing tag is outside both branches, so the tbody opened above is always
            // closed.
            WriteLiteral("</tbody>\n");
        }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// Properties marked RazorInject are assigned by the page activator before ExecuteAsync
        /// runs. The default! initializer only quiets nullable warnings until that happens.
        /// multiLanguageService supplies the "usbImport/noFiles" and "usbImport/total" labels.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public LorsaLio.LocalSound.Features.MultiLanguage.IMultiLanguageService multiLanguageService { get; private set; } = default!;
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
        /// <summary>
        /// The HTML helper is typed to the same UsbImportSummaryViewModel as Model.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<LorsaLio.LocalSound.ViewModels.UsbImportSummaryViewModel> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
