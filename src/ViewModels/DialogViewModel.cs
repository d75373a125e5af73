namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// Base for the dialog popups; PopupID names the popup.
/// </summary>
public class DialogViewModel
{
    /// <summary>
    /// PopupID is null until set; AboutViewModel's constructor leaves it unset.
    /// </summary>
    public string PopupID { get; set; }
}
