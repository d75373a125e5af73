/*
 * Holds a selection as init-only lists of track IDs and indexes, and turns comma-separated strings
 * into those lists, skipping parts that fail to parse.
 */
namespace LorsaLio.LocalSound.Features.Library;

public sealed class TrackSelection
{
	/// <summary>An empty immutable selection.</summary>
	public static readonly TrackSelection Empty = new()
	{
		TrackIDs = Array.Empty<Guid>(),
		Indexes = Array.Empty<int>(),
	};

	public int Number { get; init; }

	public IReadOnlyList<Guid> TrackIDs { get; init; }

	public IReadOnlyList<int> Indexes { get; init; }

	/// <summary>
	/// Only TrackIDs is counted, so Indexes may have a different length.
	/// </summary>
	public int Count => TrackIDs.Count;

	public static List<Guid> ParseIDs(string? ids)
	{
		List<Guid> result = new();
		if (string.IsNullOrWhiteSpace(ids))
			return result;

		// Parts are trimmed and blanks dropped, so " a, ,b " gives two parts.
		string[] parts = ids.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		foreach (string part in parts)
		{
			if (Guid.TryParse(part, out Guid guid))
				result.Add(guid);
		}

		return result;
	}

	public static List<int> ParseIndexes(string? indexes)
	{
		List<int> result = new();
		if (string.IsNullOrWhiteSpace(indexes))
			return result;

		string[] parts = indexes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		foreach (string part in parts)
		{
			// "1, x, 3" yields [1, 3]; bad entries are skipped, not reported.
			if (int.TryParse(part, out int index))
				result.Add(index);
		}

		return result;
	}
}
