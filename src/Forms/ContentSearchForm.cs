namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Receives a content view's search form.
	/// </summary>
	public class ContentSearchForm
	{
		/// <summary>
		/// Under MVC's default binding, an empty search box binds as null rather than an empty
		/// string.
		/// </summary>
		public string Search {get;set;}
	}
}
