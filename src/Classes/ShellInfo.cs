/*
 * Supplies an image for a file extension at a requested pixel size. It asks the Windows shell
 * first and draws a generic page when the shell gives nothing. GetTypeIcon caches each result by
 * lower-cased extension and size, so both sources run once per pair and later calls return the
 * same Image. SystemIcon copies the shell's icon into a managed bitmap and frees the native
 * handle; DrawnIcon paints a page whose proportions scale with the size.
 */
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace PDFLight.Classes;

/// <summary>Icons of file types: the system's where it gives one (Windows), else a plain drawn page.</summary>
internal static class ShellInfo
{
    /// <summary>
    /// Holds one image per lower-cased extension and size for the life of the process; entries are
    /// never removed.
    /// </summary>
    private static readonly Dictionary<(string, int), Image?> icons = [];

    /// <summary>The icon of the extension (".pdf") at the pixel size; cached, not to be disposed; null for a size below 1.</summary>
    public static Image? GetTypeIcon(string extension, int size)
    {
        if (size < 1)
            return null;
        // Lower-casing lets ".PDF" and ".pdf" share one entry and one system lookup.
        var key = (extension.ToLowerInvariant(), size);
        if (!icons.TryGetValue(key, out var icon))
            icons[key] = icon = SystemIcon(key.Item1, size) ?? DrawnIcon(key.Item1, size);
        return icon;
    }

    /// <summary>A page with a folded corner; from 24 pixels on with the extension on a band.</summary>
    private static Bitmap DrawnIcon(string extension, int size)
    {
        var bitmap = new Bitmap(size, size);
        using var g = Graphics.FromImage(bitmap);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // All measures are fractions of size: at 32 pixels the page is about 23 wide from x 4.5,
        // spans y 1.92 to 30.08, and its folded corner is about 7.4 wide.
        float width = size * 0.72f, left = (size - width) / 2, top = size * 0.06f, bottom = size * 0.94f, fold = width * 0.32f, right = left + width;
        using var outline = new Pen(Color.FromArgb(120, 120, 120), Math.Max(1f, size / 32f));
        PointF[] page = [new(left, top), new(right - fold, top), new(right, top + fold), new(right, bottom), new(left, bottom)];
        g.FillPolygon(Brushes.White, page);
        g.DrawPolygon(outline, page);
        PointF[] corner = [new(right - fold, top), new(right - fold, top + fold), new(right, top + fold)];
        using (var shade = new SolidBrush(Color.FromArgb(225, 225, 225)))
            g.FillPolygon(shade, corner);
        g.DrawPolygon(outline, corner);
        string label = extension.TrimStart('.').ToUpperInvariant();
        // Below 24 pixels, and for an empty label or one of more than four letters, the page stays
        // without a band.
        if (size >= 24 && label.Length is > 0 and <= 4)
        {
            var band = new RectangleF(left - size * 0.06f, bottom - size * 0.38f, width + size * 0.12f, size * 0.24f);
            using (var fill = new SolidBrush(label == "PDF" ? Color.FromArgb(200, 40, 40) : Color.FromArgb(70, 110, 170)))
                g.FillRectangle(fill, band);
            // The font is sized in pixels to 62 percent of the band's height, which is itself 24
            // percent of size.
            using var font = new Font(FontFamily.GenericSansSerif, band.Height * 0.62f, FontStyle.Bold, GraphicsUnit.Pixel);
            using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            g.DrawString(label, font, Brushes.White, band, format);
        }
        return bitmap;
    }

    private static Image? SystemIcon(string extension, int size)
    {
        // Under Mono no shell32 call is made, so the caller falls back to the drawn icon.
        if (NativeMethods.IsMono)
            return null;
        const uint SHGFI_ICON = 0x100, SHGFI_SMALLICON = 0x1, SHGFI_USEFILEATTRIBUTES = 0x10, FILE_ATTRIBUTE_NORMAL = 0x80;
        var info = new ShFileInfo();
        // SHGFI_USEFILEATTRIBUTES lets the shell answer from the extension alone, for a file name
        // that need not exist. Sizes up to 16 ask for the small icon and larger ones for the large
        // icon, which is then scaled.
        uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | (size <= 16 ? SHGFI_SMALLICON : 0);
        if (SHGetFileInfo("file" + extension, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf<ShFileInfo>(), flags) == 0 || info.Icon == 0)
            return null;
        try
        {
            using var icon = Icon.FromHandle(info.Icon);
            using var bitmap = icon.ToBitmap();
            // The copy at the requested size does not depend on the icon handle, so it outlives
            // the DestroyIcon call below.
            return new Bitmap(bitmap, size, size);
        }
        finally
        {
            // The icon handle from SHGetFileInfo must be destroyed by the caller; this runs
            // whether or not the copy succeeded.
            DestroyIcon(info.Icon);
        }
    }

    /// <summary>
    /// The field order and the fixed buffers of 260 and 80 characters follow SHFILEINFOW, and the
    /// size passed to SHGetFileInfo is taken from this layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ShFileInfo
    {
        public nint Icon;
        public int IconIndex;
        public uint Attributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string DisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string TypeName;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern nint SHGetFileInfo(string path, uint attributes, ref ShFileInfo info, uint size, uint flags);

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(nint icon);
}
