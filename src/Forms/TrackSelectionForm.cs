namespace LorsaLio.LocalSound.Forms
{
	/// <summary>Carries a popup's selected track ids.</summary>
	public class TrackSelectionForm
	{
		public string Ids {get;set;}
		public string Indexes {get;set;}
		public bool All {get;set;}
		/// <summary>
		/// Nullable, so an absent view index is null, distinct from index 0.
		/// </summary>
		public int? ViewIndex {get;set;}
	}
}
