#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument {
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadata("Identifier", "/Views/Player/MainNavSound.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_Player_MainNavSound : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<LorsaLio.LocalSound.ViewModels.PlayerMenuViewModel>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
            WriteLiteral("\n<ul class=\"ul--plain mainNavSub mainNavSub--level0\">\n");

     foreach (var item in Model.Items)
    {
        DrawMenuItem(item);
    }

            WriteLiteral("</ul>\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<LorsaLio.LocalSound.ViewModels.PlayerMenuViewModel> Html { get; private set; } = default!;

        private void DrawMenuItem(LorsaLio.LocalSound.ViewModels.PlayerMenuItem item)
        {
            if (item.Separator)
            {
                WriteLiteral("            <li class=\"mainNavSubItem mainNavSubItem--separator\"></li>\n");
                return;
            }

            string iconClass = item.Selected ? "" : item.Icon;
            string stateClasses = (item.Selected ? " mainNavSubItem--selected" : "") + (item.Disabled ? " mainNavSubItem--disabled" : "");

            if (item.Children != null)
            {
                WriteLiteral("            <li");
                BeginWriteAttribute("class", " class=\"", 460, "\"", 514, 3);
                WriteAttributeValue("", 468, "mainNavSubItem", 468, 14, true);
                WriteAttributeValue(" ", 482, "mainNavSubItem--toggler", 483, 24, true);
                WriteAttributeValue("", 506, stateClasses, 506, 8, false);
                EndWriteAttribute();
                WriteLiteral(">\n                <button type=\"button\" class=\"mainNavSubItem__control\">\n                    <span");
                BeginWriteAttribute("class", " class=\"", 613, "\"", 650, 3);
                WriteAttributeValue("", 621, "mainNavSubItem__left", 621, 20, true);
                WriteAttributeValue(" ", 641, "fa", 642, 3, true);
                WriteAttributeValue(" ", 644, iconClass, 645, 5, false);
                EndWriteAttribute();
                WriteLiteral("></span>\n                    <span class=\"mainNavSubItem__center\">");
                Write(item.Text);
                WriteLiteral("</span>\n                    <span class=\"mainNavSubItem__right\"></span>\n                </button>\n                <ul class=\"ul--plain mainNavSub mainNavSub--level1\">\n");
                foreach (var child in item.Children)
                {
                    DrawMenuItem(child);
                }
                WriteLiteral("                </ul>\n            </li>\n");
                return;
            }

            if (item.Disabled)
            {
                WriteLiteral("            <li");
                BeginWriteAttribute("class", " class=\"", 1157, "\"", 1187, 2);
                WriteAttributeValue("", 1165, "mainNavSubItem", 1165, 14, true);
                WriteAttributeValue("", 1179, stateClasses, 1179, 8, false);
                EndWriteAttribute();
                WriteLiteral(">\n                <span class=\"mainNavSubItem__control\">\n                    <span");
                BeginWriteAttribute("class", " class=\"", 1270, "\"", 1307, 3);
                WriteAttributeValue("", 1278, "mainNavSubItem__left", 1278, 20, true);
                WriteAttributeValue(" ", 1298, "fa", 1299, 3, true);
                WriteAttributeValue(" ", 1301, iconClass, 1302, 5, false);
                EndWriteAttribute();
                WriteLiteral("></span>\n                    <span class=\"mainNavSubItem__center\">");
                Write(item.Text);
                WriteLiteral("</span>\n                    <span class=\"mainNavSubItem__right\"></span>\n                </span>\n            </li>\n");
                return;
            }

            WriteLiteral("            <li");
            BeginWriteAttribute("class", " class=\"", 1546, "\"", 1576, 2);
            WriteAttributeValue("", 1554, "mainNavSubItem", 1554, 14, true);
            WriteAttributeValue("", 1568, stateClasses, 1568, 8, false);
            EndWriteAttribute();
            WriteLiteral(">\n                <a class=\"mainNavSubItem__control\"");
            BeginWriteAttribute("href", " href=\"", 1629, "\"", 1646, 1);
            WriteAttributeValue("", 1636, item.Href, 1636, 10, false);
            EndWriteAttribute();
            WriteLiteral(" data-openinpopup=\"");
            Write(item.OpenInPopup ? "true" : null);
            WriteLiteral("\" data-openradiowebsite=\"");
            Write(item.OpenRadioWebsite ? "true" : null);
            WriteLiteral("\">\n                    <span");
            BeginWriteAttribute("class", " class=\"", 1794, "\"", 1831, 3);
            WriteAttributeValue("", 1802, "mainNavSubItem__left", 1802, 20, true);
            WriteAttributeValue(" ", 1822, "fa", 1823, 3, true);
            WriteAttributeValue(" ", 1825, iconClass, 1826, 5, false);
            EndWriteAttribute();
            WriteLiteral("></span>\n                    <span class=\"mainNavSubItem__center\">");
            Write(item.Text);
            WriteLiteral("</span>\n                    <span");
            BeginWriteAttribute("class", " class=\"", 1941, "\"", 2028, 2);
            WriteAttributeValue("", 1949, "mainNavSubItem__right", 1949, 21, true);
            WriteAttributeValue(" ", 1970, item.OpenRadioWebsite ? "fa fa-external-link-alt" : "", 1971, 57, false);
            EndWriteAttribute();
            WriteLiteral("></span>\n                </a>\n            </li>\n");
        }
    }
}
#pragma warning restore 1591
