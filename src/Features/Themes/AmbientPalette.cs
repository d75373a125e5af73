/*
 * Reduces an image's pixels to two lists of web hex colors. FromImage clones and shrinks the
 * image, converts it to sRGB when needed, and passes its RGBA bytes to FromRgba. FromRgba buckets
 * opaque pixels on a coarse RGB grid, merges the bucket averages into Oklab clusters, and drops
 * clusters that are too small. It returns the largest clusters as Frequent. It also picks
 * high-chroma clusters that stand far from the top three, and from each other, as Contrasting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ImageMagick;

namespace LorsaLio.LocalSound.Features.Themes;

/// <summary>
/// Picks two sets of colors out of an image: frequent (distinctive) colors and
/// contrasting accents, ranked differently.
/// </summary>
public static class AmbientPalette
{
    /// <summary>
    /// Upper bound on the length of each returned array.
    /// </summary>
    public const int MaxColors = 6;

    /// <summary>
    /// Target edge in pixels for the downscaled sample, which bounds the pixel count FromRgba has
    /// to walk.
    /// </summary>
    private const int _sampleSize = 64;
    /// <summary>
    /// Oklab distance under which a bin joins an existing cluster instead of starting its own.
    /// </summary>
    private const double _mergeDistance = 0.08;
    private const double _minShare = 0.005;
    /// <summary>
    /// Oklab distance a candidate must keep from every color already chosen to count as
    /// contrasting.
    /// </summary>
    private const double _minContrastingDistance = 0.12;
    /// <summary>
    /// How many of the largest clusters form the reference set for contrast; they are never
    /// contrasting candidates themselves.
    /// </summary>
    private const int _contrastBaseCount = 3;

    /// <summary>
    /// Samples the image at a small fixed size, converting it to sRGB first
    /// unless it is already in an RGB color space.
    /// </summary>
    public static AmbientColors FromImage(MagickImage image)
    {
        // Work on a clone so the caller's image is neither recolored nor resized; the clone is
        // disposed on return.
        using var sample = (MagickImage)image.Clone();

        if (sample.ColorSpace != ColorSpace.sRGB && sample.ColorSpace != ColorSpace.RGB)
        {
            sample.ColorSpace = ColorSpace.sRGB;
        }

        // ImageMagick fits the image inside this box and keeps its aspect ratio, so the result can
        // be narrower than 64 on one side.
        sample.Resize(new MagickGeometry(_sampleSize, _sampleSize));

        using var pixels = sample.GetPixels();

        // RGBA mapping gives four bytes per pixel, which matches the stride FromRgba reads.
        return FromRgba(pixels.ToByteArray(PixelMapping.RGBA));
    }

    public static AmbientColors FromRgba(byte[] rgba)
    {
        // Null input and input with no opaque pixels both yield empty arrays rather than an error.
        if (rgba == null)
        {
            return new AmbientColors();
        }

        // Quantize to a coarse grid so fragmentation from antialiasing and
        // dithering collapses into a handful of candidates.
        var bins = new Dictionary<int, Bin>();
        var total = 0;

        // A trailing partial pixel of fewer than four bytes is ignored.
        for (var index = 0; index + 3 < rgba.Length; index += 4)
        {
            // Pixels under half alpha are skipped and do not count toward total.
            if (rgba[index + 3] < 128)
            {
                continue;
            }

            // Keeps the top four bits of each channel, giving 4096 possible bins; for example, RGB
            // 200,100,50 maps to 12<<8 | 6<<4 | 3 = 3171.
            var key = (rgba[index] >> 4 << 8) | (rgba[index + 1] >> 4 << 4) | rgba[index + 2] >> 4;

            if (!bins.TryGetValue(key, out var bin))
            {
                bin = new Bin();
                bins.Add(key, bin);
            }

            bin.Red += rgba[index];
            bin.Green += rgba[index + 1];
            bin.Blue += rgba[index + 2];
            bin.Count++;
            total++;
        }

        if (total == 0)
        {
            return new AmbientColors();
        }

        // Merge near-identical bins while accumulating, in Oklab — its Euclidean
        // distance tracks perceived difference, which is what merging wants.
        var clusters = new List<Cluster>();

        // Largest bins go first so they seed clusters, and smaller bins are then attracted to
        // them.
        foreach (var bin in bins.Values.OrderByDescending(bin => bin.Count))
        {
            var color = Oklab.FromSrgb(
                (double)bin.Red / bin.Count,
                (double)bin.Green / bin.Count,
                (double)bin.Blue / bin.Count
            );

            Cluster match = null;
            // Starting at the merge threshold means only a cluster closer than 0.08 can match, and
            // the nearest such cluster wins.
            var nearest = _mergeDistance;

            foreach (var cluster in clusters)
            {
                var distance = cluster.Color.DistanceTo(color);

                if (distance < nearest)
                {
                    match = cluster;
                    nearest = distance;
                }
            }

            if (match == null)
            {
                clusters.Add(new Cluster { Color = color, Count = bin.Count });
            }
            else
            {
                match.Add(color, bin.Count);
            }
        }

        // Clusters below 0.5% of the opaque pixels are dropped, except the largest; with 4000
        // pixels a cluster needs at least 20. Clusters always holds at least one entry here, so
        // the Min call below has a color to compare against.
        clusters = clusters.OrderByDescending(cluster => cluster.Count)
            .Where((cluster, index) => index == 0 || cluster.Count >= total * _minShare)
            .ToList();

        // Two extractors: the frequent colors, and accents picked for contrast
        // against the top few of them.
        var frequent = clusters.Take(_contrastBaseCount).Select(cluster => cluster.Color).ToList();
        // With three or fewer clusters the backlog is empty and Contrasting comes back empty.
        var backlog = clusters.Skip(_contrastBaseCount).ToList();
        var contrasting = new List<Oklab>();

        while (contrasting.Count < MaxColors)
        {
            Cluster best = null;
            var bestScore = 0d;

            foreach (var candidate in backlog)
            {
                var distance = frequent.Min(color => color.DistanceTo(candidate.Color));

                if (distance < _minContrastingDistance)
                {
                    continue;
                }

                // Weighted toward saturation: contrast wants an accent, not a gray.
                var score = distance * (1 + 2 * candidate.Color.Chroma);

                // The score is distance × (1 + 2 × chroma); for example, distance 0.2 and chroma
                // 0.1 give 0.24.
                if (score > bestScore)
                {
                    best = candidate;
                    bestScore = score;
                }
            }

            if (best == null)
            {
                break;
            }

            contrasting.Add(best.Color);
            // Adding the pick to the reference set makes later picks keep their distance from it
            // too.
            frequent.Add(best.Color);
            backlog.Remove(best);
        }

        return new AmbientColors
        {
            Frequent = clusters.Take(MaxColors).Select(cluster => cluster.Color.ToHexWeb()).ToArray(),
            Contrasting = contrasting.Select(color => color.ToHexWeb()).ToArray()
        };
    }

    private class Bin
    {
        public long Red;
        public long Green;
        public long Blue;
        public int Count;
    }

    /// <summary>
    /// Running Oklab mean of merged bins with its total pixel count, used both for merging and for
    /// ranking.
    /// </summary>
    private class Cluster
    {
        public Oklab Color;
        public int Count;

        public void Add(Oklab color, int count)
        {
            // Incremental mean, weighted by each side's pixel count.
            var weight = (double)count / (Count + count);
            Color = new Oklab(
                Color.L + (color.L - Color.L) * weight,
                Color.A + (color.A - Color.A) * weight,
                Color.B + (color.B - Color.B) * weight
            );
            Count += count;
        }
    }

    private readonly struct Oklab
    {
        public readonly double L;
        public readonly double A;
        public readonly double B;

        public Oklab(double l, double a, double b)
        {
            L = l;
            A = a;
            B = b;
        }

        public double Chroma => Math.Sqrt(A * A + B * B);

        public double DistanceTo(Oklab other)
        {
            var dl = L - other.L;
            var da = A - other.A;
            var db = B - other.B;

            return Math.Sqrt(dl * dl + da * da + db * db);
        }

        // Ottosson's Oklab (2020).
        public static Oklab FromSrgb(double red, double green, double blue)
        {
            // Channels arrive as 0–255 averages, so they are scaled to 0–1 and linearised by the
            // sRGB transfer curve before the matrices.
            var r = ToLinear(red / 255);
            var g = ToLinear(green / 255);
            var b = ToLinear(blue / 255);

            var l = Math.Cbrt(0.4122214708 * r + 0.5363325363 * g + 0.0514459929 * b);
            var m = Math.Cbrt(0.2119034982 * r + 0.6806995451 * g + 0.1073969566 * b);
            var s = Math.Cbrt(0.0883024619 * r + 0.2817188376 * g + 0.6299787005 * b);

            return new Oklab(
                0.2104542553 * l + 0.7936177850 * m - 0.0040720468 * s,
                1.9779984951 * l - 2.4285922050 * m + 0.4505937099 * s,
                0.0259040371 * l + 0.7827717662 * m - 0.8086757660 * s
            );
        }

        public string ToHexWeb()
        {
            // Reverses FromSrgb: cubes back to LMS, then converts to linear sRGB.
            var l = Math.Pow(L + 0.3963377774 * A + 0.2158037573 * B, 3);
            var m = Math.Pow(L - 0.1055613458 * A - 0.0638541728 * B, 3);
            var s = Math.Pow(L - 0.0894841775 * A - 1.2914855480 * B, 3);

            var red = ToByte(4.0767416621 * l - 3.3077115913 * m + 0.2309699292 * s);
            var green = ToByte(-1.2684380046 * l + 2.6097574011 * m - 0.3413193965 * s);
            var blue = ToByte(-0.0041960863 * l - 0.7034186147 * m + 1.7076147010 * s);

            return $"#{red:x2}{green:x2}{blue:x2}";
        }

        private static double ToLinear(double value)
        {
            return value <= 0.04045 ? value / 12.92 : Math.Pow((value + 0.055) / 1.055, 2.4);
        }

        private static byte ToByte(double linear)
        {
            // Clamping clips out-of-gamut channels independently before gamma encoding.
            linear = Math.Clamp(linear, 0, 1);

            var encoded = linear <= 0.0031308 ? 12.92 * linear : 1.055 * Math.Pow(linear, 1 / 2.4) - 0.055;

            // Rounding to 0–255 is written by the caller as two lowercase hex digits.
            return (byte)Math.Round(encoded * 255);
        }
    }
}
