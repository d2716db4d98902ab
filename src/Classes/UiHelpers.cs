namespace PDFLight.Classes;

// SKELETON (to be replaced)
internal static class Lng
{
    public static string T(string text) => text;
    public static string T(string key, string fallback) => fallback;
    public static void Apply(Control control) { }
    public static string CultureCode => "de";
}

internal static class ToolbarIcons
{
    public static bool FontAvailable => false;
    public static bool MenuIconsEnabled { get; set; } = true;
    public static Bitmap Get(char glyph, Size size, Color color) => throw new NotImplementedException();
    public static Image? MenuIcon(char glyph, Control owner) => null;
    public static void DrawExpander(Graphics g, Rectangle bounds, bool open, Color color, float scale) { }
    public static Font? GlyphFont(int pixels) => null;
}

internal sealed class ViewerStripRenderer(bool dark) : ToolStripProfessionalRenderer
{
    public static Color Foreground => Color.White;
    public static Color Background => Color.Black;
    public static Color FieldBackground => Color.Black;
}

internal static class TextBoxMargins
{
    public static string Placeholder(string text) => text;
    public static void Keep(TextBox box, int pixels) { }
}

internal static class TaskDlg
{
    public static void ErrTaskDlg(nint owner, string text, Exception exception) { }
    public static void MsgTaskDlg(nint owner, string heading, string text, TaskDialogIcon icon) { }
}

internal static class DataProtection
{
    public static byte[]? Protect(byte[] data, byte[] entropy) => null;
    public static byte[]? Unprotect(byte[] data, byte[] entropy) => null;
}

internal static class FileUtil
{
    public static string FormatSize(long bytes) => bytes.ToString();
    public static string UniquePath(string path) => path;
}

internal static class ShellUtil
{
    public static bool IsDangerousFileType(string name) => false;
}

internal static class ShellInfo
{
    public static Image? GetTypeIcon(string extension, int size) => null;
}
