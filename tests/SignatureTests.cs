/*
 * Drives the signature pad with synthetic mouse events and checks the resulting Signature, the
 * encrypted SignatureStore, transparency of imported images, and where MainForm places a signature
 * in a saved PDF. Pad exposes the protected mouse handlers so a stroke can be replayed without a
 * window, and Drawn builds a fresh signature the same way for the store test. The placement test
 * reads the saved page back with PDFsharp to read the drawing matrix and with PDFium to check
 * rendered pixels.
 */
using System.Text.Json;
using PDFLight.Classes;
using PDFLight.Controls;
using PDFLight.Forms;
using PDFLight.Viewer;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using Xunit;

namespace PDFLight.Tests;

public class SignatureTests
{
    /// <summary>Raises the pad's mouse handlers as a drag with the left button would.</summary>
    private sealed class Pad : SignaturePad
    {
        /// <summary>
        /// Presses at the first point, moves through the rest and releases at the last; a single
        /// point yields a press and release at the same spot.
        /// </summary>
        public void Stroke(params (int X, int Y)[] points)
        {
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, points[0].X, points[0].Y, 0));
            foreach (var p in points.Skip(1))
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, p.X, p.Y, 0));
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, points[^1].X, points[^1].Y, 0));
        }

        /// <summary>A line of four points, then a dot.</summary>
        public Pad Sign()
        {
            Stroke((40, 100), (120, 40), (200, 110), (340, 60));
            Stroke((60, 120));
            return this;
        }
    }

    private static Signature Drawn()
    {
        using Pad pad = new Pad { Size = new Size(400, 150) }.Sign();
        return pad.CreateSignature();
    }

    [Fact]
    public void DrawingOnThePadGivesAStrokeSignature()
    {
        using var pad = new Pad { Size = new Size(400, 150) };
        int changes = 0;
        pad.ContentChanged += (_, _) => changes++;
        pad.Sign();

        Assert.True(pad.HasContent);
        // ContentChanged fires once per completed stroke here: two strokes, two events.
        Assert.Equal(2, changes);
        Signature signature = pad.CreateSignature();
        Assert.False(signature.IsImage);
        // Strokes are flat x,y pairs: four points give 8 values and the single dot gives 2.
        Assert.Equal([8, 2], signature.Strokes.Select(s => s.Length));
        Assert.NotNull(signature.WidthPt);

        pad.Clear();
        Assert.False(pad.HasContent);
    }

    [Fact]
    public void StoreKeepsTheNewestEncryptedAndMovesAnUnreadableFileAside()
    {
        Assert.StartsWith(TestEnvironment.Home, SignatureStore.FilePath);
        Directory.CreateDirectory(Path.GetDirectoryName(SignatureStore.FilePath)!);
        File.WriteAllText(SignatureStore.FilePath, "damaged");

        // One more signature than the store holds, so the oldest has to be dropped.
        var added = Enumerable.Range(0, SignatureStore.Limit + 1).Select(_ => Drawn()).ToList();
        foreach (Signature signature in added)
            Assert.True(MainForm.StoreSignatures(list => list.Add(signature)));

        // The unreadable file is moved aside under the .unreadable.dat name with its contents
        // unchanged instead of being overwritten.
        Assert.Equal("damaged", File.ReadAllText(Path.ChangeExtension(SignatureStore.FilePath, ".unreadable.dat")));
        // The stored file does not parse as JSON, which shows it is written encrypted.
        Assert.ThrowsAny<JsonException>(() => JsonDocument.Parse(File.ReadAllBytes(SignatureStore.FilePath)));
        List<Signature> stored = SignatureStore.Load();
        // Load returns the newest Limit signatures in the order they were added, without the first
        // one.
        Assert.Equal(added.Skip(1).Select(s => s.Id), stored.Select(s => s.Id));
        Assert.Equal(added[^1].Strokes, stored[^1].Strokes);
    }

    [Fact]
    public void ImportedInkOnWhiteGetsATransparentBackground()
    {
        using var stream = new MemoryStream();
        using (var drawn = new Bitmap(300, 100))
        {
            using (Graphics g = Graphics.FromImage(drawn))
            using (var pen = new Pen(Color.FromArgb(20, 20, 60), 6))
            {
                g.Clear(Color.White);
                g.DrawLine(pen, 30, 70, 270, 30);
            }
            drawn.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
        }
        using var png = new Bitmap(stream);

        Signature signature = Signature.FromImage(png)!;

        using Bitmap image = signature.LoadImage()!;
        Assert.Equal(0, image.GetPixel(0, 0).A);
        Assert.Equal(0, image.GetPixel(image.Width - 1, 0).A);
        // Somewhere along the middle row the line stays nearly opaque and dark blue, so only the
        // white background became transparent.
        Assert.Contains(Enumerable.Range(0, image.Width).Select(x => image.GetPixel(x, image.Height / 2)), c => c.A > 240 && c.B < 100);
    }

    [Fact]
    public void PlacedSignatureIsSavedWhereItWasClicked()
    {
        string folder = TestEnvironment.Folder();
        string source = TestEnvironment.BlankPdf(folder, "a.pdf", 1), target = Path.Combine(folder, "b.pdf");
        // Width 120 points and aspect 0.4 give a height of 48 points for the placed image.
        var signature = new Signature { Strokes = [[0.1f, 0.1f, 0.5f, 0.3f, 0.9f, 0.2f]], Aspect = 0.4f, WidthPt = 120 };

        // Waited for, not awaited: no WinForms context on this thread is pumped.
        using (PdfiumDocument document = PdfiumDocument.OpenAsync(source).GetAwaiter().GetResult())
        {
            // The point is in PDF page units, with y measured up from the bottom.
            MainForm.PlaceSignatureAsync(document, 0, new PointF(300, 200), signature).GetAwaiter().GetResult();
            document.SaveAsync(target).GetAwaiter().GetResult();
        }
        using PdfDocument saved = PdfReader.Open(target, PdfDocumentOpenMode.Import);
        List<COperator> operators = ContentReader.ReadContent(saved.Pages[0]).OfType<COperator>().ToList();
        int draw = operators.FindIndex(o => o.OpCode.Name == "Do");
        // The last cm before the first Do is the matrix that places the image XObject; its
        // operands may be stored as reals or integers.
        double[] matrix = operators.Take(draw).Last(o => o.OpCode.Name == "cm").Operands
            .Select(o => o is CReal r ? r.Value : ((CInteger)o).Value).ToArray();
        // The 120 by 48 image is centred on the click: x is 300 minus 60, which gives 240, and y
        // is 200 minus 24, which gives 176.
        Assert.Equal(new double[] { 120, 0, 0, 48, 240, 176 }, matrix,
            (a, b) => Math.Abs(a - b) < 0.2);
        // Transparent beside the ink: the page stays white at the image's top left corner (240, 224).
        using PdfiumDocument reopened = PdfiumDocument.OpenAsync(target).GetAwaiter().GetResult();
        using Bitmap shown = reopened.RenderPageAsync(0, 595, 842).GetAwaiter().GetResult();
        // The render uses one pixel per point, so page point (243, 221), just inside the image's
        // top left, maps to row 842 minus 221 because bitmap rows count down from the top.
        Assert.Equal(Color.White.ToArgb(), shown.GetPixel(243, 842 - 221).ToArgb());
    }
}
