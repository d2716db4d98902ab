using PDFLight.Classes;

namespace PDFLight.Controls;

// SKELETON (to be replaced)
public class SignaturePad : Control
{
    public string EmptyText { get; set; } = "";
    public bool HasContent => false;
    public event EventHandler? ContentChanged;
    public void Clear() => ContentChanged?.Invoke(this, EventArgs.Empty);
    internal void ShowImage(Signature signature) { }
    internal Signature CreateSignature() => throw new NotImplementedException();
}
