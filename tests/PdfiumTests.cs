/*
 * Builds small PDFs through PDFium's own API and checks how PdfiumDocument opens, renders, reads
 * text, rotates and saves them, lists attachments, and how RecentThumbnails caches previews.
 * TestPdf.Make does all PDFium work inside PdfiumDocument.RunAsync and blocks until it finishes,
 * so fixtures are complete on disk before a test opens them. Each PdfiumTests instance gets its
 * own folder from TestEnvironment, so file names such as three.pdf never collide between tests.
 */
using System.Runtime.InteropServices;
using PDFLight.Viewer;
using Xunit;
using static PDFLight.Viewer.Pdfium;

namespace PDFLight.Tests;

/// <summary>Makes test PDFs with PDFium itself; call it on the PDFium thread (<see cref="Make"/>).</summary>
internal static class TestPdf
{
    /// <summary>
    /// The handles these entry points return belong to the document that created them, so they are
    /// only called inside Make's RunAsync body or a fill callback it invokes.
    /// </summary>
    private const string Lib = "pdfium";
    [DllImport(Lib)] public static extern nint FPDF_CreateNewDocument();
    [DllImport(Lib)] public static extern nint FPDFPage_New(nint document, int index, double width, double height);
    [DllImport(Lib)] public static extern nint FPDFText_LoadStandardFont(nint document, string font);
    [DllImport(Lib)] public static extern nint FPDFPageObj_CreateTextObj(nint document, nint font, float size);
    [DllImport(Lib)] public static extern bool FPDFText_SetText(nint textObject, [MarshalAs(UnmanagedType.LPWStr)] string text);
    [DllImport(Lib)] public static extern void FPDFPageObj_Transform(nint pageObject, double a, double b, double c, double d, double e, double f);
    [DllImport(Lib)] public static extern nint FPDFPage_CreateAnnot(nint page, int subtype);
    [DllImport(Lib)] public static extern bool FPDFAnnot_SetRect(nint annot, float[] rect); // left, top, right, bottom
    [DllImport(Lib)] public static extern bool FPDFAnnot_SetColor(nint annot, int type, uint r, uint g, uint b, uint a);
    [DllImport(Lib)] public static extern bool FPDFAnnot_AppendAttachmentPoints(nint annot, float[] quad);
    [DllImport(Lib)] public static extern nint FPDFDoc_AddAttachment(nint document, [MarshalAs(UnmanagedType.LPWStr)] string name);
    [DllImport(Lib)] public static extern bool FPDFAttachment_SetFile(nint attachment, nint document, byte[] contents, nuint length);
    [DllImport(Lib)] public static extern uint FPDFAnnot_GetAP(nint annot, int appearanceMode, byte[]? buffer, nuint length);
    [DllImport(Lib)] public static extern bool FPDFAttachment_SetStringValue(nint attachment, string key, [MarshalAs(UnmanagedType.LPWStr)] string value);

    /// <summary>A new PDF at <paramref name="path"/> with a page of text per string, then <paramref name="fill"/>(document, pages).</summary>
    public static void Make(string path, string[] texts, Action<nint, nint[]>? fill = null) => PdfiumDocument.RunAsync(() =>
    {
        nint document = FPDF_CreateNewDocument();
        // One Helvetica font handle is loaded per document and shared by every page's text object.
        nint font = FPDFText_LoadStandardFont(document, "Helvetica");
        var pages = new nint[texts.Length];
        for (int i = 0; i < texts.Length; i++)
        {
            // Pages are 612 by 792 points and are inserted at index i, so page order matches the
            // order of texts.
            pages[i] = FPDFPage_New(document, i, 612, 792);
            nint text = FPDFPageObj_CreateTextObj(document, font, 24);
            FPDFText_SetText(text, texts[i]);
            // A pure translation: the text's origin sits 72 points from the left and 700 up from
            // the bottom edge, near the top of the page.
            FPDFPageObj_Transform(text, 1, 0, 0, 1, 72, 700);
            FPDFPage_InsertObject(pages[i], text);
            // Writes the inserted object into the page's content stream; without it the saved page
            // would carry no visible text.
            FPDFPage_GenerateContent(pages[i]);
        }
        // Runs after the pages have content but before saving, so anything the callback adds to
        // the document is written with it.
        fill?.Invoke(document, pages);
        using (var stream = File.Create(path))
        {
            // PDFium hands over chunks through an unmanaged pointer; each chunk is copied into a
            // managed array before it goes to the stream.
            var write = new FileWrite { Version = 1, Write = (_, data, size) =>
            {
                var bytes = new byte[size];
                Marshal.Copy(data, bytes, 0, (int)size);
                stream.Write(bytes, 0, bytes.Length);
                // Returning 1 tells PDFium the chunk was written; the callback never reports
                // failure.
                return 1;
            } };
            // FPDF_NO_INCREMENTAL writes the whole file instead of appending an update section.
            Assert.True(FPDF_SaveAsCopy(document, ref write, FPDF_NO_INCREMENTAL));
        }
        // Pages are closed before their document, which owns them.
        foreach (nint page in pages)
            FPDF_ClosePage(page);
        FPDF_CloseDocument(document);
    }).GetAwaiter().GetResult();
}

public class PdfiumTests
{
    private readonly string folder = TestEnvironment.Folder();

