using LorsaLio.LocalSound.Features.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LorsaLio.LocalSound.Features.Library
{
	/// <summary>
	/// The placeholders a path pattern may use, and helpers to check and fill them in.
	/// </summary>
	public static class PathPattern
	{
		public const string Performer = "{Performer}";
		public const string Artist = "{Artist}";
		public const string Album = "{Album}";
		public const string NbrOnAlbum = "{NbrOnAlbum}";
		public const string Disc = "{Disc}";
		public const string Title = "{Title}";
		public const string Genre = "{Genre}";
		public const string Year = "{Year}";
		public const string Composer = "{Composer}";
		public const string Format = "{Format}";
		public const string PlaylistName = "{PlaylistName}";

		public static readonly IReadOnlyList<string> TrackPlaceholders = new[] { Performer, Artist, Album, NbrOnAlbum, Disc, Title, Genre, Year, Composer, Format };

		/// <summary>
		/// A token is a brace pair with no braces or slashes inside, so "{Artist}/{Album}" is two
		/// tokens and a pair spanning folders is none. "{}" also counts.
		/// </summary>
		private static readonly Regex _token = new Regex(@"\{[^{}/\\]*\}", RegexOptions.CultureInvariant);

		public static string MessageKey(string placeholder)
		{
			// "{Album}" gives "pathPattern/Album".
			return "pathPattern/" + placeholder.Trim('{', '}');
		}

		public static IReadOnlyList<string> Placeholders(bool withPlaylistName)
		{
			return !withPlaylistName ? TrackPlaceholders : TrackPlaceholders.Append(PlaylistName).ToList();
		}

		/// <summary>
		/// The first placeholder in the pattern that is not a known one, or null when there is none.
		/// </summary>
		public static string UnknownPlaceholder(string pattern, bool withPlaylistName)
		{
			var known = Placeholders(withPlaylistName);
			// Names are compared ignoring case, so "{artist}" counts as known.
			return _token.Matches(pattern ?? "")
				.Select(match => match.Value)
				.FirstOrDefault(token => !known.Contains(token, StringComparer.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Something in the pattern which cannot be part of a file name the way the caller is
		/// putting it, if there is one. Slashes are the separators, so they can never be.
		/// </summary>
		public static char? InvalidCharacter(string pattern, bool portable)
		{
			char[] invalid = PathHelper.InvalidFileNameChars(portable);
			// Every token, known or not, is removed first, so only literal text is checked.
			string withoutWords = _token.Replace(pattern ?? "", "");
			foreach (char c in withoutWords)
			{
				if (c == '/' || c == '\\')
				{
					continue;
				}

				if (invalid.Contains(c))
				{
					return c;
				}
			}

			return null;
		}

		public static bool Contains(string part, string placeholder)
		{
			return part != null && part.Contains(placeholder, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Replaces every placeholder that was handed a value and leaves every other one standing.
		/// </summary>
		public static string Fill(string part, IReadOnlyDictionary<string, string> values)
		{
			// A null value leaves the placeholder standing, and an empty string removes it. Lookup
			// uses the comparer of values, so a placeholder in other casing may stay unfilled.
			return _token.Replace(part, match => values.TryGetValue(match.Value, out string value) && value != null ? value : match.Value);
		}
	}
}
