/*
 * The units a dynamic playlist's size limit can be set in: time, size, track count or albums.
 */
namespace LorsaLio.LocalSound.Features.Library;

public enum PlayListLimitUnit
{
    Minutes,
    Hours,
    Megabytes,
    Gigabytes,
    Tracks,
    Albums
}
