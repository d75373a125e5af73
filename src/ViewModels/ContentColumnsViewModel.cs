using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// The column chooser of a track table: the view's columns, each with the user's
/// choice.
/// </summary>
public class ContentColumnsViewModel
{
    // The view whose table the chooser chooses for
    public ViewSourceType ViewSourceType { get; set; }

    // The view's column set in its order, each with the user's check
    public List<ContentColumnChoiceViewModel> Columns { get; set; }
}

/// <summary>
/// One column choice: the field, and whether the user's columns show it.
/// </summary>
public class ContentColumnChoiceViewModel
{
    /// <summary>
    /// The list keeps the view's column order whether or not a column is checked; Checked only says
    /// whether the user's columns include it.
    /// </summary>
    public FieldType FieldType { get; set; }

    public bool Checked { get; set; }
}
