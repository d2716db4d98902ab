using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDFLight.Tests;

/// <summary>Settings, stores and caches of the tests go to a temporary home, set before any of them is read.</summary>
internal static class TestEnvironment
{
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "pdflight-tests-" + Guid.NewGuid().ToString("N")[..8]);

    [ModuleInitializer]
    internal static void Initialize()
    {
        Directory.CreateDirectory(Home);
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
        // As Program does before anything else.
        PdfSharp.PdfSharpLicense.SetAgplLicense();
        ui = StartUiThread();
    }

    private static Control ui = null!;

    /// <summary>
    /// One thread for the windows of all tests. Mono posts every awaited continuation of the UI to the
    /// thread that made the first control, so that thread is made here, first, and keeps pumping.
    /// </summary>
    private static Control StartUiThread()
    {
        Control? control = null;
        using var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            control = new Control();
            control.CreateControl();
            ready.Set();
            Application.Run();
        }) { IsBackground = true, Name = "UI" };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return control!;
    }

    /// <summary>Runs a test's window work on the UI thread.</summary>
    public static void OnUiThread(Action body)
    {
        Exception? error = null;
        ui.Invoke(new Action(() =>
        {
            try { body(); }
            catch (Exception ex) { error = ex; }
        }));
        if (error != null)
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
    }

    /// <summary>A new empty folder for one test.</summary>
    public static string Folder()
    {
        string folder = Path.Combine(Home, Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>A PDF of blank A4 pages, written with PDFsharp.</summary>
    public static string BlankPdf(string folder, string name, int pages)
    {
        using var document = new PdfSharp.Pdf.PdfDocument();
        for (int i = 0; i < pages; i++)
            document.AddPage();
        string path = Path.Combine(folder, name);
        document.Save(path);
        return path;
    }

    /// <summary>
    /// Closes the next modal dialog that opens and hands back its texts; with <paramref name="click"/>, by that button,
    /// after its text box gets <paramref name="text"/>.
    /// </summary>
    public static List<string> CloseNextDialog(Form owner, string? click = null, string? text = null)
    {
        var texts = new List<string>();
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            Form? dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f != owner);
            if (dialog == null)
                return;
            timer.Dispose();
            List<Control> controls = AllControls(dialog).ToList();
            texts.AddRange(controls.Select(c => c.Text));
            if (text != null)
                controls.OfType<TextBox>().First().Text = text;
            if (click == null)
                dialog.Close();
            else
                controls.OfType<Button>().First(b => b.Text == click).PerformClick();
        };
        timer.Start();
        return texts;
    }

    private static IEnumerable<Control> AllControls(Control control)
        => new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(AllControls));
}
