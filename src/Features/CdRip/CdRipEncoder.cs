using System.ComponentModel;
using System.Diagnostics;
using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.Features.CdRip;

/// <summary>
/// Encodes ripped tracks to MP3 or FLAC: a track's audio, read off the disc by cdparanoia or
/// cdda2wav (or the stand-in's WAV file), is piped into Debian's lame or flac; then its tags and
/// cover are written.
/// </summary>
public static class CdRipEncoder
{
    /// <summary>
    /// CD audio: 44 100 samples of two 16-bit channels a second.
    /// </summary>
    private const int CdBytesPerSecond = 176400;

    /// <summary>
    /// The constant bitrates lame's -b takes for MPEG-1 layer III, in kbit/s.
    /// </summary>
    public static IReadOnlyList<int> Mp3Bitrates { get; } = [32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320];

    public static string Extension(CdRipFormat format) => format == CdRipFormat.Flac ? ".flac" : ".mp3";

    /// <summary>
    /// Writes the track's audio to target in the request's format, telling the percent done; the
    /// audio comes from standInFile when given, else from the device.
    /// </summary>
    public static async Task RipAsync(string? standInFile, string device, CdTrack track, string target, CdRipRequest request, Action<int> percent, CancellationToken stop)
    {
        using Process? reader = standInFile == null ? StartReader(device, track.Number) : null;
        try
        {
            await using Stream audio = reader?.StandardOutput.BaseStream ?? File.OpenRead(standInFile!);
            long length = reader == null ? audio.Length : (long)(track.LengthSeconds * CdBytesPerSecond) + 44;
            await EncodeAsync(audio, length, target, request, percent, stop);
            if (reader != null)
            {
                await reader.WaitForExitAsync(stop);
                if (reader.ExitCode != 0)
                    throw new IOException($"{reader.StartInfo.FileName} ended with {reader.ExitCode}");
            }
        }
        finally
        {
            if (reader is { HasExited: false })
                reader.Kill();
        }
    }

    /// <summary>
    /// Writes the track's tags, the disc and track counts and the cover as the front picture.
    /// </summary>
    public static void WriteTags(Track track, int trackCount, int discCount, byte[]? cover)
    {
        track.SaveTags();
        MusicFileWrites.Shared.Run(() =>
        {
            using var tagFile = TagLib.File.Create(track.FullFilePath);
            tagFile.Tag.TrackCount = (uint)trackCount;
            tagFile.Tag.DiscCount = (uint)Math.Max(0, discCount);
            if (cover is { Length: > 0 })
                tagFile.Tag.Pictures = [new TagLib.Picture(new TagLib.ByteVector(cover)) { Type = TagLib.PictureType.FrontCover }];
            tagFile.Save();
        });
    }

    /// <summary>
    /// cdparanoia, else cdda2wav, writing the track as WAV to its output.
    /// </summary>
    private static Process StartReader(string device, int number)
    {
        foreach ((string program, string[] arguments) in new[]
        {
            ("cdparanoia", new[] { "-q", "-d", device, "-w", number.ToString(), "-" }),
            ("cdda2wav", ["-q", "-D", device, "-t", number.ToString(), "-O", "wav", "-"]),
        })
        {
            try
            {
                return Process.Start(new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true })!;
            }
            catch (Win32Exception)
            {
                // Not installed: the next one.
            }
        }
        throw new IOException("Neither cdparanoia nor cdda2wav is installed.");
    }

    private static async Task EncodeAsync(Stream audio, long length, string target, CdRipRequest request, Action<int> percent, CancellationToken stop)
    {
        string[] arguments = request.Format == CdRipFormat.Flac
            ? ["--silent", "-f", "-o", target, "-"]
            : ["--quiet", "-b", request.Mp3Bitrate.ToString(), "-", target];
        using Process encoder = Process.Start(new ProcessStartInfo(request.Format == CdRipFormat.Flac ? "flac" : "lame", arguments)
        {
            RedirectStandardInput = true, RedirectStandardError = true,
        })!;
        Task<string> errors = encoder.StandardError.ReadToEndAsync(CancellationToken.None);
        try
        {
            Stream input = encoder.StandardInput.BaseStream;
            var buffer = new byte[1 << 16];
            long done = 0;
            int read;
            while ((read = await audio.ReadAsync(buffer, stop)) > 0)
            {
                await input.WriteAsync(buffer.AsMemory(0, read), stop);
                done += read;
                percent((int)(done * 100 / Math.Max(length, done)));
            }
            input.Close();
            await encoder.WaitForExitAsync(stop);
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException)
        {
            if (!encoder.HasExited)
                encoder.Kill();
            if (ex is OperationCanceledException)
                throw;
        }
        await encoder.WaitForExitAsync(CancellationToken.None);
        if (encoder.ExitCode != 0)
            throw new IOException(await errors);
    }
}
