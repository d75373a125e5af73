using System;
using System.Collections.Generic;

namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Receives the library settings popup. Each folder row's own fields
	/// (<c>Folders[0].AbsoluteFolderPath</c>,
	/// <c>Folders[0].Recursive</c>...) bind as the popup's own
	/// <c>Folders</c> property.
	/// </summary>
	public class LibrarySettingsForm
	{
		/// <summary>
		/// The values of <see cref="Intent"/>: creating a new library or editing an existing one.
		/// </summary>
		public const string CreateIntent="create";
		public const string EditIntent="edit";

		public string PopupID {get;set;}

		/// <summary>
		/// One of <see cref="CreateIntent"/>/<see cref="EditIntent"/>.
		/// </summary>
		public string Intent {get;set;}

		/// <summary>
		/// The library file's own absolute path for Edit intent.
		/// </summary>
		public string LibraryFilePath {get;set;}

		public string FolderStamp {get;set;}

		public string ErrorKey {get;set;}

		public string Button {get;set;}
		
		public bool AddedFolder {get;set;}

		public bool WatchOffOnThisComputer {get;set;}
		
		/// <summary>
		/// Compares with the literal "create", the same value as CreateIntent, ignoring case; a
		/// null Intent gives false.
		/// </summary>
		public bool IsCreate=>string.Equals(Intent,"create",StringComparison.OrdinalIgnoreCase);

		/// <summary>
		/// Defaults to true, so saving is allowed unless something sets this false.
		/// </summary>
		public bool CanSave {get;set;}=true;

		/// <summary>
		/// Starts empty, so a popup with no folder rows posted still has a list to iterate.
		/// </summary>
		public List<LibraryFolderForm> Folders {get;set;}=new List<LibraryFolderForm>();
	}

	/// <summary>
	/// One Media Folders entry of the library settings popup.
	/// </summary>
	public class LibraryFolderForm
	{
		public string AbsoluteFolderPath {get;set;}
		public bool Recursive {get;set;}
		public string IncludeExtensionWildCardList {get;set;}

		public string FilePathSavePattern { get; set; }

		/// <summary>
		/// Album-cover file name and per-folder watch/organize switches.
		/// </summary>
		public string AlbumCoverFileName { get; set; }
		/// <summary>
		/// These initializer defaults apply only when the field is not posted at all.
		/// </summary>
		public bool WatchForNewFiles { get; set; } = true;
		public bool OrganizeWhenTrackDataAvailable { get; set; } = true;
		public string PathErrorKey {get;set;}
		public string ExtensionsErrorKey {get;set;}
		public string CoverFileNameErrorKey { get; set; }
		public string PatternError { get; set; }
	}
}
