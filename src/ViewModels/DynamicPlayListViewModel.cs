using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// The create/edit dynamic playlist dialog: the name field, the rule rows, the limit
/// options, and the pick method.
/// </summary>
public class DynamicPlayListViewModel
{
    public string PopupID { get; set; }

    public string Id { get; set; }

    public string Name { get; set; }

    // A posted rule or limit value the service rejected
    public string Error { get; set; }

    public bool NameInvalid { get; set; }

    public bool IsEdit { get; set; }

    public bool LimitEnabled { get; set; }

    /// <summary>
    /// LimitQuantity is kept as typed, so a rejected value returns with LimitQuantityInvalid set.
    /// </summary>
    public string LimitQuantity { get; set; }

    public bool LimitQuantityInvalid { get; set; }

    public PlayListLimitUnit LimitUnit { get; set; }

    public PlayListPickMethod PickMethod { get; set; }

    // The rule rows in their saved order
    public List<ContentColumnFilterViewModel> Rules { get; set; }
}
