/*
 * Plain data holders for the internet radio page. They cover the page model with the saved
 * stations and directory rows carrying votes and a saved flag, the per-column filter and sort
 * state for both lists, the row context menu, and the add-station popup. Each filter forms its key
 * from the table and column names and asks RadioColumns whether its column is numeric.
 */
using LorsaLio.LocalSound.Features.Radio;
using System.Collections.Generic;

namespace LorsaLio.LocalSound.ViewModels;

public class InternetRadioPageViewModel
{
	public bool HasLibrary { get; set; }
	public string Search { get; set; } = "";
	public string SearchErrorKey { get; set; } = "";
	public string AddErrorKey { get; set; } = "";
	public bool HasMore { get; set; } = false;
	public bool MineManualOrder { get; set; } = false;

	public List<RadioStation> Mine { get; set; } = null!;
	public List<RadioDirectoryRowViewModel> Directory { get; set; } = null!;
	public List<RadioColumnFilterViewModel> MineFilters { get; set; } = null!;
	public List<RadioColumnFilterViewModel> DirectoryFilters { get; set; } = null!;
}

public class RadioContextNavViewModel
{
	public string Table { get; set; } = "";
	public string Id { get; set; } = "";
	public bool HasRow { get; set; } = true;
	public bool CanPlay { get; set; } = true;
	public bool Saved { get; set; } = false;
	public bool CanSave { get; set; } = false;
}

public class RadioAddViewModel
{
	/// <summary>
	/// Defaults to the add-radio popup identifier, so a new instance is already bound to that
	/// popup.
	/// </summary>
	public string PopupID { get; set; } = Popup.RadioAdd;
	public string Name { get; set; } = "";
	public string Url { get; set; } = "";
	public string ErrorKey { get; set; } = "";
}

public class RadioDirectoryRowViewModel
{
	public RadioStation Station { get; set; } = null!;
	public int Votes { get; set; } = 0;
	public bool Saved { get; set; } = false;
}

public class RadioColumnFilterViewModel
{
	public string Table { get; set; } = "";
	public string Column { get; set; } = "";
	public string Text { get; set; } = "";
	public string Exact { get; set; } = "";
	public string From { get; set; } = "";
	public string To { get; set; } = "";
	public bool IsActive { get; set; } = false;
	public string ErrorKey { get; set; } = "";
	public bool ExactInvalid { get; set; } = false;
	public bool FromInvalid { get; set; } = false;
	public bool ToInvalid { get; set; } = false;
	public bool Sorted { get; set; } = false;
	public bool SortDescending { get; set; } = false;

	/// <summary>
	/// Joins the table and column with a hyphen, for example Table "a" and Column "b" give "a-b".
	/// </summary>
	public string Key => Table + "-" + Column;
	/// <summary>
	/// Computed on every read from Column alone, by asking RadioColumns.
	/// </summary>
	public bool Number => RadioColumns.IsNumber(Column);
}
