using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// One column's filter input: options to pick from, a contains text box, an exact
/// value, or a From/To range, depending on the column's kind.
/// </summary>
public class ContentColumnFilterViewModel
{
    // The column the filter belongs to
    public FieldType FieldType { get; set; }

    // The column's filtering method
    public ContentFilterKind Kind { get; set; }

    // The contains text box's value
    public string Text { get; set; }

    // The typed values of Exact and From/To
    public string Exact { get; set; }

    /// <summary>
    /// Exact, From and To stay as typed strings, so rejected input can be shown back with its
    /// Invalid flag.
    /// </summary>
    public string From { get; set; }

    public string To { get; set; }

    // The checkbox options of a Pick column, each marked with the user's ticks
    public List<ContentFilterOptionViewModel> Options { get; set; }

    /// <summary>
    /// Whether the column has a user filter stored.
    /// </summary>
    public bool IsActive { get; set; }

    // The error message key of rejected values; null when the inputs are good
    public string ErrorKey { get; set; }

    // The inputs whose values were rejected
    public bool ExactInvalid { get; set; }

    /// <summary>
    /// Each flag marks its own input; ErrorKey holds the message shared by them.
    /// </summary>
    public bool FromInvalid { get; set; }

    public bool ToInvalid { get; set; }

    /// <summary>
    /// The form's input-name prefix; null uses the defaults.
    /// </summary>
    public string InputNamePrefix { get; set; }

    /// <summary>
    /// The form's input-id prefix.
    /// </summary>
    public string InputIdPrefix { get; set; }

    /// <summary>
    /// Whether the text box's label is hidden.
    /// </summary>
    public bool HideTextLabel { get; set; }
}

/// <summary>
/// One checkbox of a Pick column's filter: its value, its label and its checked
/// state.
/// </summary>
public class ContentFilterOptionViewModel
{
    /// <summary>
    /// Value is what the form posts; Label is what the user sees.
    /// </summary>
    public string Value { get; set; }

    public string Label { get; set; }

    /// <summary>
    /// The option's rating, for the rating column only; null on every other column.
    /// </summary>
    public System.Nullable<int> Rating { get; set; }

    /// <summary>
    /// This marks the options the user ticked.
    /// </summary>
    public bool Checked { get; set; }
}
