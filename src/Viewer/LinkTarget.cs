namespace PDFLight.Viewer;

/// <summary>Extrahiertes Ziel einer PDF-Annotation (interner Link oder URI).</summary>
internal sealed record LinkTarget(int Page, float? TopPt, string? Uri)
{
    /// <summary>
    /// Uri takes precedence over Page; Page is zero-based, so Page 0 reads "Seite 1".
    /// </summary>
    public string Description =>
        Uri is not null ? Uri : $"Seite {Page + 1}";
}
