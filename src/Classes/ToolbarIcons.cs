using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace PDFLight.Classes;

/// <summary>
/// Glyphs of the Windows icon font (Segoe Fluent Icons, else Segoe MDL2 Assets) as bitmaps. Where
/// neither font is installed, <see cref="FontAvailable"/> is false and the callers show their texts.
/// </summary>
internal static class ToolbarIcons
{
    private static readonly FontFamily? family = FindFamily();
    private static readonly Dictionary<(char, Size, int), Bitmap> bitmaps = [];
    private static readonly Dictionary<int, Font> fonts = [];

    public static bool FontAvailable => family is not null;

    /// <summary>Whether menus show icons (a setting of the main window).</summary>
    public static bool MenuIconsEnabled { get; set; } = true;

    /// <summary>The glyph in the colour, centred in a bitmap of the size; cached, so callers must not dispose it. Empty without the font.</summary>
    public static Bitmap Get(char glyph, Size size, Color color)
    {
        var key = (glyph, size, color.ToArgb());
        if (bitmaps.TryGetValue(key, out var bitmap))
            return bitmap;
        bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
        if (GlyphFont(Math.Min(size.Width, size.Height)) is { } font)
        {
            using var g = Graphics.FromImage(bitmap);
            using var brush = new SolidBrush(color);
            using var format = new StringFormat(StringFormat.GenericTypographic) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            g.DrawString(glyph.ToString(), font, brush, new RectangleF(0, 0, size.Width, size.Height), format);
        }
        return bitmaps[key] = bitmap;
    }

    /// <summary>A 16-pixel menu icon in the owner's text colour; null without the font or with menu icons off.</summary>
    public static Image? MenuIcon(char glyph, Control owner)
    {
        if (!FontAvailable || !MenuIconsEnabled)
            return null;
        int size = owner.LogicalToDeviceUnits(16);
        return Get(glyph, new Size(size, size), owner.ForeColor);
    }

    /// <summary>The chevron of a group header, drawn with lines: pointing down when open, right when closed.</summary>
    public static void DrawExpander(Graphics g, Rectangle bounds, bool open, Color color, float scale)
    {
        float half = 4 * scale, x = bounds.X + bounds.Width / 2f, y = bounds.Y + bounds.Height / 2f;
        PointF[] points = open
            ? [new(x - half, y - half / 2), new(x, y + half / 2), new(x + half, y - half / 2)]
            : [new(x - half / 2, y - half), new(x + half / 2, y), new(x - half / 2, y + half)];
        var smoothing = g.SmoothingMode;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        using (var pen = new Pen(color, Math.Max(1f, 1.25f * scale)) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round })
            g.DrawLines(pen, points);
        g.SmoothingMode = smoothing;
    }

    /// <summary>The icon font at the pixel size (cached, not to be disposed), or null where it is missing.</summary>
    public static Font? GlyphFont(int pixels)
    {
        if (family is null || pixels <= 0)
            return null;
        if (!fonts.TryGetValue(pixels, out var font))
            fonts[pixels] = font = new Font(family, pixels, GraphicsUnit.Pixel);
        return font;
    }

    private static FontFamily? FindFamily()
    {
        using var installed = new InstalledFontCollection();
        var names = installed.Families.Select(f => f.Name).ToList();
        return names.Contains("Segoe Fluent Icons") ? new FontFamily("Segoe Fluent Icons")
            : names.Contains("Segoe MDL2 Assets") ? new FontFamily("Segoe MDL2 Assets") : null;
    }
}
