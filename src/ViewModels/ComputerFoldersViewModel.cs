using System.Collections.Generic;
using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// The Computer folders window: one folder's subfolders with the folder's path
/// above them.
/// </summary>
public class ComputerFoldersViewModel
{
    /// <summary>
    /// Where the entries are listed.
    /// </summary>
    public string CurrentPath { get; set; }

    /// <summary>
    /// The subfolders.
    /// </summary>
    public List<ComputerFolderEntry> Folders { get; set; } = [];
}

/// <summary>
/// Which entries a computer folder's context navigation offers.
/// </summary>
public class ComputerContextNavViewModel
{
    /// <summary>
    /// The listed folder's own path.
    /// </summary>
    public string Path { get; set; }

    /// <summary>
    /// Whether the folder can be added to the library.
    /// </summary>
    public bool CanAddToLibrary { get; set; }

    /// <summary>
    /// Whether the rip entry is offered.
    /// </summary>
    public bool CanRip { get; set; }

    /// <summary>
    /// The library folders the copy may be placed into.
    /// </summary>
    public List<string> CopyToLibraryFolders { get; set; } = [];
}

/// <summary>
/// The copy-to-library navigation: its caption, its URL, and the library folders
/// it posts to.
/// </summary>
public class CopyToLibraryNavViewModel
{
    /// <summary>
    /// The button's text.
    /// </summary>
    public string Caption { get; set; }

    /// <summary>
    /// The request the button addresses, or null.
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// Whether the POST addresses track ids rather than a folder path.
    /// </summary>
    public bool PostsTrackIds { get; set; }

    /// <summary>
    /// The library folders the POST offers.
    /// </summary>
    public List<string> LibraryFolders { get; set; } = [];
}
