/*
 * Builds a two-page PDF with a text note, a link and a highlight before each test. It then checks
 * through AnnotationAccess that reading lists only the note and the highlight, and that deleting
 * all of them leaves the link. It also checks that an edited text and a deletion are still there
 * after saving and reopening.
 */
using PDFLight.Classes;
using PDFLight.Viewer;
using Xunit;
using static PDFLight.Viewer.Pdfium;

namespace PDFLight.Tests;

public class AnnotationTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the constructor writes this file again every
    /// time, which matters because the second test saves over it.
    /// </summary>
    private readonly string path = Path.Combine(TestEnvironment.Folder(), "notes.pdf");

    /// <summary>Page 1: Anna's note (no colour) and a link; page 2: Ben's green highlight over "Wichtig".</summary>
    public AnnotationTests() => TestPdf.Make(path, ["Notizen", "Wichtig ist das"], (_, pages) =>
    {
        nint note = TestPdf.FPDFPage_CreateAnnot(pages[0], AnnotationAccess.Text);
        // Given as left, top, right, bottom; the entry reports it as left 100, bottom 600 and size
        // 120-100 by 620-600, the 20 by 20 rectangle the first test expects.
        TestPdf.FPDFAnnot_SetRect(note, [100, 620, 120, 600]);
        FPDFAnnot_SetStringValue(note, "T", "Anna");
        FPDFAnnot_SetStringValue(note, "Contents", "Erste Notiz");
        // PDF date form with a Z suffix; the entry turns it into a UTC time converted to local
        // time.
        FPDFAnnot_SetStringValue(note, "M", "D:20240102030405Z");
        // Subtype 2 is the kind ReadAsync leaves out and DeleteAllAsync keeps, so one annotation
        // still counts on the first page afterwards.
        nint link = TestPdf.FPDFPage_CreateAnnot(pages[0], 2);
        TestPdf.FPDFAnnot_SetRect(link, [72, 720, 150, 690]);
        nint highlight = TestPdf.FPDFPage_CreateAnnot(pages[1], AnnotationAccess.Highlight);
        TestPdf.FPDFAnnot_SetRect(highlight, [70, 725, 152, 695]);
        // Four corner points covering the rectangle; the entry's Excerpt is the word the test
        // expects under them.
        TestPdf.FPDFAnnot_AppendAttachmentPoints(highlight, [70, 725, 152, 725, 70, 695, 152, 695]);
        FPDFAnnot_SetStringValue(highlight, "T", "Ben");
        TestPdf.FPDFAnnot_SetColor(highlight, 0, 0, 255, 0, 255);
        foreach (nint annot in new[] { note, link, highlight })
            FPDFPage_CloseAnnot(annot);
    });

    [Fact]
    public async Task ReadsTheListedKindsAndDeleteAllKeepsLinks()
    {
        using PdfiumDocument document = await PdfiumDocument.OpenAsync(path);
        List<AnnotationEntry> entries = await AnnotationAccess.ReadAsync(document);
        Assert.Equal(2, entries.Count);
        Assert.Equal(new AnnotationEntry(0, 0, AnnotationAccess.Text, "Anna", new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc).ToLocalTime(),
            "Erste Notiz", "", null, new RectangleF(100, 600, 20, 20)), entries[0]);
        // The highlight's colour comes from the appearance stream PDFium made for it on loading the page.
        Assert.Equal((1, AnnotationAccess.Highlight, "Ben", "Wichtig", (DateTime?)null, (Color?)Color.FromArgb(0, 255, 0)),
            (entries[1].Page, entries[1].Subtype, entries[1].Author, entries[1].Excerpt, entries[1].Modified, entries[1].Color));

        await AnnotationAccess.DeleteAllAsync(document);
        Assert.True(document.Modified);
        Assert.Empty(await AnnotationAccess.ReadAsync(document));
        Assert.Equal(1, await PdfiumDocument.RunAsync(() => FPDFPage_GetAnnotCount(document.Page(0))));
    }

    [Fact]
    public async Task EditedTextAndDeletionSurviveSaving()
    {
        // The block disposes the document before the same path is opened again, because SaveAsync
        // wrote over the file it was read from.
        using (PdfiumDocument document = await PdfiumDocument.OpenAsync(path))
        {
            List<AnnotationEntry> entries = await AnnotationAccess.ReadAsync(document);
            await AnnotationAccess.SetContentsAsync(document, entries[0], "Geänderte Notiz");
            await AnnotationAccess.DeleteAsync(document, entries[1]);
            await document.SaveAsync(path);
        }
        using PdfiumDocument reopened = await PdfiumDocument.OpenAsync(path);
        AnnotationEntry note = Assert.Single(await AnnotationAccess.ReadAsync(reopened));
        Assert.Equal("Geänderte Notiz", note.Contents);
        // The edit stamps a modification time, so the reloaded value must lie between a minute ago
        // and one second ahead.
        Assert.InRange(note.Modified!.Value, DateTime.Now.AddMinutes(-1), DateTime.Now.AddSeconds(1));
    }
}
