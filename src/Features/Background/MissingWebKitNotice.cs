using LorsaLio.LocalSound.Features.MultiLanguage;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// Tells the user when the native window cannot be made because WebKitGTK or glibc is missing.
/// </summary>
public static class MissingWebKitNotice
{
    public static bool TryHandle(Exception exception, IMultiLanguageService multiLanguageService) => throw new NotImplementedException("[start]");
}
