using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.UserSettings;

public class UserSettingsService : IUserSettingsService
{
    public static string GetUserFolder() => throw new NotImplementedException("[start]");
    public void Load() => throw new NotImplementedException("[start]");
    public void Save() => throw new NotImplementedException("[start]");
    public void SavePlayQueue(SavedPlayQueue playQueue) => throw new NotImplementedException("[start]");
    public UserSettings UserSettings => throw new NotImplementedException("[start]");
    public SavedPlayQueue PlayQueue => throw new NotImplementedException("[start]");
}
