namespace PDFLight.Viewer;

// SKELETON (to be replaced)
internal sealed partial class PdfiumDocument
{
    public Task<(List<string> DocumentScripts, List<FormField> Fields)> FormScriptsAsync() => throw new NotImplementedException();
    public Task<Dictionary<string, FormFieldState>> FormValuesAsync() => throw new NotImplementedException();
    public Task FormSetValuesAsync(IEnumerable<(string Name, string Value, string Display)> values, bool undoable) => throw new NotImplementedException();
    public Task FormSetPropertiesAsync(IReadOnlyList<(string Name, int Flags, int Display)> properties) => throw new NotImplementedException();
    public Task<bool> FormUndoAsync() => throw new NotImplementedException();
    public Task<IReadOnlyList<FormWidget>> FormWidgetsAsync(int page) => throw new NotImplementedException();
}

/// <summary>One form field's widget on a page, for editing it in place.</summary>
internal sealed record FormWidget(string Name, int Type, RectangleF BoundsPt, string Value, IReadOnlyList<string> Options, bool ReadOnly, string OnValue);

/// <summary>A field's value was committed in the page view.</summary>
internal sealed class FieldCommittedEventArgs(string name, string oldValue, string newValue) : EventArgs
{
    public string Name { get; } = name;
    public string OldValue { get; } = oldValue;
    public string NewValue { get; } = newValue;
}