    private string ThreePages()
    {
        string path = Path.Combine(folder, "three.pdf");
        TestPdf.Make(path, ["Seite eins", "Seite zwei", "Seite drei"]);
        return path;
    }

    [Fact]
    public async Task OpensRendersAndReadsText()
    {
        using PdfiumDocument document = await PdfiumDocument.OpenAsync(ThreePages());
        Assert.Equal(3, document.PageCount);
        Assert.Equal(new SizeF(612, 792), document.PageSize(0));
        using Bitmap image = await document.RenderPageAsync(0, 306, 396);
        Assert.Equal(Color.White.ToArgb(), image.GetPixel(2, 2).ToArgb());
        bool ink = false;
        for (int y = 0; y < image.Height && !ink; y++)
            for (int x = 0; x < image.Width && !ink; x++)
                ink = image.GetPixel(x, y).R < 128;
        Assert.True(ink);
        IReadOnlyList<string> texts = await document.PageTextsAsync();
        Assert.Equal(["Seite eins", "Seite zwei", "Seite drei"], texts.Select(t => t.Trim()));
    }

    [Fact]
    public async Task NonPdfGivesTheReason()
    {
        string path = Path.Combine(folder, "text.pdf");
        File.WriteAllText(path, "kein PDF");
        // A file that is not a PDF surfaces as an IOException whose message is the user-facing
        // German reason.
        var error = await Assert.ThrowsAsync<IOException>(() => PdfiumDocument.OpenAsync(path));
        Assert.Equal("Die Datei ist kein PDF-Dokument oder beschädigt.", error.Message);
    }

    [Fact]
    public async Task RotatedPagesKeepTheirRotationWhenSavedOverTheOpenFile()
    {
        string path = ThreePages();
        using (PdfiumDocument document = await PdfiumDocument.OpenAsync(path))
        {
            // Page indices are zero-based, so the second and third pages turn while the first
            // stays upright.
            await document.RotatePagesAsync([1, 2], 90);
            Assert.True(document.Modified);
            // A quarter turn swaps width and height, so the reported size changes before anything
            // is saved.
            Assert.Equal(new SizeF(792, 612), document.PageSize(1));
            await document.SaveAsync(path);
            Assert.False(document.Modified);
        }
        // Saving over the open file leaves no temporary or backup files behind in the folder.
        Assert.Equal([path], Directory.GetFiles(folder));
        using PdfiumDocument reopened = await PdfiumDocument.OpenAsync(path);
        // Page handles are read on the PDFium thread via RunAsync; PDFium reports rotation in
        // quarter turns, so 1 means 90 degrees.
        int[] rotations = await PdfiumDocument.RunAsync(() => Enumerable.Range(0, 3).Select(i => FPDFPage_GetRotation(reopened.Page(i))).ToArray());
        Assert.Equal([0, 1, 1], rotations);
    }

    [Fact]
    public async Task ListsAttachmentsWithSizeDateAndBytes()
    {
        string path = Path.Combine(folder, "attachments.pdf");
        byte[] data = [1, 2, 3, 4, 5];
        TestPdf.Make(path, ["Anhänge"], (document, _) =>
        {
            nint withFile = TestPdf.FPDFDoc_AddAttachment(document, "daten.txt");
            TestPdf.FPDFAttachment_SetFile(withFile, document, data, (nuint)data.Length);
            // The PDF date string carries a +01'00' offset, which is why the expected entry is
            // built with a one-hour offset and compared in local time.
            TestPdf.FPDFAttachment_SetStringValue(withFile, "ModDate", "D:20240131120000+01'00'");
            TestPdf.FPDFDoc_AddAttachment(document, "leer.bat");
        });
        using PdfiumDocument opened = await PdfiumDocument.OpenAsync(path);
        IReadOnlyList<AttachmentEntry> entries = await opened.AttachmentsAsync();
        Assert.Equal(new AttachmentEntry(0, "daten.txt", 5, new DateTimeOffset(2024, 1, 31, 12, 0, 0, TimeSpan.FromHours(1)).LocalDateTime), entries[0]);
        // The second attachment has a name but no file, which shows as size -1 and no date;
        // entries keep the order they were added in.
        Assert.Equal(new AttachmentEntry(1, "leer.bat", -1, null), entries[1]);
        Assert.Equal(data, await opened.AttachmentDataAsync(0));
    }

    [Fact]
    public async Task ThumbnailIsCachedPerFileVersion()
    {
        var pdf = new FileInfo(ThreePages());
        var text = new FileInfo(Path.Combine(folder, "text.pdf"));
        File.WriteAllText(text.FullName, "kein PDF");
        // Before any thumbnail exists, TryLoad reports that the work is not done.
        Assert.False(RecentThumbnails.TryLoad(pdf).Done);
        using (Bitmap? created = await RecentThumbnails.CreateAsync(pdf, () => true))
            Assert.Equal(new Size(74, 96), created!.Size);
        var (done, image) = RecentThumbnails.TryLoad(pdf);
        using (image)
            Assert.True(done && image!.Size == new Size(74, 96));
        // For a file PDFium cannot open, no image is produced, and TryLoad then reports done with
        // no image, so the failure is remembered instead of retried.
        Assert.Null(await RecentThumbnails.CreateAsync(text, () => true));
        Assert.Equal((true, null), RecentThumbnails.TryLoad(text));
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(TestEnvironment.Home, ".local", "share", "PDFlight", "Thumbnails")));
    }
}
