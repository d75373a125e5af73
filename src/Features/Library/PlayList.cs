using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace LorsaLio.LocalSound.Features.Library
{
	/// <summary>
	/// Represents a playlist, static or dynamic.
	/// </summary>
	public class PlayList : ViewSource
	{
		public PlayList() : base(ViewSourceType.PlayList)
		{
			// Every new playlist gets a fresh GUID string as its ID.
			ID = Guid.NewGuid().ToString();
			TrackIDs = new List<Guid>();
		}

		public string Name { get; set; }

		/// <summary>
		/// The ordered track IDs. Older libraries kept them in a nested "Tracks" array;
		/// AdoptLegacyTracks moves those into this list and forgets them.
		/// </summary>
		public List<Guid> TrackIDs { get; set; }

		/// <summary>
		/// This and the other WhenWritingDefault members leave false and zero out of the JSON, and
		/// these read back as the same defaults.
		/// </summary>
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public bool IsDynamic { get; set; }

		/// <summary>
		/// Only present on dynamic playlists.
		/// </summary>
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
		public List<ContentColumnFilter> Rules { get; set; }

		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public bool LimitEnabled { get; set; }

		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public int LimitQuantity { get; set; }

		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public PlayListLimitUnit LimitUnit { get; set; }

		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public PlayListPickMethod PickMethod { get; set; }

		/// <summary>
		/// The seed of the current trim. Changing it picks a different subset when trimming by random.
		/// </summary>
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public int RandomSeed { get; set; }

		/// <summary>
		/// True when the playlist is dynamic and trims to a limit by random pick, so a new subset can be picked.
		/// </summary>
		[JsonIgnore]
		public bool CanRecalculateRandom => IsDynamic && LimitEnabled && LimitQuantity > 0 && PickMethod == PlayListPickMethod.Random;

		/// <summary>
		/// Orders playlists by name, then by ID.
		/// </summary>
		public static IEnumerable<PlayList> OrderByName(IEnumerable<PlayList> playLists)
		{
			// A null playlist sorts with an empty name and ID. The ID breaks ties, so names equal
			// when case is ignored keep a fixed order.
			return (playLists ?? Enumerable.Empty<PlayList>()).OrderBy(playList => playList?.Name ?? "", StringComparer.CurrentCultureIgnoreCase).ThenBy(playList => playList?.ID ?? "", StringComparer.Ordinal);
		}

		// Read while loading older libraries, then cleared.
		[JsonPropertyName("Tracks")]
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
		public List<LegacyPlayListTrack> LegacyTracks { get; set; }

		/// <summary>
		/// Moves the nested track IDs of older libraries into the flat list and stops tracking them.
		/// </summary>
		public void AdoptLegacyTracks()
		{
			// The old list is used only when the flat list is empty. When both have entries, the
			// flat list wins and the old one is dropped. Null entries and empty GUIDs are skipped.
			if ((TrackIDs == null || TrackIDs.Count == 0) && LegacyTracks != null && LegacyTracks.Count > 0)
			{
				TrackIDs = LegacyTracks.Where(track => track != null && track.ID != Guid.Empty).Select(track => track.ID).ToList();
			}

			if (TrackIDs == null)
			{
				TrackIDs = new List<Guid>();
			}

			// Null keeps "Tracks" out of the JSON on the next save.
			LegacyTracks = null;
		}
	}

	public class LegacyPlayListTrack
	{
		public Guid ID { get; set; }
	}
}
