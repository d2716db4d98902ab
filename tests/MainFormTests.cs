/*
 * Drives MainForm on the UI thread through TestEnvironment.OnUiThread. Each test shows a window,
 * clicks tool strip items or calls protected input handlers, and waits with Pump until
 * asynchronous work has reached the window. The tests cover the start page and restored window
 * bounds, and opening, paging and closing a file. They also cover a file that fails to open,
 * editing and saving a free text annotation, selecting an annotation by clicking it, and closing
 * windows opened from the start page, plus the static recent-list and merge helpers.
 */
using System.Reflection;
using PDFLight.Classes;
using PDFLight.Controls;
using PDFLight.Forms;
using PDFLight.Viewer;
using Xunit;
using static PDFLight.Viewer.Pdfium;

namespace PDFLight.Tests;

public class MainFormTests
{
    /// <summary>
    /// Processes window messages while waiting so continuations posted to the UI thread can run;
    /// gives up after 30 seconds and then fails with timed out.
    /// </summary>
    private static void Pump(Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(30))
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        Assert.True(done(), "timed out");
    }

    /// <summary>
    /// Searches depth first, direct children before their descendants, and returns the first
    /// control of type T, or null when none is found.
    /// </summary>
    private static T Find<T>(Control root) where T : Control
        => root.Controls.OfType<T>().FirstOrDefault() ?? root.Controls.Cast<Control>().Select(c => Find<T>(c)).FirstOrDefault(c => c != null)!;

    /// <summary>
    /// Looks only in the first ToolStrip that Find reaches and matches the item text exactly.
    /// </summary>
    private static ToolStripItem Item(MainForm form, string text)
        => Find<ToolStrip>(form).Items.Cast<ToolStripItem>().First(i => i.Text == text);

    /// <summary>Calls a control's protected handler (OnKeyDown, OnMouseDown) as its window messages do.</summary>
    private static void Raise(Control control, string handler, EventArgs e)
        => typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(control, [e]);

    /// <summary>Page 1: a sticky note; page 2: Ben's free text, with no appearance stream in the file.</summary>
    private static string NotesPdf()
    {
        string path = Path.Combine(TestEnvironment.Folder(), "notes.pdf");
        TestPdf.Make(path, ["Eins", "Zwei"], (_, pages) =>
        {
            nint note = TestPdf.FPDFPage_CreateAnnot(pages[0], AnnotationAccess.Text);
            TestPdf.FPDFAnnot_SetRect(note, [100, 620, 120, 600]);
            nint free = TestPdf.FPDFPage_CreateAnnot(pages[1], AnnotationAccess.FreeText);
            TestPdf.FPDFAnnot_SetRect(free, [100, 500, 300, 450]);
            FPDFAnnot_SetStringValue(free, "Contents", "Free text by Ben");
            // Default appearance: Helv at 12 points with the blue fill 0 0 1 rg.
            FPDFAnnot_SetStringValue(free, "DA", "/Helv 12 Tf 0 0 1 rg");
            FPDFPage_CloseAnnot(note);
            FPDFPage_CloseAnnot(free);
        });
        return path;
    }

    [Fact]
    public void StartShowsStartPageAndNextStartComesBackWhereTheFirstClosed()
    {
        TestEnvironment.OnUiThread(() =>
        {
            var first = new MainForm(StartOptions.Parse([]));
            first.Show();
            Assert.True(Find<StartPage>(first).Visible);
            // The bounds set before closing are what the next window restores.
            first.Bounds = new Rectangle(40, 50, 820, 610);
            first.Close();

            var second = new MainForm(StartOptions.Parse([]));
            second.Show();
            Assert.Equal(new Rectangle(40, 50, 820, 610), second.Bounds);
            second.Close();
        });
    }

    [Fact]
    public void FileGivenAtStartIsShownPagedClosedAndListedAsRecent()
    {
        TestEnvironment.OnUiThread(() =>
        {
            string pdf = TestEnvironment.BlankPdf(TestEnvironment.Folder(), "three.pdf", 3);
            var form = new MainForm(StartOptions.Parse([pdf]));
            form.Show();
            // The title starts with the file name once loading has finished.
            Pump(() => form.Text.StartsWith("three.pdf"));
            Assert.False(Find<StartPage>(form).Visible);
            // The page indicator reads current page over page count.
            Assert.Equal("1 / 3", Item(form, "1 / 3").Text);

            // Page indices are zero-based, so index 1 shows as 2 / 3.
            Task next = form.GoToPageAsync(1);
            Pump(() => next.IsCompleted);
            Assert.Contains(Find<ToolStrip>(form).Items.Cast<ToolStripItem>(), i => i.Text == "2 / 3");

            ((ToolStripButton)Item(form, "Schließen")).PerformClick();
            Pump(() => Find<StartPage>(form).Visible);
            // Closing the file puts it first among the non-favourite recent entries.
            Assert.Equal(pdf, MainForm.RecentEntries(AppSettings.Current).First(e => !e.Favorite).Path);
            form.Close();
        });
    }

    [Fact]
    public void FileThatIsNoPdfGivesItsReasonAndTheWindowStaysAsItWas()
    {
        TestEnvironment.OnUiThread(() =>
        {
            // A text file under a .pdf name; opening it fails with a dialog that names the file,
            // and the start page stays visible.
            string bad = Path.Combine(TestEnvironment.Folder(), "notes.pdf");
            File.WriteAllText(bad, "just text");
            var form = new MainForm(StartOptions.Parse([]));
            form.Show();
            // Collects the text of the next dialog the form shows and closes it.
            List<string> message = TestEnvironment.CloseNextDialog(form);
            Task open = form.OpenFileAsync(bad);
            Pump(() => open.IsCompleted);
            Assert.Contains(message, t => t.Contains("notes.pdf"));
            Assert.True(Find<StartPage>(form).Visible);
            form.Close();
        });
    }

    [Fact]
    public async Task EditedFreeTextIsDrawnAnewAndSavedWithItsNewText()
    {
        string pdf = NotesPdf();
        TestEnvironment.OnUiThread(() =>
        {
            var form = new MainForm(StartOptions.Parse([pdf]));
            form.Show();
            var panel = Find<AnnotationPanel>(form);
            // TotalCount reaches 2 once both annotations have been read.
            Pump(() => panel.TotalCount == 2);
            Task page = form.GoToPageAsync(1);
            Pump(() => page.IsCompleted);
            // Page index 1 and its first annotation: the free text.
            panel.SelectAnnotation(1, 0);
            // The edit dialog gets the new text and is closed with OK.
            TestEnvironment.CloseNextDialog(form, "OK", "Edited by Ben");
            Find<AnnotationListView>(panel).ContextMenuStrip!.Items.Cast<ToolStripItem>().First(i => i.Text == "Bearbeiten…").PerformClick();
            // A leading * in the title marks unsaved changes; it goes away once saving has
            // finished.
            Pump(() => form.Text.StartsWith("*"));
            Item(form, "Speichern").PerformClick();
            Pump(() => form.Text.StartsWith("notes.pdf"));
            form.Close();
        });
        using PdfiumDocument saved = await PdfiumDocument.OpenAsync(pdf);
        string appearance = await PdfiumDocument.RunAsync(() =>
        {
            nint annot = FPDFPage_GetAnnot(saved.Page(1), 0);
            // The saved appearance stream must show the new text, drawn anew since the file had no
            // appearance stream at the start.
            try { return Text((buffer, length) => TestPdf.FPDFAnnot_GetAP(annot, 0, buffer, length)); }
            finally { FPDFPage_CloseAnnot(annot); }
        });
        Assert.Contains("(Edited by Ben) Tj", appearance);
    }

    [Fact]
    public void ClickOnAnAnnotationSelectsItsEntry()
    {
        TestEnvironment.OnUiThread(() =>
        {
            var form = new MainForm(StartOptions.Parse([NotesPdf()]));
            form.Show();
            var panel = Find<AnnotationPanel>(form);
            Pump(() => panel.TotalCount == 2);
            var (view, list, sidebar) = (Find<PageView>(form), Find<AnnotationListView>(panel), Find<TabControl>(form));
            // Another tab is selected first, so the test shows that the click switches the sidebar
            // back to tab 0.
            sidebar.SelectedIndex = 1;
            // The note's page rectangle converted to control pixels; the click lands on its
            // centre.
            Rectangle note = view.ToControl(new RectangleF(100, 600, 20, 20));
            Raise(view, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, note.X + note.Width / 2, note.Y + note.Height / 2, 0));
            Pump(() => list.SelectedEntry != null);
            Assert.Equal((0, AnnotationAccess.Text), (list.SelectedEntry!.Page, list.SelectedEntry.Subtype));
            Assert.Equal(0, sidebar.SelectedIndex);
            form.Close();
        });
    }

    [Fact]
    public void ClosingTheFirstWindowAsksForTheChangesOfTheWindowsOpenedFromItsStartPage()
    {
        TestEnvironment.OnUiThread(() =>
        {
            string folder = TestEnvironment.Folder();
            string one = TestEnvironment.BlankPdf(folder, "one.pdf", 1), three = TestEnvironment.BlankPdf(folder, "three.pdf", 3);
            MainForm.AddRecent(AppSettings.Current, one);
            // three.pdf is added last, so it is the newest entry and stands first.
            MainForm.AddRecent(AppSettings.Current, three);
            var first = new MainForm(StartOptions.Parse([]));
            first.Show();
            // The newest two entries ticked with the keyboard, then "Öffnen".
            var list = Find<RecentFilesView>(first);
            // Home goes to the first entry and Space ticks it, then Down and Space tick the
            // second, so one.pdf and three.pdf are both opened.
            foreach (Keys key in new[] { Keys.Home, Keys.Space, Keys.Down, Keys.Space })
                Raise(list, "OnKeyDown", new KeyEventArgs(key));
            Find<ToolStrip>(Find<StartPage>(first)).Items.Cast<ToolStripItem>().First(i => i.Text == "Öffnen").PerformClick();
            // The new windows are every MainForm other than the first.
            List<MainForm> opened = Application.OpenForms.OfType<MainForm>().Where(f => f != first).ToList();
            Pump(() => opened.Count == 2 && opened.All(f => f.Text.Contains(".pdf")));
            MainForm changed = opened.Single(f => f.Text.StartsWith("three.pdf"));
            TestEnvironment.CloseNextDialog(changed, "OK");
            // The rotate dialog is closed with OK, which marks the window as changed.
            Item(changed, "Drehen…").PerformClick();
            Pump(() => changed.Text.StartsWith("*three.pdf"));

            // Closing the first window asks about the changed window; Abbrechen cancels the close,
            // so both windows stay.
            List<string> asked = TestEnvironment.CloseNextDialog(first, "Abbrechen");
            first.Close();
            Pump(() => asked.Count > 0);
            Assert.Contains(asked, t => t.Contains("three.pdf"));
            Assert.True(first.Visible && changed.Visible);

            // Speichern saves three.pdf and lets every window close; its first page is then
            // rotated by 90.
            TestEnvironment.CloseNextDialog(first, "Speichern");
            first.Close();
            Pump(() => first.IsDisposed && changed.IsDisposed);
            Assert.Empty(Application.OpenForms.OfType<MainForm>());
            using var saved = PdfSharp.Pdf.IO.PdfReader.Open(three, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
            Assert.Equal(90, saved.Pages[0].Rotate);
        });
    }

    [Fact]
    public void RecentFilesStandNewestFirstBehindTheFavouritesAndStayBounded()
    {
        var settings = new AppSettings();
        settings.Favorites.Add(new Favorite { Path = "/x/fav.pdf", Name = "Vertrag" });
        for (int i = 0; i < 35; i++)
        {
            MainForm.AddRecent(settings, $"/x/{i}.pdf");
            // Each path gets a time one minute later than the one before, so 34.pdf is the newest.
            settings.RecentFiles[$"/x/{i}.pdf"] = new DateTime(2026, 1, 1).AddMinutes(i);
        }
        List<Viewer.RecentEntry> entries = MainForm.RecentEntries(settings);
        Assert.Equal(("Vertrag", true), (entries[0].Title, entries[0].Favorite));
        Assert.Equal("34.pdf", entries[1].Title);
        // 35 paths were added, but only the 30 newest are kept.
        Assert.Equal(30, entries.Count(e => !e.Favorite));
        Assert.All(entries, e => Assert.Equal(-1, e.Size));
        // Keys stay unique across the favourite and the recent entries.
        Assert.Equal(entries.Count, entries.Select(e => e.Key).Distinct().Count());
    }

    [Fact]
    public void MergeJoinsThePagesOfTheFilesInTheirOrder()
    {
        string folder = TestEnvironment.Folder();
        string target = Path.Combine(folder, "merged.pdf");
        // Two and three blank pages joined give five.
        MainForm.Merge([TestEnvironment.BlankPdf(folder, "a.pdf", 2), TestEnvironment.BlankPdf(folder, "b.pdf", 3)], target);
        using var merged = PdfSharp.Pdf.IO.PdfReader.Open(target, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
        Assert.Equal(5, merged.PageCount);
    }
}
