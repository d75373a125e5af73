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
    #line 2 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"

#line default
#line hidden
#line 3 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
    using System;

#line default
#line hidden
#line 4 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
    using LorsaLio.LocalSound.Features.Library;

#line default
#line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Sources/ComputerFolders.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Sources_ComputerFolders : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<LorsaLio.LocalSound.ViewModels.ComputerFoldersViewModel>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 6 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
  
    foreach (ComputerFolderEntry folder in Model.Folders)
    {
        bool isCurrentFolder = !string.IsNullOrEmpty(Model.CurrentPath) && LorsaLio.LocalSound.Features.Library.LibraryService.FolderPathComparer.Equals(Model.CurrentPath, folder.Path);
        string iconClass = folder.Kind switch
        {
            ComputerFolderKind.Music => "fa-music-alt",
            ComputerFolderKind.Removable => "fa-usb-drive",
            ComputerFolderKind.Network => "fa-network-wired",
            ComputerFolderKind.Optical => "fa-compact-disc",
            ComputerFolderKind.Fixed => "fa-hdd",
            ComputerFolderKind.Downloads => "fa-download",
            ComputerFolderKind.Libraries => "fa-books",
            ComputerFolderKind.Library => "fa-book",
            _ => "fa-folder"
        };
        string kindAttribute = folder.Kind switch
        {
            ComputerFolderKind.Optical => "optical",
            ComputerFolderKind.Removable => "removable",
            _ => null
        };
        string ejectLabel = multiLanguageService.GetValue("sources/computer/eject");

#line default
#line hidden
#nullable disable
            WriteLiteral("    <li class=\"sublist sublist--computerFolder sublist--closed\" data-path=\"");
#nullable restore
#line 29 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
                                                                             Write(folder.Path);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-kind=\"");
#nullable restore
#line 29 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
                                                                                                        Write(kindAttribute);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("title", " title=\"", 1225, "\"", 1278, 1);
#nullable restore
#line 29 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
WriteAttributeValue("", 1233, folder.IsGroup ? folder.Name : folder.Path, 1233, 45, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n        <div class=\"computerFolder__row\">\r\n            <button type=\"button\" class=\"sublist__toggle button button--plain\" aria-expanded=\"false\"");
            BeginWriteAttribute("aria-label", " aria-label=\"", 1425, "\"", 1450, 1);
#nullable restore
#line 31 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
WriteAttributeValue("", 1438, folder.Name, 1438, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                <span class=\"fa fa-angle-right\"></span>\r\n            </button>\r\n");
#nullable restore
#line 34 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
            if (folder.IsGroup)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button type=\"button\" class=\"computerFolder__caption button button--plain\" aria-expanded=\"false\"><span");
            BeginWriteAttribute("class", " class=\"", 1701, "\"", 1717, 2);
            WriteAttributeValue("", 1709, "fa", 1709, 2, true);
#nullable restore
#line 36 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
WriteAttributeValue(" ", 1711, iconClass, 1712, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span>");
#nullable restore
#line 36 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
                                                                                                          Write(folder.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n");
#nullable restore
#line 37 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <a");
            BeginWriteAttribute("href", " href=\"", 1815, "\"", 1879, 2);
            WriteAttributeValue("", 1822, "/sources/computer?path=", 1822, 23, true);
#nullable restore
#line 39 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
WriteAttributeValue("", 1845, Uri.EscapeDataString(folder.Path), 1845, 34, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-path=\"");
#nullable restore
#line 39 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
                                                                                                                                  Write(folder.Path);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("title", " title=\"", 1905, "\"", 1925, 1);
#nullable restore
#line 39 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
WriteAttributeValue("", 1913, folder.Path, 1913, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("class", " class=\"", 1926, "\"", 1976, 2);
            WriteAttributeValue("", 1934, "link", 1934, 4, true);
#nullable restore
#line 39 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
WriteAttributeValue(" ", 1938, isCurrentFolder ? "link--current" : null, 1939, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><span");
            BeginWriteAttribute("class", " class=\"", 1983, "\"", 1999, 2);
            WriteAttributeValue("", 1991, "fa", 1991, 2, true);
#nullable restore
#line 39 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
WriteAttributeValue(" ", 1993, iconClass, 1994, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></span>");
#nullable restore
#line 39 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
                                                                                                       Write(folder.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</a>\r\n");
#nullable restore
#line 40 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 41 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
             if (folder.CanEject)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button type=\"button\" class=\"button button--plain computerFolder__eject\" data-path=\"");
#nullable restore
#line 43 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
                                                                                               Write(folder.Path);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"");
            BeginWriteAttribute("aria-label", " aria-label=\"", 2204, "\"", 2228, 1);
#nullable restore
#line 43 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
WriteAttributeValue("", 2217, ejectLabel, 2217, 11, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 2229, "\"", 2248, 1);
#nullable restore
#line 43 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
WriteAttributeValue("", 2237, ejectLabel, 2237, 11, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <span class=\"fa fa-eject\" aria-hidden=\"true\"></span>\r\n                </button>\r\n");
#nullable restore
#line 46 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n        <ul class=\"ul--plain\" hidden></ul>\r\n    </li>\r\n");
#nullable restore
#line 50 "D:\C#-dev\LocalSound3\LocalSound.Web\Views\Sources\ComputerFolders.cshtml"
    }

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<LorsaLio.LocalSound.ViewModels.ComputerFoldersViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
