/*
 * Tests MultiLanguageService on its own, built from an in-memory IUserSettingsService and a null
 * logger, so no host or settings file is involved. One test covers text lookup and argument
 * filling; the other covers how RegionalFormat becomes the process culture. CultureCollection
 * makes xUnit run this class apart from the rest.
 */
using System.Globalization;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.Logging.Abstractions;

namespace LorsaLio.LocalSound.Tests;

/// <summary>
/// DisableParallelization keeps this collection from running alongside any other test collection.
/// </summary>
[CollectionDefinition("Culture", DisableParallelization = true)]
public class CultureCollection;

/// <summary>
/// The service's lookup, formatting and culture rules. Not run beside other tests, as it sets the
/// process culture.
/// </summary>
[Collection("Culture")]
public class MultiLanguageServiceTests
{
    [Fact]
    public void TextsFallBackToEnglishThenTheKeyAndFillArguments()
    {
        var settings = new Settings();
        // xx is not a supported code, so the service falls back to en.
        settings.UserSettings.CurrentLanguageCode = "xx";
        var service = new MultiLanguageService(settings, NullLogger<MultiLanguageService>.Instance);

        Assert.Equal("en", service.CurrentLanguageCode);
        Assert.Contains(service.SupportedLanguages, language => language.Code == "en" && language.Name == "English");
        // Without arguments "{0}" stays for the caller to fill.
        Assert.Equal("{0} (not connected)", service.GetValue("player/menu/notConnected"));
        Assert.Equal("Speakers (not connected)", service.GetValue("player/menu/notConnected", "Speakers"));
        Assert.Equal("Speakers (not connected)", service.GetFallbackValue("player/menu/notConnected", "Speakers"));
        // GetValueHtml encodes the argument, so <b> and & become entities inside the unchanged
        // English text.
        Assert.Equal("&lt;b&gt; &amp; co (not connected)", service.GetValueHtml("player/menu/notConnected", "<b> & co").Value);
        // An unknown key comes back as the key itself.
        Assert.Equal("no/such/key", service.GetValue("no/such/key"));
    }

    [Fact]
    public void RegionalFormatIsAppliedAndAnUnknownOneMeansTheSystemCulture()
    {
        var settings = new Settings();
        // Captured before the service changes the culture, both to compare with Automatic and to
        // restore in finally.
        CultureInfo system = CultureInfo.CurrentCulture;
        try
        {
            settings.UserSettings.RegionalFormat = "de-DE";
            var service = new MultiLanguageService(settings, NullLogger<MultiLanguageService>.Instance);
            // Building the service applies the regional format at once, for the current thread and
            // as the default for new threads.
            Assert.Equal("de-DE", CultureInfo.CurrentCulture.Name);
            Assert.Equal("de-DE", CultureInfo.DefaultThreadCurrentCulture!.Name);
            // German formatting uses a decimal comma.
            Assert.Equal("1,5", 1.5.ToString());

            // CurrentCulture reflects the changed setting right away, but ApplyCulture is needed
            // to push it into the process culture.
            settings.UserSettings.RegionalFormat = "Automatic";
            Assert.Equal(system.Name, service.CurrentCulture.Name);
            service.ApplyCulture();
            Assert.Equal(system.Name, CultureInfo.CurrentCulture.Name);
        }
        finally
        {
            // Restored even when an assertion fails, because the culture is process-wide and would
            // carry into later tests.
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = system;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
        }
    }

    /// <summary>
    /// In-memory settings whose Load and save methods do nothing, so no file is read or written.
    /// </summary>
    private class Settings : IUserSettingsService
    {
        public UserSettings UserSettings { get; } = new();
        public SavedPlayQueue PlayQueue { get; } = new();
        public void Load() { }
        public void Save() { }
        public void SavePlayQueue(SavedPlayQueue playQueue) { }
    }
}
