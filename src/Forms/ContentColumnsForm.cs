using System.Collections.Generic;
using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Receives a content view's column picker form. <c>ViewSourceTypeNbr</c> is the
	/// form's hidden key, not a separate preference; it identifies which view's own
	/// column layout is being changed.
	/// </summary>
	public class ContentColumnsForm
	{
		public int ViewSourceTypeNbr { get; set; }
		/// <summary>
		/// Has no initializer, so it stays null rather than empty when no column is posted.
		/// </summary>
		public List<int> FieldTypeNbrs { get; set; }
	}
}
