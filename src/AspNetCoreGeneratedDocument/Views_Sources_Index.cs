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
    #line 1 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
    using System;

#line default
#line hidden
#line 2 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
    using LorsaLio.LocalSound.Features.Library;

#line default
#line hidden
#line 3 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
    using LorsaLio.LocalSound.Features.UserSettings;

#line default
#line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Sources/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Sources_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
#nullable restore
#line 5 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
  
    bool isPlaylistsOpen = userSettingsService.UserSettings.SourcesPlayListsOpen;
    LorsaLio.LocalSound.Features.Library.ComputerViewSource currentComputerViewSource = libraryService.CurrentViewSource as LorsaLio.LocalSound.Features.Library.ComputerViewSource;

#line default
#line hidden
#nullable disable
            WriteLiteral("<ul class=\"ul--plain\">\n    <li");
            BeginWriteAttribute("title", " title=\"", 329, "\"", 386, 1);
#nullable restore
#line 9 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue("", 337, multiLanguageService.GetValue("sources/library"), 337, 49, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><a href=\"/sources/library\"");
            BeginWriteAttribute("class", " class=\"", 414, "\"", 516, 2);
            WriteAttributeValue("", 422, "link", 422, 4, true);
#nullable restore
#line 9 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue(" ", 426, libraryService.CurrentViewSource.Type == ViewSourceType.Library ? "link--current" : "", 427, 89, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><span class=\"fa fa-music\"></span>");
#nullable restore
#line 9 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                                                                                                                            Write(multiLanguageService.GetValue("sources/library"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</a></li>\n    <li");
            BeginWriteAttribute("title", " title=\"", 617, "\"", 673, 1);
#nullable restore
#line 10 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue("", 625, multiLanguageService.GetValue("sources/genres"), 625, 48, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><a href=\"/sources/genres\"");
            BeginWriteAttribute("class", " class=\"", 700, "\"", 801, 2);
            WriteAttributeValue("", 708, "link", 708, 4, true);
#nullable restore
#line 10 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue(" ", 712, libraryService.CurrentViewSource.Type == ViewSourceType.Genres ? "link--current" : "", 713, 88, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><span class=\"fa fa-tag\"></span>");
#nullable restore
#line 10 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                                                                                                                          Write(multiLanguageService.GetValue("sources/genres"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</a></li>\n    <li");
            BeginWriteAttribute("title", " title=\"", 899, "\"", 956, 1);
#nullable restore
#line 11 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue("", 907, multiLanguageService.GetValue("sources/artists"), 907, 49, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><a href=\"/sources/artists\"");
            BeginWriteAttribute("class", " class=\"", 984, "\"", 1086, 2);
            WriteAttributeValue("", 992, "link", 992, 4, true);
#nullable restore
#line 11 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue(" ", 996, libraryService.CurrentViewSource.Type == ViewSourceType.Artists ? "link--current" : "", 997, 89, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><span class=\"fa fa-guitar-electric\"></span>");
#nullable restore
#line 11 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                                                                                                                               Write(multiLanguageService.GetValue("sources/artists"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</a></li>\n    <li");
            BeginWriteAttribute("title", " title=\"", 1197, "\"", 1253, 1);
#nullable restore
#line 12 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue("", 1205, multiLanguageService.GetValue("sources/albums"), 1205, 48, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><a href=\"/sources/albums\"");
            BeginWriteAttribute("class", " class=\"", 1280, "\"", 1381, 2);
            WriteAttributeValue("", 1288, "link", 1288, 4, true);
#nullable restore
#line 12 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue(" ", 1292, libraryService.CurrentViewSource.Type == ViewSourceType.Albums ? "link--current" : "", 1293, 88, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><span class=\"fa fa-album\"></span>");
#nullable restore
#line 12 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                                                                                                                         Write(multiLanguageService.GetValue("sources/albums"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</a></li>\n    <li");
            BeginWriteAttribute("title", " title=\"", 1481, "\"", 1540, 1);
#nullable restore
#line 13 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue("", 1489, multiLanguageService.GetValue("sources/playQueue"), 1489, 51, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><a href=\"/sources/playqueue\"");
            BeginWriteAttribute("class", " class=\"", 1570, "\"", 1674, 2);
            WriteAttributeValue("", 1578, "link", 1578, 4, true);
#nullable restore
#line 13 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue(" ", 1582, libraryService.CurrentViewSource.Type == ViewSourceType.PlayQueue ? "link--current" : "", 1583, 91, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><span class=\"fa fa-list-ol\"></span>");
#nullable restore
#line 13 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                                                                                                                              Write(multiLanguageService.GetValue("sources/playQueue"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</a></li>\n    <li");
            BeginWriteAttribute("class", " class=\"", 1779, "\"", 1868, 3);
            WriteAttributeValue("", 1787, "sublist", 1787, 7, true);
            WriteAttributeValue(" ", 1794, "sublist--playLists", 1795, 19, true);
