namespace PDFLight.Viewer;

/// <summary>
/// A form field with its JavaScript actions — the <c>K</c> <i>Keystroke</i>, <c>F</c> <i>Format</i>,
/// <c>V</c> <i>Validate</i> and <c>C</c> <i>Calculate</i> form-field additional actions.
/// </summary>
internal sealed record FormField(string Name, string Label, string Keystroke, string Format, string Validate, string Calculate)
{
    /// <summary>Gets a value indicating whether the field carries any JavaScript annotation at all.</summary>
    public bool HasScript => Keystroke.Length + Format.Length + Validate.Length + Calculate.Length > 0;
}
