using System.Collections.Generic;

namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Receives a content view's filter form. <c>FieldTypeNbr</c> is the filter's
	/// hidden key, not a separate preference. Every other field is only read when
	/// that column's own filter mode matches its name below.
	/// </summary>
	public class ContentFilterForm
	{
		public int FieldTypeNbr { get; set; }
		public string Text { get; set; }
		public string Exact { get; set; }
		public string From { get; set; }
		public string To { get; set; }
		/// <summary>
		/// Has no initializer, so it is null rather than empty when no value is ticked.
		/// </summary>
		public List<string> Selected { get; set; }
		public string Button { get; set; }
	}
}
