namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// A delete-tracks confirmation dialog.
/// </summary>
public class DeleteTracksDialogViewModel
{
    /// <summary>
    /// The dialog's popup id.
    /// </summary>
    public string PopupID { get; set; }

    /// <summary>
    /// The ids of the tracks to delete, comma separated.
    /// </summary>
    public string IDs { get; set; }

    /// <summary>
    /// The selection the dialog was opened for, or null.
    /// </summary>
    public int? Selection { get; set; }

    /// <summary>
    /// How many tracks the deletion removes.
    /// </summary>
    public int Count { get; set; }

    /// <summary>
    /// The dialog's caption.
    /// </summary>
    public string FirstCaption { get; set; }

    /// <summary>
    /// Whether the dialog offers removing the tracks from the library only.
    /// </summary>
    public bool OfferLibraryOnly { get; set; }
}