#nullable restore
#line 14 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue(" ", 1813, isPlaylistsOpen ? "sublist--open" : "sublist--closed", 1814, 54, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 1869, "\"", 1928, 1);
#nullable restore
#line 14 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue("", 1877, multiLanguageService.GetValue("sources/playLists"), 1877, 51, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\n        <button type=\"button\" class=\"sublist__caption button button--plain\"");
            BeginWriteAttribute("aria-expanded", " aria-expanded=\"", 2006, "\"", 2057, 1);
#nullable restore
#line 15 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue("", 2022, isPlaylistsOpen ? "true" : "false", 2022, 35, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\n            <span class=\"fa fa-chevron-right\"></span>");
#nullable restore
#line 16 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                                                Write(multiLanguageService.GetValue("sources/playLists"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\n        </button>\n        <ul class=\"ul--plain\" ");
#nullable restore
#line 18 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                          Write(isPlaylistsOpen ? null : "hidden");

#line default
#line hidden
#nullable disable
            WriteLiteral(">\n");
#nullable restore
#line 19 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
             if (libraryService.HasLibrary)
            {
                foreach (LorsaLio.LocalSound.Features.Library.PlayList playList in LorsaLio.LocalSound.Features.Library.PlayList.OrderByName(libraryService.Library.PlayLists))
                {
                    

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <li");
            BeginWriteAttribute("title", " title=\"", 2445, "\"", 2467, 1);
#nullable restore
#line 22 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue("", 2453, playList.Name, 2453, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><a");
            BeginWriteAttribute("href", " href=\"", 2471, "\"", 2511, 2);
            WriteAttributeValue("", 2478, "/sources/playlist?id=", 2478, 21, true);
#nullable restore
#line 22 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue("", 2499, playList.ID, 2499, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-playlistid=\"");
#nullable restore
#line 22 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                                                                                                                          Write(playList.ID);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("class", " class=\"", 2543, "\"", 2626, 2);
            WriteAttributeValue("", 2551, "link", 2551, 4, true);
#nullable restore
#line 22 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue(" ", 2555, libraryService.CurrentViewSource == playList ? "link--current" : "", 2556, 70, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><span");
            BeginWriteAttribute("class", " class=\"", 2633, "\"", 2696, 2);
            WriteAttributeValue("", 2641, "fa", 2641, 2, true);
#nullable restore
#line 22 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue(" ", 2643, playList.IsDynamic ? "fa-magic" : "fa-list-music", 2644, 52, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span>");
#nullable restore
#line 22 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                                                                                                                                                                                Write(playList.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</a></li>\n");
#nullable restore
#line 23 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                }
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </ul>\n    </li>\n    <li class=\"sublist sublist--computer sublist--closed\"");
            BeginWriteAttribute("title", " title=\"", 2842, "\"", 2899, 1);
#nullable restore
#line 27 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue("", 2850, multiLanguageService.GetValue("sources/devices"), 2850, 49, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-current=\"");
#nullable restore
#line 27 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                                                                               Write(currentComputerViewSource != null ? "true" : null);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-current-path=\"");
#nullable restore
#line 27 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                                                                                                                                        Write(currentComputerViewSource?.FolderPath);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\n        <button type=\"button\" class=\"sublist__caption button button--plain\" aria-expanded=\"false\">\n            <span class=\"fa fa-chevron-right\"></span>");
#nullable restore
#line 29 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                                                Write(multiLanguageService.GetValue("sources/devices"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\n        </button>\n        <ul class=\"ul--plain\" hidden></ul>\n    </li>\n    <li");
            BeginWriteAttribute("title", " title=\"", 3275, "\"", 3338, 1);
#nullable restore
#line 33 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue("", 3283, multiLanguageService.GetValue("sources/internetRadio"), 3283, 55, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><a href=\"/sources/internetradio\"");
            BeginWriteAttribute("class", " class=\"", 3372, "\"", 3480, 2);
            WriteAttributeValue("", 3380, "link", 3380, 4, true);
#nullable restore
#line 33 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
WriteAttributeValue(" ", 3384, libraryService.CurrentViewSource.Type == ViewSourceType.InternetRadio ? "link--current" : "", 3385, 95, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><span class=\"fa fa-broadcast-tower\"></span>");
#nullable restore
#line 33 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\Index.cshtml"
                                                                                                                                               Write(multiLanguageService.GetValue("sources/internetRadio"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</a></li>\n</ul>\n<script>\n    lorsaLio.localSound.sources.revealComputerFolder();\n</script>\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::LorsaLio.LocalSound.Features.UserSettings.IUserSettingsService userSettingsService { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::LorsaLio.LocalSound.Features.Library.ILibraryService libraryService { get; private set; }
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
