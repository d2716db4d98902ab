using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace PDFLight.Classes;

/// <summary>
///     A placed signature. Geometry is stored normalized to its own bounding box so that width is
///     1.0. A signature captured as an <b>image</b> instead keeps its PNG bytes and an explicit page width,
///     but exposes the same Aspect so placement is uniform.
/// </summary>
sealed class Signature
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Each array holds x,y pairs, both divided by the width, so x runs 0..1 and y runs 0..Aspect.
    /// </summary>
    public List<float[]> Strokes { get; set; } = [];

    /// <summary>Natural width in PDF points — the default size on the page.</summary>
    public float? WidthPt { get; set; }

    /// <summary>height / width.</summary>
    public float Aspect { get; set; } = 0.35f;

    /// <summary>Pen width as a fraction of the signature's width, for faithful rendering.</summary>
    public float LineWidth { get; set; } = 0.012f;

    /// <summary>Base64-encoded PNG of an image signature; null for a stroke signature.</summary>
    public string? Png { get; set; }

    [JsonIgnore] public bool IsImage => Png != null;

    public static Signature? FromStrokes(IReadOnlyList<IReadOnlyList<PointF>> strokes, float penWidth, float dpi)
    {
        //The bounds include the round pen caps and a margin, so the stamp never clips the last letter.
        var points = strokes.SelectMany(s => s).ToList();
        if (points.Count == 0) return null;
        // The padding is the larger of 1.5 pen widths and 2.5% of the ink's span; a 400 px span
        // with a 3 px pen gives max(4.5, 10) = 10.
        var pad = Math.Max(penWidth * 1.5f, (points.Max(p => p.X) - points.Min(p => p.X)) * 0.025f);
        float minX = points.Min(p => p.X) - pad, minY = points.Min(p => p.Y) - pad, maxX = points.Max(p => p.X) + pad,
            maxY = points.Max(p => p.Y) + pad;
        // The floor of four pen widths keeps a single dot from giving a zero width and dividing by
        // zero below.
        var width = Math.Max(maxX - minX, penWidth * 4);
        // The height floor keeps Aspect above zero for a perfectly flat stroke.
        var aspect = Math.Max(maxY - minY, penWidth) / width;
        // WidthPt stays null outside 1.5–16 cm (about 42.5–453.5 pt); 300 px at 96 dpi gives 225
        // pt.
        return new Signature
        {
            Strokes = strokes.Where(s => s.Count > 0)
                .Select(s => s.SelectMany(p => new[] { (p.X - minX) / width, (p.Y - minY) / width }).ToArray()).ToList(),
            Aspect = aspect,
            LineWidth = penWidth / width,
            //Freehand editors can easily produce an absurd width (or a cut-off one) — guard against those.
            WidthPt = Plausible(width / dpi * 72f)
        };
    }

    public static Signature? FromImage(Bitmap source)
    {
        //Limit the capture to 1200 pixels wide; that is still sharp enough for the stamp on the page.
        var scale = Math.Min(1d, 1200d / Math.Max(1, source.Width));
        // The scale never exceeds 1, so small images are not enlarged; 3000 px wide gives 0.4 and
        // a 1200 px result.
        using var scaled = new Bitmap(Math.Max(1, (int)(source.Width * scale)), Math.Max(1, (int)(source.Height * scale)), PixelFormat.Format32bppArgb);
        using (var graphics = Graphics.FromImage(scaled))
        {
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.DrawImage(source, 0, 0, scaled.Width, scaled.Height);
        }

        //A scan or JPEG usually has no transparency: the background would be stamped across the whole page as
        //an opaque box. Where that is the case, turn the white into transparency, with a plain threshold between
        //“background” and “ink” and a gradual ramp in between, so antialiased strokes keep their edge instead of
        //coming out jagged. Images that already have transparency are left alone (the drawing is already there).
        var bits = scaled.LockBits(new Rectangle(0, 0, scaled.Width, scaled.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
        var pixels = new byte[bits.Stride * bits.Height];
        Marshal.Copy(bits.Scan0, pixels, 0, pixels.Length);
        var transparentCount = 0;
        // Format32bppArgb stores each pixel as B, G, R, A, so offset 3 is alpha.
        for (var i = 3; i < pixels.Length; i += 4)
            if (pixels[i] < 250) transparentCount++;
        // "Mostly opaque" means under 5% of pixels below alpha 250; 1000×300 pixels allows 15000.
        if (transparentCount < pixels.Length / 4 / 20) //Mostly opaque, i.e. a scan or a JPEG.
        {
            for (var i = 0; i < pixels.Length; i += 4)
            {
                var blue = pixels[i];
                var green = pixels[i + 1];
                var red = pixels[i + 2];
                var luma = 0.299 * red + 0.587 * green + 0.114 * blue;
                //235 and lighter is background, 125 and darker is full ink: stroke edges keep an intermediate alpha.
                var alpha = Math.Clamp((235 - luma) / 110d, 0d, 1d);
                //Undo the composite with white to recover the original ink colour.
                byte Ink(byte channel) => alpha <= 0 ? (byte)0 : (byte)Math.Clamp((channel - 255 * (1 - alpha)) / alpha, 0, 255);
                pixels[i] = Ink(blue);
                pixels[i + 1] = Ink(green);
                pixels[i + 2] = Ink(red);
                pixels[i + 3] = (byte)(alpha * 255);
            }
        }

        //Crop to what is actually there — a clipboard capture is often the full screen, mostly empty.
        int w = scaled.Width, h = scaled.Height;
        int minX = w, minY = h, maxX = -1, maxY = -1;
        for (var y = 0; y < scaled.Height; y++)
        {
            for (var x = 0; x < scaled.Width; x++)
            {
                // Pixels below alpha 24 count as empty for the crop.
                if (pixels[y * bits.Stride + x * 4 + 3] < 24) continue;
                minX = Math.Min(minX, x);
                maxX = Math.Max(maxX, x);
                minY = Math.Min(minY, y);
                maxY = Math.Max(maxY, y);
            }
        }
        // The write-back must precede UnlockBits or the edits are lost, and it precedes the early
        // return so the bitmap is always unlocked.
        Marshal.Copy(pixels, 0, bits.Scan0, pixels.Length);
        scaled.UnlockBits(bits);
        // A fully transparent image has no ink and yields no signature.
        if (maxX < minX || maxY < minY) return null;
        // The right and bottom edges are exclusive, so +3 leaves the same 2-pixel margin as −2 on
        // the other side.
        var region = Rectangle.FromLTRB(Math.Max(0, minX - 2), Math.Max(0, minY - 2),
            Math.Min(scaled.Width, maxX + 3), Math.Min(scaled.Height, maxY + 3));
        using var cropped = scaled.Clone(region, PixelFormat.Format32bppArgb);
        using var stream = new MemoryStream();
        cropped.Save(stream, ImageFormat.Png);
        // Images without a usable resolution are treated as 96 dpi.
        var dpi = source.HorizontalResolution > 1 ? source.HorizontalResolution : 96f;
        // Dividing the region width by the scale converts back to source pixels before the dpi
        // conversion.
        return new Signature
        {
            Png = Convert.ToBase64String(stream.ToArray()),
            Aspect = (float)region.Height / region.Width,
            WidthPt = Plausible((float)(region.Width / scale / dpi * 72))
        };
    }

    //Anything far outside this range means the width was computed from a broken capture.
    private static float? Plausible(float widthPt) => widthPt is >= 1.5f * 72f / 2.54f and <= 16 * 72f / 2.54f ? widthPt : null;

    public Bitmap? LoadImage()
    {
        if (Png == null) return null;
        using var stream = new MemoryStream(Convert.FromBase64String(Png));
        using var image = Image.FromStream(stream);
        // GDI+ needs the source stream kept open, so a copy is returned; the caller owns and
        // disposes it.
        return new Bitmap(image);
    }

    /// <summary>
    ///     Draws the signature into <paramref name="bounds" />, keeping the aspect ratio (fit inside,
    ///     centered). When <paramref name="recolor" /> is set — typical for a drawn signature —
    ///     the glyphs are tinted with the ink color, preserving their shape. A stamp keeps its own colors.
    /// </summary>
    public void Draw(Graphics g, RectangleF bounds, Color ink, bool recolor = false)
    {
        if (bounds.Width <= 0 || bounds.Height <= 0) return;
        // The box is filled along whichever side limits; 200×50 with Aspect 0.35 gives width
        // 142.9, centred horizontally.
        var width = Math.Min(bounds.Width, bounds.Height / Aspect);
        var target = new RectangleF(bounds.X + (bounds.Width - width) / 2, bounds.Y + (bounds.Height - width * Aspect) / 2, width, width * Aspect);
        using var bitmap = LoadImage();
        if (bitmap != null)
        {
            // Save and Restore keep the interpolation change from leaking to the caller.
            var state = g.Save();
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            if (recolor)
            {
                //Every pixel takes the ink color; its alpha is amplified by 1.8 (capped at opaque),
                //so faint antialiased edges come out denser.
                using var attrs = new ImageAttributes();
                attrs.SetColorMatrix(new ColorMatrix(
                    [
                        [0f, 0, 0, 0, 0],
                        [0f, 0, 0, 0, 0],
                        [0f, 0, 0, 0, 0],
                        [0f, 0, 0, 1.8f, 0],
                        [ink.R / 255f, ink.G / 255f, ink.B / 255f, 0f, 1f]
                    ]));
                g.DrawImage(bitmap, Rectangle.Round(target), 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, attrs);
            }
            else
            {
                g.DrawImage(bitmap, target);
            }
            g.Restore(state);
            return;
        }

        var backup = g.Save();
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // The pen scales with the drawn width but never goes below one unit.
        using var pen = new Pen(ink, Math.Max(1f, LineWidth * width)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round };
        foreach (var stroke in Strokes)
        {
            var points = Enumerable.Range(0, stroke.Length / 2)
                .Select(i => new PointF(target.X + stroke[2 * i] * width, target.Y + stroke[2 * i + 1] * width)).ToArray();
            // DrawCurve needs two points; a 0.1 segment with round caps renders a lone tap as a
            // dot.
            if (points.Length == 1) g.DrawLine(pen, points[0], new PointF(points[0].X + 0.1f, points[0].Y));
            else if (points.Length > 1)
                g.DrawCurve(pen, points, 0.5f);
        }
        g.Restore(backup);
    }
}
