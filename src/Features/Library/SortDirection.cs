/*
 * The sort order for lists, with Ascending at 1 and Descending at 2.
 */
namespace LorsaLio.LocalSound.Features.Library;

public enum SortDirection
{
    Ascending = 1,
    Descending
}
