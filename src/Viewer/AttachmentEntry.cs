namespace PDFLight.Viewer;

/// <summary>One file attachment of the document as the attachment list shows it.</summary>
/// <param name="Index">The attachment's position in the document.</param>
/// <param name="Name">The attachment's file name.</param>
/// <param name="Size">The attachment's size in bytes; negative when the PDF does not record it.</param>
/// <param name="Modified">The attachment's modification date; or <see langword="null"/> when the PDF does not record it.</param>
public sealed record AttachmentEntry(int Index, string Name, long Size, DateTime? Modified);
