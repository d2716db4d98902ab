using PDFLight.Classes;
using PDFLight.Controls;
using PDFLight.Forms;
using Xunit;

namespace PDFLight.Tests;

public class MainFormTests
{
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

    private static T Find<T>(Control root) where T : Control
        => root.Controls.OfType<T>().FirstOrDefault() ?? root.Controls.Cast<Control>().Select(c => Find<T>(c)).First(c => c != null);

    private static ToolStripItem Item(MainForm form, string text)
        => Find<ToolStrip>(form).Items.Cast<ToolStripItem>().First(i => i.Text == text);

    [Fact]
    public void StartShowsStartPageAndNextStartComesBackWhereTheFirstClosed()
    {
        TestEnvironment.OnUiThread(() =>
        {
            var first = new MainForm(StartOptions.Parse([]));
            first.Show();
            Assert.True(Find<StartPage>(first).Visible);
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
            Pump(() => form.Text.StartsWith("three.pdf"));
            Assert.False(Find<StartPage>(form).Visible);
            Assert.Equal("1 / 3", Item(form, "1 / 3").Text);

            Task next = form.GoToPageAsync(1);
            Pump(() => next.IsCompleted);
            Assert.Contains(Find<ToolStrip>(form).Items.Cast<ToolStripItem>(), i => i.Text == "2 / 3");

            ((ToolStripButton)Item(form, "Schließen")).PerformClick();
            Pump(() => Find<StartPage>(form).Visible);
            Assert.Equal(pdf, MainForm.RecentEntries(AppSettings.Current).First(e => !e.Favorite).Path);
            form.Close();
        });
    }

    [Fact]
    public void FileThatIsNoPdfGivesItsReasonAndTheWindowStaysAsItWas()
    {
        TestEnvironment.OnUiThread(() =>
        {
            string bad = Path.Combine(TestEnvironment.Folder(), "notes.pdf");
            File.WriteAllText(bad, "just text");
            var form = new MainForm(StartOptions.Parse([]));
            form.Show();
            List<string> message = TestEnvironment.CloseNextDialog(form);
            Task open = form.OpenFileAsync(bad);
            Pump(() => open.IsCompleted);
            Assert.Contains(message, t => t.Contains("notes.pdf"));
            Assert.True(Find<StartPage>(form).Visible);
            form.Close();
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
            settings.RecentFiles[$"/x/{i}.pdf"] = new DateTime(2026, 1, 1).AddMinutes(i);
        }
        List<Viewer.RecentEntry> entries = MainForm.RecentEntries(settings);
        Assert.Equal(("Vertrag", true), (entries[0].Title, entries[0].Favorite));
        Assert.Equal("34.pdf", entries[1].Title);
        Assert.Equal(30, entries.Count(e => !e.Favorite));
        Assert.All(entries, e => Assert.Equal(-1, e.Size));
        Assert.Equal(entries.Count, entries.Select(e => e.Key).Distinct().Count());
    }

    [Fact]
    public void MergeJoinsThePagesOfTheFilesInTheirOrder()
    {
        string folder = TestEnvironment.Folder();
        string target = Path.Combine(folder, "merged.pdf");
        MainForm.Merge([TestEnvironment.BlankPdf(folder, "a.pdf", 2), TestEnvironment.BlankPdf(folder, "b.pdf", 3)], target);
        using var merged = PdfSharp.Pdf.IO.PdfReader.Open(target, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
        Assert.Equal(5, merged.PageCount);
    }
}
