namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Receives a radio station list's filter form --
	/// one text box (<c>Text</c>), exact (<c>Exact</c>), or range (<c>From</c>/<c>To</c>);
	/// only whichever applies to
	/// <c>Column</c>'s own rule is read, matching <see cref="ContentFilterForm"/>'s
	/// own pattern.
	/// </summary>
	public class RadioFilterForm
	{
		/// <summary>
		/// Table and Column are strings, naming the list and column rather than using a number as
		/// ContentFilterForm does.
		/// </summary>
		public string Table {get;set;}
		public string Column {get;set;}
		public string Text {get;set;}
		public string Exact {get;set;}
		public string From {get;set;}
		public string To {get;set;}
		public string Button {get;set;}
	}
}
