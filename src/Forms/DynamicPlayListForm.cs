using System.Collections.Generic;
using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Receives a dynamic play list's edit form. <c>Rules</c> binds as a collection,
	/// each rule's own fields suffixed
	/// (<c>Rules[0].FieldTypeNbr</c>, <c>Rules[1].FieldTypeNbr</c>...).
	/// </summary>
	public class DynamicPlayListForm
	{
		public string PopupID { get; set; }
		public string Button { get; set; }
		public string Id { get; set; }
		public string Name { get; set; }
		public bool LimitEnabled { get; set; }
		/// <summary>
		/// A string, so the quantity arrives unparsed and may be blank or non-numeric.
		/// </summary>
		public string LimitQuantity { get; set; }
		public PlayListLimitUnit LimitUnit { get; set; }
		public PlayListPickMethod PickMethod { get; set; }
		/// <summary>
		/// Has no initializer, so it is null when no rule rows are posted.
		/// </summary>
		public  List<ContentFilterForm> Rules { get; set; }
	}
}
