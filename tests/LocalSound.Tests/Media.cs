/*
 * Writes short tagged audio files for the tests. WriteWav builds a PCM WAV, and Make turns it into
 * MP3 or FLAC with the lame and flac command-line encoders launched through Run, then sets tags
 * with TagLib. WaitFor polls a condition while the app works asynchronously, and Png supplies
 * picture bytes for embedded covers.
 */
using System.Diagnostics;

namespace LorsaLio.LocalSound.Tests;

/// <summary>
/// Short audio files with tags, made for the tests: WAV written here, MP3 and FLAC encoded from it
/// with Debian's lame and flac.
/// </summary>
public static class Media
{
    public static string Make(string path, string title, string artist = "Artist", string album = "Album", uint track = 1,
        string genre = "Rock", double seconds = 1, byte[]? picture = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The WAV goes beside the target under the same name. For a .wav target it is the target
        // itself, so the switch has no case for it and nothing is deleted.
        string wav = Path.ChangeExtension(path, ".wav");
        WriteWav(wav, seconds);
        switch (Path.GetExtension(path))
        {
            case ".mp3":
                // -b 64 sets a 64 kbit/s bitrate. The intermediate WAV is then removed, so only
                // the requested file stays in the folder the library scans.
                Run("lame", "--quiet", "-b", "64", wav, path);
                File.Delete(wav);
                break;
            case ".flac":
                // -f lets flac overwrite an existing output file.
                Run("flac", "--silent", "-f", "-o", path, wav);
                File.Delete(wav);
                break;
        }

        using (var file = TagLib.File.Create(path))
        {
            file.Tag.Title = title;
            // The one artist fills both performers and album artists.
            file.Tag.Performers = [artist];
            file.Tag.AlbumArtists = [artist];
            file.Tag.Album = album;
            file.Tag.Track = track;
            file.Tag.Genres = [genre];
            if (picture != null)
                file.Tag.Pictures = [new TagLib.Picture(new TagLib.ByteVector(picture)) { MimeType = "image/png", Type = TagLib.PictureType.FrontCover }];
            file.Save();
        }
        return path;
    }

    /// <summary>
    /// 16-bit mono PCM, at 8 kHz unless told: a quiet tone.
    /// </summary>
    public static void WriteWav(string path, double seconds, int rate = 8000)
    {
        // Worked example: one second at 8000 Hz is 8000 samples and 16000 data bytes, giving a
        // RIFF size of 36 + 16000 = 16036.
        int samples = (int)(rate * seconds);
        using var writer = new BinaryWriter(File.Create(path));
        // The u8 literals use BinaryWriter's span overload, which writes the raw bytes without the
        // length prefix that Write(string) would add.
        writer.Write("RIFF"u8); writer.Write(36 + samples * 2); writer.Write("WAVE"u8);
        // fmt chunk of 16 bytes: format 1 (PCM) and 1 channel. Then come byte rate rate*2, block
        // align 2 and 16 bits, for one 16-bit sample per frame.
        writer.Write("fmt "u8); writer.Write(16); writer.Write((short)1); writer.Write((short)1);
        writer.Write(rate); writer.Write(rate * 2); writer.Write((short)2); writer.Write((short)16);
        writer.Write("data"u8); writer.Write(samples * 2);
        // A 440 Hz sine at amplitude 3000 out of the 32767 a short allows.
        for (int n = 0; n < samples; n++)
            writer.Write((short)(Math.Sin(n * 2 * Math.PI * 440 / rate) * 3000));
    }

    /// <summary>
    /// A small PNG of one colour.
    /// </summary>
    public static byte[] Png()
    {
        using var image = new ImageMagick.MagickImage(new ImageMagick.MagickColor("#c03030"), 8, 8);
        return image.ToByteArray(ImageMagick.MagickFormat.Png);
    }

    public static void WaitFor(Func<bool> condition, int seconds = 20)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            // Fails the test once the limit passes. The condition is rechecked every 100 ms, and
            // an exception it throws ends the wait at once.
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), "Timed out waiting");
            Thread.Sleep(100);
        }
    }

    private static void Run(string program, params string[] arguments)
    {
        using Process process = Process.Start(new ProcessStartInfo(program, arguments) { RedirectStandardError = true })!;
        process.WaitForExit();
        // Standard error is redirected so that a failing encoder's message appears in the
        // assertion.
        Assert.True(process.ExitCode == 0, $"{program}: {process.StandardError.ReadToEnd()}");
    }
}
