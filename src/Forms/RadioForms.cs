using System.Collections.Generic;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Radio;

namespace LorsaLio.LocalSound.Forms
{
	/// <summary>Receives the radio station list's search box.</summary>
	public class RadioSearchForm
	{
		/// <summary>
		/// Under MVC's default binding, an empty search box binds as null rather than an empty
		/// string.
		/// </summary>
		public string Search {get;set;}
	}

	/// <summary>
	/// Receives the radio station list's own Add popup's Name/URL textboxes.
	/// </summary>
	public class RadioAddForm
	{
		public string PopupID {get;set;}
		public string Name {get;set;}
		public string Url {get;set;}
	}

	/// <summary>Receives a radio station drag-reorder -- see <see cref="PlayListOrderForm"/> for the same shape.</summary>
	public class RadioOrderForm
	{
		/// <summary>
		/// Has no initializer, so it is null when no indexes are posted; an absent InsertBefore
		/// binds as 0.
		/// </summary>
		public List<int> Indexes {get;set;}
		public int InsertBefore {get;set;}
	}

	/// <summary>Receives one station's own Play row click, keyed by its table and ID.</summary>
	public class RadioPlayForm
	{
		public string Table {get;set;}
		public string Id {get;set;}
	}
}
