namespace PDFLight.Viewer;

/// <summary>
/// The values a script may read or write for one field.
/// </summary>
internal sealed record FormFieldState(
    string Name,
    string Value,
    int Type,
    int Flags,
    int Display,
    bool Shared,
    System.Collections.Generic.IReadOnlyList<string> Options);
