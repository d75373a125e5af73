#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line 1 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\_ViewImports.cshtml"
    using global::System;

    #line default
    #line hidden
    #line 2 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\_ViewImports.cshtml"
    using global::System.Collections.Generic;

    #line default
    #line hidden
    #line 3 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\_ViewImports.cshtml"
    using global::System.Linq;

    #line default
    #line hidden
    #line 4 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\_ViewImports.cshtml"
    using global::System.Threading.Tasks;

    #line default
    #line hidden
    #line 5 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\_ViewImports.cshtml"
    using global::Microsoft.AspNetCore.Mvc;

    #line default
    #line hidden
    #line 6 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\_ViewImports.cshtml"
    using global::Microsoft.AspNetCore.Mvc.Rendering;

    #line default
    #line hidden
    #line 7 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\_ViewImports.cshtml"
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;

    #line default
    #line hidden
    #line 8 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\_ViewImports.cshtml"
    using global::LorsaLio.LocalSound.Features.MultiLanguage;

    #line default
    #line hidden
    #line 8 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\_ViewImports.cshtml"
    using global::LorsaLio.LocalSound.ViewModels;

    #line default
    #line hidden
    #line 1 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerContextNav.cshtml"

#line default
#line hidden
#line 2 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerContextNav.cshtml"
    using System;

#line default
#line hidden
#line 3 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerContextNav.cshtml"
    using LorsaLio.LocalSound.Features.Library;

#line default
#line hidden
    /// <summary>
    /// The Identifier is the view path the runtime finds this page by, so moving or renaming the
    /// view changes which request reaches this class.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Sources/ComputerContextNav.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Sources_ComputerContextNav : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<LorsaLio.LocalSound.ViewModels.ComputerContextNavViewModel>
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// The scope manager is made on first use, once per page instance, and bound to this page's
        /// writing scopes so tag helper output is buffered per element.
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
        /// <summary>
        /// One attribute instance shared by every render. Its value names the partial view that is
        /// rendered, so renaming that partial means changing this name.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "CopyToLibraryNav", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 1998
        /// <summary>
        /// Items come out in this order: refresh, rip (only when CanRip), the copy-to-library
        /// partial (always), then add folder (only when CanAddToLibrary).
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 5 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerContextNav.cshtml"
  
    // Built before any output because the partial further down takes it as its model. Model.Path
    // must not be null, as Uri.EscapeDataString throws on null. A path such as "C:\A B" goes into
    // the query as "C%3A%5CA%20B".
    CopyToLibraryNavViewModel copyToLibraryNav = new CopyToLibraryNavViewModel
    {
        Caption = multiLanguageService.GetValue("sources/computer/copyShownTracks"),
        Url = $"/usbimport/copyfolder?path={Uri.EscapeDataString(Model.Path)}",
        LibraryFolders = Model.CopyToLibraryFolders
    };

#line default
#line hidden
#nullable disable
            // Unlike the other items, the refresh button carries no data-href, only the
            // data-computer-refresh marker.
            WriteLiteral("\r\n<ul class=\"ul--plain contextNav contextNav--computer\">\r\n    <li class=\"contextNavItem\">\r\n        <button type=\"button\" class=\"contextNavItem__control\" data-computer-refresh=\"true\">\r\n            <span class=\"contextNavItem__left fa fa-sync\"></span>\r\n            <span class=\"contextNavItem__center\">");
#nullable restore
#line 16 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerContextNav.cshtml"
                                           Write(multiLanguageService.GetValue("sources/computer/refresh"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n            <span class=\"contextNavItem__right\"></span>\r\n        </button>\r\n    </li>\r\n");
#nullable restore
#line 20 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerContextNav.cshtml"
    // The rip item opens a modal popup; the add-folder item further down opens a popup without
    // data-modal.
    if (Model.CanRip)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <li class=\"contextNavItem\">\r\n            <button type=\"button\" class=\"contextNavItem__control\" data-href=\"/cdrip?path=");
#nullable restore
#line 22 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerContextNav.cshtml"
                                                                              // Escaped the same way as the copy URL so that
                                                                              // spaces, ampersands and backslashes in the path
                                                                              // survive the query string.
                                                                              Write(Uri.EscapeDataString(Model.Path));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-openinpopup=\"true\" data-modal=\"true\">\r\n                <span class=\"contextNavItem__left fa fa-compact-disc\"></span>\r\n                <span class=\"contextNavItem__center\">");
#nullable restore
#line 24 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerContextNav.cshtml"
                                                Write(multiLanguageService.GetValue("cdRip/ripCd"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n                <span class=\"contextNavItem__right\"></span>\r\n            </button>\r\n        </li>\r\n");
#nullable restore
#line 28 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerContextNav.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("    ");
            // The partial is self-closing, so its child content is empty and the lambda returns at
            // once.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "2069474b7aaa449a236959572955e3764b89ba8aec09562025324707ad808ff18025", async() => {
                return;
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // The name is set on the helper and also recorded on the context so the element's
            // output keeps the attribute.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The partial gets the model built at the top. The partial itself decides what it
            // shows when there are no library folders.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = copyToLibraryNav;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When the helper leaves the content unset, the element's own (empty) child content is
            // used.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Must pair with the Begin above; it restores the enclosing execution context.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 31 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerContextNav.cshtml"
    if (Model.CanAddToLibrary)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <li class=\"contextNavItem\">\r\n            <button type=\"button\" class=\"contextNavItem__control\" data-href=\"/library/settings?addFolder=");
#nullable restore
#line 33 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerContextNav.cshtml"
                                                                                      Write(Uri.EscapeDataString(Model.Path));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-openinpopup=\"true\">\r\n                <span class=\"contextNavItem__left fa fa-plus\"></span>\r\n                <span class=\"contextNavItem__center\">");
#nullable restore
#line 35 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerContextNav.cshtml"
                                                Write(multiLanguageService.GetValue("sources/computer/addFolder"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n                <span class=\"contextNavItem__right\"></span>\r\n            </button>\r\n        </li>\r\n");
#nullable restore
#line 39 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerContextNav.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("</ul>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are filled from the request's services before ExecuteAsync runs, so
        /// each service must be registered or activation fails.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::LorsaLio.LocalSound.Features.MultiLanguage.IMultiLanguageService multiLanguageService { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<LorsaLio.LocalSound.ViewModels.ComputerContextNavViewModel> Html { get; private set; }
        /// <summary>
        /// One runner per page instance, used for every tag helper on the page.
        /// </summary>
        global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
