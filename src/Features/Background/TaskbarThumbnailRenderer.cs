/*
 * Draws taskbar artwork with GDI+ and has three parts. The first is a now-playing thumbnail in the
 * theme's window colours, with cover art on the left and title, artist, album, time and a progress
 * bar on the right. The second is a PNG decoder that produces standalone Bitmaps, and the third
 * draws playback-button glyph icons. The thumbnail degrades in steps: no cover gives a tinted
 * square, a narrow width stops after the cover, and empty time text stops after the text lines.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using LorsaLio.LocalSound.Features.Themes;

namespace LorsaLio.LocalSound.Features.Background;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal static class TaskbarThumbnailRenderer
{
    public static Bitmap RenderThumbnail(NowPlayingState state, Bitmap? cover, int width, int height)
    {
        ThemeColors.GetWindowColors(state.ThemeCode, out string backgroundHex, out string foregroundHex);
        var background = ColorTranslator.FromHtml(backgroundHex);
        var foreground = ColorTranslator.FromHtml(foregroundHex);
        // Secondary text uses the foreground at alpha 170 of 255, so it reads dimmer than the
        // title on the same background.
        var muted = Color.FromArgb(170, foreground);

        var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            graphics.Clear(background);

            // Padding is 7% of the height with a floor of 4. The square cover fits inside the
            // padded height and takes at most 45% of the width. For 200x100 this gives padding 7
            // and a cover of 86, so text starts at x 100 and is 93 wide.
            int padding = Math.Max(4, (int)Math.Round(height * 0.07));
            int coverSize = Math.Max(0, Math.Min(height - 2 * padding, (int)(width * 0.45)));
            var coverRect = new Rectangle(padding, (height - coverSize) / 2, coverSize, coverSize);
            DrawCover(graphics, cover, coverRect, foreground);

            int textLeft = coverRect.Right + padding;
            int textWidth = width - textLeft - padding;
            // With under 16 pixels of text room nothing legible fits, so the bitmap is returned
            // with just the background and cover.
            if (textWidth < 16)
            {
                return bitmap;
            }

            using Font? messageBoxFont = SystemFonts.MessageBoxFont;
            // Fonts are sized in pixels relative to the thumbnail height, with floors of 9 and 8
            // so small thumbnails stay readable. The system message-box family is used when
            // available.
            FontFamily family = messageBoxFont?.FontFamily ?? FontFamily.GenericSansSerif;
            float titleSize = Math.Max(9f, height * 0.13f);
            float detailSize = Math.Max(8f, height * 0.105f);
            using var titleFont = new Font(family, titleSize, FontStyle.Bold, GraphicsUnit.Pixel);
            using var detailFont = new Font(family, detailSize, FontStyle.Regular, GraphicsUnit.Pixel);
            using var format = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit) { Trimming = StringTrimming.EllipsisCharacter };
            using var timeFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit) { Trimming = StringTrimming.EllipsisCharacter, Alignment = StringAlignment.Far };
            using var titleBrush = new SolidBrush(foreground);
            using var detailBrush = new SolidBrush(muted);

            float y = coverRect.Top;
            y = DrawLine(graphics, state.Title, titleFont, titleBrush, format, textLeft, y, textWidth);
            y = DrawLine(graphics, state.Artist, detailFont, detailBrush, format, textLeft, y, textWidth);
            y = DrawLine(graphics, state.Album, detailFont, detailBrush, format, textLeft, y, textWidth);

            if (string.IsNullOrEmpty(state.TimeText))
            {
                return bitmap;
            }

            float timeHeight = detailFont.GetHeight(graphics);
            // The time is right-aligned on the cover's bottom edge, so it lines up with the cover
            // no matter how many text lines were drawn above it.
            var timeRect = new RectangleF(textLeft, coverRect.Bottom - timeHeight, textWidth, timeHeight);
            graphics.DrawString(state.TimeText, detailFont, detailBrush, timeRect, timeFormat);

            // Progress needs a positive length to avoid dividing by zero. The ratio is clamped, so
            // 30 of 120 seconds fills a quarter and a position past the end fills the whole bar.
            if (state.LengthSeconds > 0)
            {
                float barHeight = Math.Max(2f, (float)Math.Round(height * 0.025));
                float barY = timeRect.Top - barHeight - Math.Max(2, padding / 2);
                float ratio = Math.Clamp((float)state.PositionSeconds / state.LengthSeconds, 0f, 1f);
                using var barBackground = new SolidBrush(Color.FromArgb(50, foreground));
                graphics.FillRectangle(barBackground, textLeft, barY, textWidth, barHeight);
                graphics.FillRectangle(titleBrush, textLeft, barY, textWidth * ratio, barHeight);
            }
        }
        return bitmap;
    }

    private static float DrawLine(Graphics graphics, string text, Font font, Brush brush, StringFormat format, float left, float top, float width)
    {
        if (string.IsNullOrEmpty(text))
        {
            return top;
        }
        float lineHeight = font.GetHeight(graphics);
        graphics.DrawString(text, font, brush, new RectangleF(left, top, width, lineHeight), format);
        return top + lineHeight;
    }

    private static void DrawCover(Graphics graphics, Bitmap? cover, Rectangle rectangle, Color foreground)
    {
        if (rectangle.Width <= 0)
        {
            return;
        }
        if (cover != null)
        {
            graphics.DrawImage(cover, rectangle);
            return;
        }
        // Without cover art, a faint tinted square with a centred dot 12% of its width is drawn in
        // its place.
        using var backdrop = new SolidBrush(Color.FromArgb(24, foreground));
        using var note = new SolidBrush(Color.FromArgb(60, foreground));
        graphics.FillRectangle(backdrop, rectangle);
        float dot = rectangle.Width * 0.12f;
        graphics.FillEllipse(note, rectangle.Left + (rectangle.Width - dot) / 2f, rectangle.Top + (rectangle.Height - dot) / 2f, dot, dot);
    }

    public static Bitmap? TryCreateBitmap(byte[]? png)
    {
        if (png == null || png.Length == 0)
        {
            return null;
        }
        try
        {
            using var stream = new System.IO.MemoryStream(png);
            using var source = new Bitmap(stream);
            // A Bitmap decoded from a stream keeps using that stream, so the image is copied into
            // a new Bitmap before the stream and source are disposed. Undecodable data makes the
            // constructor throw ArgumentException and gives null.
            return new Bitmap(source);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>
    /// The caller owns the returned icon handle and must destroy it; the bitmap itself is disposed
    /// here.
    /// </summary>
    public static IntPtr CreateIcon(TaskbarGlyph glyph, int size, Color color)
    {
        using var bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb);
        using var graphics = Graphics.FromImage(bitmap);
        using var brush = new SolidBrush(color);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
        graphics.Clear(Color.Transparent);

        // All glyphs fit a square inset 16% per side, and bar is the thickness of the skip-button
        // bars, at least 1.5 pixels. For size 16: margin 2.56, side 10.88, bar about 1.74.
        float margin = size * 0.16f;
        float side = size - 2 * margin;
        float top = margin;
        float bottom = margin + side;
        float mid = margin + side / 2f;
        float bar = Math.Max(1.5f, side * 0.16f);
        switch (glyph)
        {
            case TaskbarGlyph.Play:
                graphics.FillPolygon(brush, new[] { new PointF(margin + side * 0.15f, top), new PointF(margin + side * 0.15f, bottom), new PointF(margin + side * 0.95f, mid) });
                break;
            case TaskbarGlyph.Pause:
                float width = side * 0.30f;
                graphics.FillRectangle(brush, margin + side * 0.10f, top, width, side);
                graphics.FillRectangle(brush, margin + side * 0.60f, top, width, side);
                break;
            case TaskbarGlyph.Previous:
                graphics.FillRectangle(brush, margin, top, bar, side);
                // Previous puts the bar on the left, with a triangle pointing left from the right
                // edge to the bar; Next mirrors this.
                graphics.FillPolygon(brush, new[] { new PointF(margin + side, top), new PointF(margin + side, bottom), new PointF(margin + bar, mid) });
                break;
            case TaskbarGlyph.Next:
                graphics.FillRectangle(brush, margin + side - bar, top, bar, side);
                graphics.FillPolygon(brush, new[] { new PointF(margin, top), new PointF(margin, bottom), new PointF(margin + side - bar, mid) });
                break;
        }
        return bitmap.GetHicon();
    }
}
