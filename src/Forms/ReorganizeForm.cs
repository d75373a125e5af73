/*
 * Carries the posted reorganize choices: a button value and folder rows with a path and a selected
 * flag.
 */
using System.Collections.Generic;
using System.Linq;

namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Receives the "Reorganize Media Folders" popup.
	/// </summary>
	public class ReorganizeForm
	{
		public const string RunButton="run";
		public const string PreviewButton="preview";

		public string PopupID {get;set;}
		public string Button {get;set;}

		public List<ReorganizeFolderForm> Folders {get;set;}=new List<ReorganizeFolderForm>();

		/// <summary>
		/// This is recomputed on each read. A null Folders list yields an empty list, and selected
		/// rows with an empty path are skipped.
		/// </summary>
		public List<string> SelectedFolderPaths=>(Folders??new List<ReorganizeFolderForm>())
			.Where(folder=>folder.Selected&&!string.IsNullOrEmpty(folder.Path))
			.Select(folder=>folder.Path)
			.ToList();
	}

	public class ReorganizeFolderForm
	{
		public string Path {get;set;}
		public bool Selected {get;set;}
	}
}
