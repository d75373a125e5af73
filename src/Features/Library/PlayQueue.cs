/*
 * A view source of kind PlayQueue whose tracks keep their order, starting with an empty list.
 */
using System.Collections.Generic;

namespace LorsaLio.LocalSound.Features.Library
{
	/// <summary>
	/// Runtime play order.
	/// </summary>
	public class PlayQueue : ViewSource
	{
		public PlayQueue() : base(ViewSourceType.PlayQueue)
		{
			Tracks = new List<Track>();
		}

		public List<Track> Tracks { get; set; }
	}
}
