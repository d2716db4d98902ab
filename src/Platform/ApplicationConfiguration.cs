namespace PDFLight;

/// <summary>What the Windows Forms generator writes on .NET: visual styles and text rendering, set before the first window.</summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
