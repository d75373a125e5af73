/*
 * The kinds of view a list can be showing, numbered from 1.
 */
namespace LorsaLio.LocalSound.Features.Library;

public enum ViewSourceType
{
    Library = 1,
    Artists,
    Albums,
    PlayQueue,
    PlayList,
    Device,
    Genres,
    InternetRadio
}
