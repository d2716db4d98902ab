using PDFLight.Viewer;
using static PDFLight.Viewer.Pdfium;

namespace PDFLight.Classes;

/// <summary>
/// Reads and changes a document's annotations through PDFium (links, popups and form widgets left out).
/// PDFium has no object numbers: an annotation's number is its index on its page, stable until the document changes.
/// </summary>
internal static class AnnotationAccess
{
    public const int Text = 1, FreeText = 3, Line = 4, Square = 5, Circle = 6, Polygon = 7, PolyLine = 8, Highlight = 9,
        Underline = 10, Squiggly = 11, StrikeOut = 12, Stamp = 13, Caret = 14, Ink = 15, FileAttachment = 17, Sound = 18, Redact = 28;

    private const int Link = 2, Popup = 16, Widget = 20;

    private static bool Listed(int subtype) => subtype is > 0 and not (Link or Popup or Widget);

    /// <summary>The listed annotations of every page, in page and index order.</summary>
    public static Task<List<AnnotationEntry>> ReadAsync(PdfiumDocument document) => PdfiumDocument.RunAsync(() =>
    {
        var entries = new List<AnnotationEntry>();
        for (int page = 0; page < document.PageCount; page++)
        {
            nint handle = document.Page(page);
            for (int index = 0; index < FPDFPage_GetAnnotCount(handle); index++)
            {
                nint annot = FPDFPage_GetAnnot(handle, index);
                try
                {
                    int subtype = FPDFAnnot_GetSubtype(annot);
                    if (Listed(subtype))
                        entries.Add(Read(document, page, index, subtype, annot));
                }
                finally
                {
                    FPDFPage_CloseAnnot(annot);
                }
            }
        }
        return entries;
    });

    private static AnnotationEntry Read(PdfiumDocument document, int page, int index, int subtype, nint annot)
    {
        string Value(string key) => Pdfium.Text((buffer, length) => FPDFAnnot_GetStringValue(annot, key, buffer, length));
        Color? color = !FPDFAnnot_HasKey(annot, "C") ? null
            : FPDFAnnot_GetColor(annot, 0, out uint r, out uint g, out uint b, out _) ? Color.FromArgb((int)r, (int)g, (int)b) : AppearanceColor(annot);
        var rect = new float[4]; // left, top, right, bottom
        FPDFAnnot_GetRect(annot, rect);
        var quads = new List<float[]>();
        for (nuint i = 0; i < FPDFAnnot_CountAttachmentPoints(annot); i++)
        {
            var quad = new float[8];
            if (FPDFAnnot_GetAttachmentPoints(annot, i, quad))
                quads.Add(quad);
        }
        string excerpt = quads.Count == 0 ? "" : document.WithText(page, text => string.Join(" ", quads.Select(q =>
        {
            float[] xs = [q[0], q[2], q[4], q[6]], ys = [q[1], q[3], q[5], q[7]];
            double left = xs.Min(), top = ys.Max(), right = xs.Max(), bottom = ys.Min();
            int length = FPDFText_GetBoundedText(text, left, top, right, bottom, null, 0);
            var buffer = new byte[(length + 1) * 2];
            length = FPDFText_GetBoundedText(text, left, top, right, bottom, buffer, length);
            return System.Text.Encoding.Unicode.GetString(buffer, 0, Math.Max(0, length) * 2).TrimEnd('\0').Trim();
        })));
        return new AnnotationEntry(page, index, subtype, Value("T"), PdfiumDocument.ParseDate(Value("M")), Value("Contents"), excerpt,
            color, RectangleF.FromLTRB(Math.Min(rect[0], rect[2]), Math.Min(rect[1], rect[3]), Math.Max(rect[0], rect[2]), Math.Max(rect[1], rect[3])));
    }

    /// <summary>
    /// The colour of the first path drawn by the annotation's appearance stream (its fill, else its stroke):
    /// PDFium gives /C only while an annotation has no appearance stream.
    /// </summary>
    private static Color? AppearanceColor(nint annot)
    {
        for (int i = 0; i < FPDFAnnot_GetObjectCount(annot); i++)
        {
            nint path = FPDFAnnot_GetObject(annot, i);
            if (FPDFPageObj_GetType(path) == 2 && FPDFPath_GetDrawMode(path, out int fill, out bool stroke) && (fill != 0 || stroke)
                && (fill != 0 ? FPDFPageObj_GetFillColor(path, out uint r, out uint g, out uint b, out _) : FPDFPageObj_GetStrokeColor(path, out r, out g, out b, out _)))
                return Color.FromArgb((int)r, (int)g, (int)b);
        }
        return null;
    }

    /// <summary>
    /// Writes the annotation's text (/Contents) and its modification date (/M). A free text loses its appearance
    /// (all modes), which PDFium makes anew from /Contents when the page is drawn next.
    /// </summary>
    public static Task SetContentsAsync(PdfiumDocument document, AnnotationEntry entry, string text) => PdfiumDocument.RunAsync(() =>
    {
        nint annot = FPDFPage_GetAnnot(document.Page(entry.Page), entry.Number);
        if (annot == 0)
            throw new InvalidOperationException(Lng.T("Die Anmerkung wurde nicht gefunden."));
        FPDFAnnot_SetStringValue(annot, "Contents", text);
        FPDFAnnot_SetStringValue(annot, "M", PdfiumDocument.FormatDate(DateTimeOffset.Now));
        if (entry.Subtype == FreeText)
            FPDFAnnot_SetAP(annot, 0, null);
        FPDFPage_CloseAnnot(annot);
        document.MarkModified();
    });

    public static Task DeleteAsync(PdfiumDocument document, AnnotationEntry entry) =>
        PdfiumDocument.RunAsync(() => Remove(document, entry.Page, _ => true, entry.Number));

    /// <summary>Removes every annotation of the listed kinds.</summary>
    public static Task DeleteAllAsync(PdfiumDocument document) => PdfiumDocument.RunAsync(() =>
    {
        for (int page = 0; page < document.PageCount; page++)
            Remove(document, page, Listed, Enumerable.Range(0, FPDFPage_GetAnnotCount(document.Page(page))).ToArray());
    });

    /// <summary>Removes the page's annotations at <paramref name="indexes"/> whose subtype passes <paramref name="remove"/>, with their popups.</summary>
    private static void Remove(PdfiumDocument document, int page, Func<int, bool> remove, params int[] indexes)
    {
        nint handle = document.Page(page);
        var gone = new SortedSet<int>();
        foreach (int index in indexes)
        {
            nint annot = FPDFPage_GetAnnot(handle, index);
            if (annot == 0 || !remove(FPDFAnnot_GetSubtype(annot)))
            {
                FPDFPage_CloseAnnot(annot);
                continue;
            }
            gone.Add(index);
            nint popup = FPDFAnnot_GetLinkedAnnot(annot, "Popup");
            if (popup != 0)
            {
                gone.Add(FPDFPage_GetAnnotIndex(handle, popup));
                FPDFPage_CloseAnnot(popup);
            }
            FPDFPage_CloseAnnot(annot);
        }
        foreach (int index in gone.Reverse().Where(i => i >= 0))
            FPDFPage_RemoveAnnot(handle, index);
        if (gone.Count > 0)
            document.MarkModified();
    }
}
