namespace PDFLight.Forms;

// SKELETON (to be replaced)
internal sealed class MainForm(StartOptions options) : Form
{
}

internal sealed record StartOptions(string? Path)
{
    public static StartOptions Parse(string[] args) => new(args.FirstOrDefault());
}
