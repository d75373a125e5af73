/*
 * Serves a track's cover by its id. The track is looked up among the library tracks first and then
 * in the play queue, so queued tracks outside the library get covers too. The cover file in the
 * track's folder wins, then the first embedded picture, then wwwroot/img/empty.png.
 */
using LorsaLio.LocalSound.Features.Library;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// A track's cover: its folder's cover file, else its embedded picture, else the blank image.
/// </summary>
public class CoverImageController(ILibraryService libraryService, IWebHostEnvironment environment) : Controller
{
    public IActionResult Index(Guid id)
    {
        Track? track = libraryService.GetLibraryTracks().FirstOrDefault(known => known.ID == id)
            ?? libraryService.PlayQueue.Tracks.FirstOrDefault(queued => queued.ID == id);
        byte[]? image = null;
        if (track != null)
        {
            string coverFile = Path.Combine(track.AbsolutePath, track.CoverImageFileName);
            // The cover file is read only when the track names one and it exists; otherwise the
            // embedded picture is tried.
            image = track.CoverImageFileName.Length > 0 && System.IO.File.Exists(coverFile) ? System.IO.File.ReadAllBytes(coverFile)
                : track.HasEmbeddedPictures ? track.GetFirstEmbeddedPicture()
                : null;
        }
        if (image is not { Length: > 0 })
        {
            return PhysicalFile(Path.Combine(environment.WebRootPath, "img", "empty.png"), "image/png");
        }
        return File(image, ContentType(image));
    }

    /// <summary>
    /// The type is judged from the first bytes: the PNG signature, "GIF8", or "RIFF" taken as WebP.
    /// Anything else is sent as JPEG.
    /// </summary>
    private static string ContentType(byte[] image) =>
        image.AsSpan().StartsWith((ReadOnlySpan<byte>)[0x89, (byte)'P', (byte)'N', (byte)'G']) ? "image/png"
        : image.AsSpan().StartsWith("GIF8"u8) ? "image/gif"
        : image.AsSpan().StartsWith("RIFF"u8) ? "image/webp"
        : "image/jpeg";
}
