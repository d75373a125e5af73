/*
 * How a dynamic playlist picks its tracks: at random, by rating, or newest or oldest by library
 * date or file date.
 */
namespace LorsaLio.LocalSound.Features.Library;

public enum PlayListPickMethod
{
    Random,
    Rating,
    NewInLibrary,
    OldInLibrary,
    NewFileDate,
    OldFileDate
}
