/*
 * Numbering starts at 1 and the rest follow in order, so Title is 1 and Composer is 15.
 */
namespace LorsaLio.LocalSound.Features.Library;

// One per sortable table column.
public enum FieldType
{
    Title = 1,
    Album,
    Artist,
    Genre,
    Rating,
    AddedToLibraryDateTime,
    FileCreationDateTime,
    FileModificationDateTime,
    NbrOnAlbum,
    Length,
    PlayListPosition,
    Format,
    Year,
    Disc,
    Composer,
}
