/*
 * The kinds of folder or drive an entry in the Computer section can be.
 */
namespace LorsaLio.LocalSound.Features.Library;

public enum ComputerFolderKind { Folder, Music, Fixed, Removable, Network, Optical, Downloads, Libraries, Library }
