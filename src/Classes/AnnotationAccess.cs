using PDFLight.Viewer;

namespace PDFLight.Classes;

// SKELETON (to be replaced)
internal static class AnnotationAccess
{
    public const int Text = 1, FreeText = 3, Line = 4, Square = 5, Circle = 6, Polygon = 7, PolyLine = 8, Highlight = 9,
        Underline = 10, Squiggly = 11, StrikeOut = 12, Stamp = 13, Caret = 14, Ink = 15, FileAttachment = 17, Sound = 18, Redact = 28;
    public static Task<List<AnnotationEntry>> ReadAsync(PdfiumDocument document) => throw new NotImplementedException();
    public static Task SetContentsAsync(PdfiumDocument document, AnnotationEntry entry, string text) => throw new NotImplementedException();
    public static Task DeleteAsync(PdfiumDocument document, AnnotationEntry entry) => throw new NotImplementedException();
    public static Task DeleteAllAsync(PdfiumDocument document) => throw new NotImplementedException();
}
