using System.Collections.Generic;

namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Receives a play-list track drag's own reorder: the moved
	/// <c>Indexes</c> and the index they are inserted before.
	/// </summary>
	public class PlayListOrderForm
	{
		/// <summary>
		/// Has no initializer, so it is null when no indexes are posted.
		/// </summary>
		public List<int> Indexes {get;set;}
		/// <summary>
		/// An absent value binds as 0.
		/// </summary>
		public int InsertBefore {get;set;}
	}

	/// <summary>
	/// Receives the play queue's own reorder -- same shape as
	/// <see cref="PlayListOrderForm"/>.
	/// </summary>
	public class PlayQueueOrderForm
	{
		public List<int> Indexes {get;set;}
		public int InsertBefore {get;set;}
	}
}
