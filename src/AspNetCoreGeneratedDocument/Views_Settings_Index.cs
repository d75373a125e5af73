#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using LorsaLio.LocalSound.ViewModels;

    /// <summary>
    /// Renders the settings popup form for SettingsViewModel. The view is registered under the path
    /// given here. After a hot-reload edit, a new type is created instead of this one being patched
    /// in place.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Settings/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Settings_Index : Microsoft.AspNetCore.Mvc.Razor.RazorPage<LorsaLio.LocalSound.ViewModels.SettingsViewModel>
    {
        /// <summary>
        /// These attribute instances are static and shared by every render, so they must never be
        /// changed. The class and action values are HtmlString, so they are written without further
        /// encoding.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "Automatic", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("form settingsForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("method", "post", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("action", new global::Microsoft.AspNetCore.Html.HtmlString("/settings"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_4 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("autocomplete", new global::Microsoft.AspNetCore.Html.HtmlString("off"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use and then reused for the whole render. Begin pushes a tag helper
        /// scope, and End pops it and returns the enclosing context.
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
            // A fresh 32-hex-digit suffix is added to every id in the form ("N" format has no
            // hyphens). No other copy of this form rendered into the same document can share these
            // ids. Every for, aria-controls, aria-labelledby and aria-describedby below pairs with
            // an id built from the same prefix and this value. If a prefix changes on one side
            // only, the link breaks without any error.
            string formGuid = Guid.NewGuid().ToString("N");

            string formId = "settingsForm";
            // A null or non-matching InvalidField falls back to the sync-mode select, so focus
            // always has a target. Only these fixed selectors reach data-initial-focus, and that
            // attribute is written raw. Any new selector must not contain a double quote.
            string initialFocus = string.Equals(Model.InvalidField, "RecentLibraryLimit", StringComparison.OrdinalIgnoreCase) ? "input[name='RecentLibraryLimit']" : "select[name='LibrarySyncModeAtStartup']";

            // Returns the invalid-state class only for the field the model names, compared
            // ignoring case. Otherwise it returns null, and the class attribute is left out
            // entirely: an attribute whose only value is null is not written.
            string InputClass(string field)
            {
                return string.Equals(Model.InvalidField, field, StringComparison.OrdinalIgnoreCase) ? "input--invalid" : null;
            }

            WriteLiteral("\n");
            // The body lambda does not run here. It runs when the form's content is produced near
            // the end of this method, after the form's tag helpers and attributes have been added
            // to this context. Model values read inside the lambda are read at that later time.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "508f6d6943efa7733c13cee028e1473a6a7148609621415c3e9a6129c5785ff07496", async() => {
                WriteLiteral("\n    <input type=\"hidden\" name=\"PopupID\"");
                BeginWriteAttribute("value", " value=\"", 811, "\"", 833, 1);
                // The popup id is attribute-encoded here. It is posted back with the form and also
                // passed to bindForm in the script after the form.
                WriteAttributeValue("", 819, Model.PopupID, 819, 14, false);
                EndWriteAttribute();
                // This button is hidden but comes first in tree order. On Enter, browsers submit
                // using the first submit button, so Enter posts Button=saveAndClose rather than
                // plain save.
                WriteLiteral(" />\n    <button type=\"submit\" name=\"Button\" value=\"saveAndClose\" class=\"hiddenDefaultButton button--saveAndClose\">");
                Write(multiLanguageService.GetValue("forms/saveAndCloseButton"));
                WriteLiteral("</button>\n\n");
                // Null and empty both skip the alert paragraph, so no empty alert region is ever
                // written.
                if (!string.IsNullOrEmpty(Model.Error))
                {
                    WriteLiteral("        <p class=\"settingsForm__error\" role=\"alert\">");
                    Write(Model.Error);
                    WriteLiteral("</p>\n");
                }
                WriteLiteral(@"
    <div class=""tabs settingsTabs"">
        <div class=""tabs__list"" role=""tablist"">
            <button type=""button"" class=""tabs__tab"" role=""tab"" data-tab=""general"" aria-selected=""true""");
                // The tab and its panel point at each other. aria-controls names the panel's id,
                // and the panel's aria-labelledby names this tab's id.
                BeginWriteAttribute("aria-controls", " aria-controls=\"", 1330, "\"", 1372, 2);
                WriteAttributeValue("", 1346, "settings-general-", 1346, 17, true);
                WriteAttributeValue("", 1363, formGuid, 1363, 9, false);
                EndWriteAttribute();
                BeginWriteAttribute("id", " id=\"", 1373, "\"", 1399, 2);
                WriteAttributeValue("", 1378, "tab-general-", 1378, 12, true);
                WriteAttributeValue("", 1390, formGuid, 1390, 9, false);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(multiLanguageService.GetValue("settings/tab/general"));
                WriteLiteral("</button>\n        </div>\n        <div");
                BeginWriteAttribute("id", " id=\"", 1492, "\"", 1523, 2);
                WriteAttributeValue("", 1497, "settings-general-", 1497, 17, true);
                WriteAttributeValue("", 1514, formGuid, 1514, 9, false);
                EndWriteAttribute();
                WriteLiteral(" class=\"tabs__panel\" role=\"tabpanel\" data-tab=\"general\"");
                BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 1579, "\"", 1618, 2);
                WriteAttributeValue("", 1597, "tab-general-", 1597, 12, true);
                WriteAttributeValue("", 1609, formGuid, 1609, 9, false);
                EndWriteAttribute();
                WriteLiteral(">\n            <div class=\"formFields\">\n                <div class=\"labelInputWrapper\">\n                    <label");
                BeginWriteAttribute("for", " for=\"", 1732, "\"", 1766, 2);
                WriteAttributeValue("", 1738, "input--librarySync-", 1738, 19, true);
                WriteAttributeValue("", 1757, formGuid, 1757, 9, false);
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 1767, "\"", 1846, 1);
                WriteAttributeValue("", 1775, multiLanguageService.GetValue("mainNav/settings/librarySyncAtStartup"), 1775, 71, false);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(multiLanguageService.GetValue("mainNav/settings/librarySyncAtStartup"));
                WriteLiteral("</label>\n                    <select name=\"LibrarySyncModeAtStartup\"");
                BeginWriteAttribute("id", " id=\"", 1987, "\"", 2020, 2);
                WriteAttributeValue("", 1992, "input--librarySync-", 1992, 19, true);
                WriteAttributeValue("", 2011, formGuid, 2011, 9, false);
                EndWriteAttribute();
                WriteLiteral(">\n                        ");
                // Each option opens its own scope. The End call below hands back the enclosing
                // form context. Begin and End must stay paired, or the form attributes added after
                // the body would land on the wrong element.
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "508f6d6943efa7733c13cee028e1473a6a7148609621415c3e9a6129c5785ff014080", async() => {
                    WriteLiteral("\n                            ");
                    Write(multiLanguageService.GetValue("mainNav/settings/librarySync/none"));
                    WriteLiteral("\n                        ");
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                BeginWriteTagHelperAttribute();
                // The posted value is the enum member's numeric code, not its name. Renumbering
                // LibrarySyncMode members changes what this select posts. The same holds for the
                // two options below.
                WriteLiteral(((int)LorsaLio.LocalSound.Features.UserSettings.LibrarySyncMode.None).ToString());
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
                __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "selected", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                // The select here is plain markup with no binding of its own, so only this
                // comparison marks an option as selected. If the model holds none of the three
                // modes, no option is marked and the browser shows the first one.
                AddHtmlAttributeValue("", 2102, (Model.LibrarySyncModeAtStartup == LorsaLio.LocalSound.Features.UserSettings.LibrarySyncMode.None ? "selected" : null), 2102, 77, false);
                EndAddHtmlAttributeValues(__tagHelperExecutionContext);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                // If a tag helper already replaced the content, the body is skipped. Otherwise the
                // option's own body is rendered into the output.
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\n                        ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "508f6d6943efa7733c13cee028e1473a6a7148609621415c3e9a6129c5785ff016665", async() => {
                    WriteLiteral("\n                            ");
                    Write(multiLanguageService.GetValue("mainNav/settings/librarySync/delta"));
                    WriteLiteral("\n                        ");
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                BeginWriteTagHelperAttribute();
                WriteLiteral(((int)LorsaLio.LocalSound.Features.UserSettings.LibrarySyncMode.Delta).ToString());
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
                __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "selected", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                AddHtmlAttributeValue("", 2338, (Model.LibrarySyncModeAtStartup == LorsaLio.LocalSound.Features.UserSettings.LibrarySyncMode.Delta ? "selected" : null), 2338, 78, false);
                EndAddHtmlAttributeValues(__tagHelperExecutionContext);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\n                        ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "508f6d6943efa7733c13cee028e1473a6a7148609621415c3e9a6129c5785ff019253", async() => {
                    WriteLiteral("\n                            ");
                    Write(multiLanguageService.GetValue("mainNav/settings/librarySync/full"));
                    WriteLiteral("\n                        ");
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                BeginWriteTagHelperAttribute();
                WriteLiteral(((int)LorsaLio.LocalSound.Features.UserSettings.LibrarySyncMode.Full).ToString());
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
                __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "selected", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                AddHtmlAttributeValue("", 2575, (Model.LibrarySyncModeAtStartup == LorsaLio.LocalSound.Features.UserSettings.LibrarySyncMode.Full ? "selected" : null), 2575, 77, false);
                EndAddHtmlAttributeValues(__tagHelperExecutionContext);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\n                    </select>\n                </div>\n                <div class=\"labelInputWrapper\">\n                    <label");
                BeginWriteAttribute("for", " for=\"", 2858, "\"", 2899, 2);
                WriteAttributeValue("", 2864, "input--recentLibraryLimit-", 2864, 26, true);
                WriteAttributeValue("", 2890, formGuid, 2890, 9, false);
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 2900, "\"", 2977, 1);
                WriteAttributeValue("", 2908, multiLanguageService.GetValue("mainNav/settings/recentLibraryLimit"), 2908, 69, false);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(multiLanguageService.GetValue("mainNav/settings/recentLibraryLimit"));
                WriteLiteral("</label>\n                    <input type=\"number\" name=\"RecentLibraryLimit\"");
                BeginWriteAttribute("id", " id=\"", 3123, "\"", 3163, 2);
                WriteAttributeValue("", 3128, "input--recentLibraryLimit-", 3128, 26, true);
                WriteAttributeValue("", 3154, formGuid, 3154, 9, false);
                EndWriteAttribute();
                BeginWriteAttribute("class", " class=\"", 3164, "\"", 3207, 1);
                WriteAttributeValue("", 3172, InputClass("RecentLibraryLimit"), 3172, 35, false);
                EndWriteAttribute();
                BeginWriteAttribute("value", " value=\"", 3208, "\"", 3241, 1);
                WriteAttributeValue("", 3216, Model.RecentLibraryLimit, 3216, 25, false);
                EndWriteAttribute();
                // min and max come from the UserSettings constants, so the field's bounds and the
                // stored limits share one source. They are hints only; see novalidate on the form.
                BeginWriteAttribute("min", " min=\"", 3242, "\"", 3287, 1);
                WriteAttributeValue("", 3248, LorsaLio.LocalSound.Features.UserSettings.UserSettings.RecentLibraryLimitMinimum, 3248, 39, false);
                EndWriteAttribute();
                BeginWriteAttribute("max", " max=\"", 3288, "\"", 3333, 1);
                WriteAttributeValue("", 3294, LorsaLio.LocalSound.Features.UserSettings.UserSettings.RecentLibraryLimitMaximum, 3294, 39, false);
                EndWriteAttribute();
                WriteLiteral(" step=\"1\" inputmode=\"numeric\" autocomplete=\"off\" />\n                </div>\n                <div class=\"labelInputWrapper\">\n                    <label");
                BeginWriteAttribute("for", " for=\"", 3483, "\"", 3520, 2);
                WriteAttributeValue("", 3489, "input--regionalFormat-", 3489, 22, true);
                WriteAttributeValue("", 3511, formGuid, 3511, 9, false);
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 3521, "\"", 3594, 1);
                WriteAttributeValue("", 3529, multiLanguageService.GetValue("mainNav/settings/regionalFormat"), 3529, 65, false);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(multiLanguageService.GetValue("mainNav/settings/regionalFormat"));
                WriteLiteral("</label>\n                    <select name=\"RegionalFormat\"");
                BeginWriteAttribute("id", " id=\"", 3719, "\"", 3755, 2);
                WriteAttributeValue("", 3724, "input--regionalFormat-", 3724, 22, true);
                WriteAttributeValue("", 3746, formGuid, 3746, 9, false);
                EndWriteAttribute();
                WriteLiteral(">\n                        ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "508f6d6943efa7733c13cee028e1473a6a7148609621415c3e9a6129c5785ff027465", async() => {
                    WriteLiteral("\n                            ");
                    // The automatic option comes first and carries the fixed value "Automatic".
                    // The loop below marks an option only when its name matches. A RegionalFormat
                    // that matches no option name therefore marks nothing, and the browser shows
                    // this first option. The model's automatic format is passed in as an argument
                    // for the label text.
                    Write(multiLanguageService.GetValue("mainNav/settings/regionalFormat/automatic", new[] { Model.AutomaticRegionalFormat }));
                    WriteLiteral("\n                        ");
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                // The value comes from the shared static attribute, so it is the same literal on
                // every render.
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_0.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\n");
                foreach (RegionalFormatOption option in Model.RegionalFormats)
                {
                    // The name match ignores case, so a stored value in any casing still
                    // preselects its option. If two names match, both get marked; in a
                    // single-choice select the browser keeps the last one.
                    if (string.Equals(option.Name, Model.RegionalFormat, StringComparison.OrdinalIgnoreCase))
                    {
                        WriteLiteral("                                ");
                        __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "508f6d6943efa7733c13cee028e1473a6a7148609621415c3e9a6129c5785ff029446", async() => {
                            Write(option.Label);
                        }
                        );
                        __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                        __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                        BeginWriteTagHelperAttribute();
                        WriteLiteral(option.Name);
                        __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                        __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
                        __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                        BeginWriteTagHelperAttribute();
                        __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                        // An empty capture with the minimized style renders a bare selected
                        // attribute with no value.
                        __tagHelperExecutionContext.AddHtmlAttribute("selected", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
                        await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                        if (!__tagHelperExecutionContext.Output.IsContentModified)
                        {
                            await __tagHelperExecutionContext.SetOutputContentAsync();
                        }
                        Write(__tagHelperExecutionContext.Output);
                        __tagHelperExecutionContext = __tagHelperScopeManager.End();
                        WriteLiteral("\n");
                    }
                    else
                    {
                        WriteLiteral("                                ");
                        __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "508f6d6943efa7733c13cee028e1473a6a7148609621415c3e9a6129c5785ff032009", async() => {
                            Write(option.Label);
                        }
                        );
                        __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                        __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                        BeginWriteTagHelperAttribute();
                        WriteLiteral(option.Name);
                        __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                        __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
                        __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                        await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                        if (!__tagHelperExecutionContext.Output.IsContentModified)
                        {
                            await __tagHelperExecutionContext.SetOutputContentAsync();
                        }
                        Write(__tagHelperExecutionContext.Output);
                        __tagHelperExecutionContext = __tagHelperScopeManager.End();
                        WriteLiteral("\n");
                    }
                }
                // An unchecked checkbox posts nothing. Each box below therefore reaches the server
                // either as "true" or not at all.
                WriteLiteral("                    </select>\n                </div>\n                <div class=\"labelInputWrapper\">\n                    <span></span>\n                    <div class=\"checkboxLabelWrapper\">\n                        <div class=\"checkbox\">\n                            <input type=\"checkbox\" name=\"AutoFetchAlbumCoversByID\" value=\"true\"");
                BeginWriteAttribute("id", " id=\"", 4818, "\"", 4858, 2);
                WriteAttributeValue("", 4823, "input--autoFetchCoverById-", 4823, 26, true);
                WriteAttributeValue("", 4849, formGuid, 4849, 9, false);
                EndWriteAttribute();
                WriteLiteral(" ");
                // Writing null outputs nothing, which leaves the box unchecked. The space before
                // it is written either way.
                Write(Model.AutoFetchAlbumCoversByID ? "checked" : null);
                WriteLiteral(" />\n                            <div class=\"checkbox__display\"></div>\n                        </div>\n                        <label");
                BeginWriteAttribute("for", " for=\"", 5043, "\"", 5084, 2);
                WriteAttributeValue("", 5049, "input--autoFetchCoverById-", 5049, 26, true);
                WriteAttributeValue("", 5075, formGuid, 5075, 9, false);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(multiLanguageService.GetValue("mainNav/settings/autoFetchCoverById"));
                WriteLiteral("</label>\n                    </div>\n                </div>\n                <div class=\"labelInputWrapper\">\n                    <span></span>\n                    <div class=\"checkboxLabelWrapper\">\n                        <div class=\"checkbox\">\n                            <input type=\"checkbox\" name=\"AutoFetchAlbumCoversByTitleAndArtist\" value=\"true\"");
                BeginWriteAttribute("id", " id=\"", 5505, "\"", 5548, 2);
                WriteAttributeValue("", 5510, "input--autoFetchCoverByTitle-", 5510, 29, true);
                WriteAttributeValue("", 5539, formGuid, 5539, 9, false);
                EndWriteAttribute();
                WriteLiteral(" ");
                Write(Model.AutoFetchAlbumCoversByTitleAndArtist ? "checked" : null);
                WriteLiteral(" />\n                            <div class=\"checkbox__display\"></div>\n                        </div>\n                        <label");
                BeginWriteAttribute("for", " for=\"", 5745, "\"", 5789, 2);
                WriteAttributeValue("", 5751, "input--autoFetchCoverByTitle-", 5751, 29, true);
                WriteAttributeValue("", 5780, formGuid, 5780, 9, false);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(multiLanguageService.GetValue("mainNav/settings/autoFetchCoverByTitle"));
                WriteLiteral("</label>\n                    </div>\n                </div>\n                <div class=\"labelInputWrapper\">\n                    <span></span>\n                    <div class=\"checkboxLabelWrapper\">\n                        <div class=\"checkbox\">\n                            <input type=\"checkbox\" name=\"WatchMediaFolders\" value=\"true\"");
                BeginWriteAttribute("id", " id=\"", 6194, "\"", 6233, 2);
                WriteAttributeValue("", 6199, "input--watchMediaFolders-", 6199, 25, true);
                WriteAttributeValue("", 6224, formGuid, 6224, 9, false);
                EndWriteAttribute();
                BeginWriteAttribute("aria-describedby", " aria-describedby=\"", 6234, "\"", 6286, 2);
                WriteAttributeValue("", 6253, "hint--watchMediaFolders-", 6253, 24, true);
                WriteAttributeValue("", 6277, formGuid, 6277, 9, false);
                EndWriteAttribute();
                WriteLiteral(" ");
                Write(Model.WatchMediaFolders ? "checked" : null);
                WriteLiteral(" />\n                            <div class=\"checkbox__display\"></div>\n                        </div>\n                        <label");
                BeginWriteAttribute("for", " for=\"", 6464, "\"", 6504, 2);
                WriteAttributeValue("", 6470, "input--watchMediaFolders-", 6470, 25, true);
                WriteAttributeValue("", 6495, formGuid, 6495, 9, false);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(multiLanguageService.GetValue("mainNav/settings/watchMediaFolders"));
                WriteLiteral("</label>\n                        <p class=\"formHint\"");
                BeginWriteAttribute("id", " id=\"", 6626, "\"", 6664, 2);
                WriteAttributeValue("", 6631, "hint--watchMediaFolders-", 6631, 24, true);
                WriteAttributeValue("", 6655, formGuid, 6655, 9, false);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(multiLanguageService.GetValue("mainNav/settings/watchMediaFolders/hint"));
                WriteLiteral("</p>\n                    </div>\n                </div>\n");
                // When this block is skipped, the box is not rendered, and its field is absent
                // from the post exactly as if it were unchecked. A handler cannot tell "hidden"
                // from "unchecked" by this field alone. The same holds for ShowNews below.
                if (Model.CanCheckForUpdates)
                {
                    WriteLiteral("                    <div class=\"labelInputWrapper\">\n                        <span></span>\n                        <div class=\"checkboxLabelWrapper\">\n                            <div class=\"checkbox\">\n                                <input type=\"checkbox\" name=\"AutomaticallyCheckForUpdates\" value=\"true\"");
                    BeginWriteAttribute("id", " id=\"", 7162, "\"", 7212, 2);
                    WriteAttributeValue("", 7167, "input--automaticallyCheckForUpdates-", 7167, 36, true);
                    WriteAttributeValue("", 7203, formGuid, 7203, 9, false);
                    EndWriteAttribute();
                    WriteLiteral(" ");
                    Write(Model.AutomaticallyCheckForUpdates ? "checked" : null);
                    WriteLiteral(" />\n                                <div class=\"checkbox__display\"></div>\n                            </div>\n                            <label");
                    BeginWriteAttribute("for", " for=\"", 7413, "\"", 7464, 2);
                    WriteAttributeValue("", 7419, "input--automaticallyCheckForUpdates-", 7419, 36, true);
                    WriteAttributeValue("", 7455, formGuid, 7455, 9, false);
                    EndWriteAttribute();
                    WriteLiteral(">");
                    Write(multiLanguageService.GetValue("mainNav/settings/automaticallyCheckForUpdates"));
                    WriteLiteral("</label>\n                        </div>\n                    </div>\n");
                }
                if (Model.CanShowNews)
                {
                    WriteLiteral("                    <div class=\"labelInputWrapper\">\n                        <span></span>\n                        <div class=\"checkboxLabelWrapper\">\n                            <div class=\"checkbox\">\n                                <input type=\"checkbox\" name=\"ShowNews\" value=\"true\"");
                    BeginWriteAttribute("id", " id=\"", 7971, "\"", 8001, 2);
                    WriteAttributeValue("", 7976, "input--showNews-", 7976, 16, true);
                    WriteAttributeValue("", 7992, formGuid, 7992, 9, false);
                    EndWriteAttribute();
                    WriteLiteral(" ");
                    Write(Model.ShowNews ? "checked" : null);
                    WriteLiteral(" />\n                                <div class=\"checkbox__display\"></div>\n                            </div>\n                            <label");
                    BeginWriteAttribute("for", " for=\"", 8182, "\"", 8213, 2);
                    WriteAttributeValue("", 8188, "input--showNews-", 8188, 16, true);
                    WriteAttributeValue("", 8204, formGuid, 8204, 9, false);
                    EndWriteAttribute();
                    WriteLiteral(">");
                    Write(multiLanguageService.GetValue("mainNav/settings/showNews"));
                    WriteLiteral("</label>\n                        </div>\n                    </div>\n");
                }
                WriteLiteral("                <div class=\"labelInputWrapper\">\n                    <span></span>\n                    <div class=\"checkboxLabelWrapper\">\n                        <div class=\"checkbox\">\n                            <input type=\"checkbox\" name=\"AllowBrowserAccess\" value=\"true\"");
                BeginWriteAttribute("id", " id=\"", 8632, "\"", 8672, 2);
                WriteAttributeValue("", 8637, "input--allowBrowserAccess-", 8637, 26, true);
                WriteAttributeValue("", 8663, formGuid, 8663, 9, false);
                EndWriteAttribute();
                BeginWriteAttribute("aria-describedby", " aria-describedby=\"", 8673, "\"", 8767, 1);
                // This condition must stay the same as the one that renders the hint paragraph
                // below. Otherwise aria-describedby would name an id that does not exist. When the
                // condition is false, the attribute is omitted.
                WriteAttributeValue("", 8692, Model.ShowBrowserAddress ? $"hint--allowBrowserAccess-{formGuid}" : null, 8692, 75, false);
                EndWriteAttribute();
                WriteLiteral(" ");
                Write(Model.AllowBrowserAccess ? "checked" : null);
                WriteLiteral(" />\n                            <div class=\"checkbox__display\"></div>\n                        </div>\n                        <label");
                BeginWriteAttribute("for", " for=\"", 8946, "\"", 8987, 2);
                WriteAttributeValue("", 8952, "input--allowBrowserAccess-", 8952, 26, true);
                WriteAttributeValue("", 8978, formGuid, 8978, 9, false);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(multiLanguageService.GetValue("mainNav/settings/allowBrowserAccess"));
                WriteLiteral("</label>\n");
                if (Model.ShowBrowserAddress)
                {
                    WriteLiteral("                            <p class=\"formHint\"");
                    BeginWriteAttribute("id", " id=\"", 9195, "\"", 9234, 2);
                    WriteAttributeValue("", 9200, "hint--allowBrowserAccess-", 9200, 25, true);
                    WriteAttributeValue("", 9225, formGuid, 9225, 9, false);
                    EndWriteAttribute();
                    // A label inside the hint points at the read-only address box, so clicking the
                    // hint text focuses that box.
                    WriteLiteral("><label");
                    BeginWriteAttribute("for", " for=\"", 9242, "\"", 9280, 2);
                    WriteAttributeValue("", 9248, "input--loopbackAddress-", 9248, 23, true);
                    WriteAttributeValue("", 9271, formGuid, 9271, 9, false);
                    EndWriteAttribute();
                    WriteLiteral(">");
                    Write(multiLanguageService.GetValue("mainNav/settings/allowBrowserAccess/hint"));
                    WriteLiteral("</label></p>\n                            <input");
                    BeginWriteAttribute("id", " id=\"", 9403, "\"", 9440, 2);
                    WriteAttributeValue("", 9408, "input--loopbackAddress-", 9408, 23, true);
                    WriteAttributeValue("", 9431, formGuid, 9431, 9, false);
                    EndWriteAttribute();
                    // The address box has no name, so it is never posted. readonly keeps its text
                    // selectable but not editable.
                    WriteLiteral(" class=\"settingsForm__loopbackAddress\" type=\"text\" readonly");
                    BeginWriteAttribute("value", " value=\"", 9500, "\"", 9530, 1);
                    WriteAttributeValue("", 9508, Model.LoopbackAddress, 9508, 22, false);
                    EndWriteAttribute();
                    BeginWriteAttribute("title", " title=\"", 9531, "\"", 9561, 1);
                    WriteAttributeValue("", 9539, Model.LoopbackAddress, 9539, 22, false);
                    EndWriteAttribute();
                    WriteLiteral(" spellcheck=\"false\" autocomplete=\"off\" />\n");
                }
                WriteLiteral(@"                    </div>
                </div>
            </div>
            <div class=""formActions"">
                <button type=""submit"" name=""Button"" value=""saveAndClose"" class=""button button--main button--saveAndClose"">");
                Write(multiLanguageService.GetValue("forms/saveAndCloseButton"));
                WriteLiteral("</button>\n                <button type=\"submit\" name=\"Button\" value=\"save\" class=\"button button--save\">");
                Write(multiLanguageService.GetValue("forms/saveButton"));
                // type="button" keeps cancel from submitting the form, so its value is never
                // posted.
                WriteLiteral("</button>\n                <button type=\"button\" class=\"button button--cancel\" value=\"cancel\">");
                Write(multiLanguageService.GetValue("forms/cancelButton"));
                WriteLiteral("</button>\n            </div>\n        </div>\n    </div>\n");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "id", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            AddHtmlAttributeValue("", 568, formId, 568, 7, false);
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper.Method = (string)__tagHelperAttribute_2.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_3);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_4);
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            // novalidate turns off the browser's constraint checks. The min, max and step on the
            // number field then do not block submission, and out-of-range values still post. The
            // server side reports a rejected field through InvalidField.
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            BeginWriteTagHelperAttribute();
            // Write encodes the title into the capture buffer. Html.Raw then stops the
            // already-encoded text from being encoded a second time.
            Write(multiLanguageService.GetValue("mainNav/settings"));
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("data-popup-title", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            BeginWriteTagHelperAttribute();
            Write(initialFocus);
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("data-initial-focus", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
<script>
    lorsaLio.localSound.settings.bindForm('#");
            // formId is a fixed literal with no quotes, so it goes into the selector without
            // script escaping. A value taken from the model would need the same encoding as the
            // popup id that follows.
            Write(formId);
            WriteLiteral("', '");
            // JavaScriptStringEncode escapes quotes and backslashes, so the id stays inside the
            // single-quoted literal. Html.Raw is needed because HTML entities are not decoded
            // inside script text and would corrupt the id.
            Write(Html.Raw(System.Web.HttpUtility.JavaScriptStringEncode(Model.PopupID)));
            WriteLiteral("\');\n</script>\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public LorsaLio.LocalSound.Features.MultiLanguage.IMultiLanguageService multiLanguageService { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<LorsaLio.LocalSound.ViewModels.SettingsViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
