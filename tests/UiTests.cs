/*
 * Checks the language switch across a panel's visible texts, and the culture-aware size
 * formatting, unique path numbering and dangerous-extension rules of FileUtil and ShellUtil. Texts
 * and ItemTexts walk a control tree, tool strip items, drop-downs and context menus to collect
 * every string a user could see. Tests that change the language or the current culture restore
 * them in finally, because these settings are shared by all tests.
 */
using System.Globalization;
using PDFLight.Classes;
using PDFLight.Controls;
using Xunit;

namespace PDFLight.Tests;

public class UiTests
{
    /// <summary>Every text of the tree: controls, tool strip items with their drop-downs, context menus, placeholders.</summary>
    private static List<string> Texts(Control control)
    {
        List<string> texts = [control.Text];
        if (control is TextBox box)
            texts.Add(box.PlaceholderText);
        // Only tool strips contribute items; the context menu is itself a ToolStrip, so the
        // recursive call collects its items too.
        IEnumerable<ToolStripItem> items = control is ToolStrip strip ? strip.Items.Cast<ToolStripItem>() : [];
        if (control.ContextMenuStrip is { } menu)
            texts.AddRange(Texts(menu));
        foreach (var item in items)
            texts.AddRange(ItemTexts(item));
        foreach (Control child in control.Controls)
            texts.AddRange(Texts(child));
        return texts;
    }

    private static IEnumerable<string> ItemTexts(ToolStripItem item)
    {
        yield return item.Text;
        yield return item.ToolTipText;
        if (item is ToolStripMenuItem { ShortcutKeyDisplayString: { } keys })
            yield return keys;
        if (item is ToolStripDropDownItem dropDown)
            foreach (var child in dropDown.DropDownItems.Cast<ToolStripItem>().SelectMany(ItemTexts))
                yield return child;
    }

    [Fact]
    public void LanguageSettingTranslatesPanelsAndTexts()
    {
        var settings = AppSettings.Current;
        string saved = settings.Language;
        try
        {
            settings.Language = "en";
            // Setting the language switches Lng's culture right away.
            Assert.Equal("en", Lng.CultureCode);
            using (var panel = new AnnotationPanel())
            {
                var texts = Texts(panel);
                // Strip button tool tip, a drop-down's item, a context menu item with its shortcut text, the placeholder.
                Assert.Contains("Search annotations", texts);
                Assert.Contains("By page", texts);
                Assert.Contains("Edit…", texts);
                Assert.Contains("Del", texts);
                Assert.Contains("Text or author", texts);
                Assert.DoesNotContain("Nach Seite", texts);
            }
            Assert.Equal("{0} attachments", Lng.T("{0} Anhänge"));
            Assert.StartsWith("Location: {0}", Lng.T("Unterschrift.Speicherort", "Speicherort: {0}"));
            // A source string without a translation comes back unchanged.
            Assert.Equal("Kein Eintrag", Lng.T("Kein Eintrag"));

            // A new panel is built after the switch, so the test only needs the language it is
            // constructed under.
            settings.Language = "de";
            using (var panel = new AnnotationPanel())
            {
                var texts = Texts(panel);
                Assert.Contains("Nach Seite", texts);
                Assert.Contains("Entf", texts);
                Assert.DoesNotContain("By page", texts);
            }
            // Under German, the keyed lookup returns the German text supplied as the fallback.
            Assert.Equal("Speicherort: {0}", Lng.T("Unterschrift.Speicherort", "Speicherort: {0}"));
        }
        finally
        {
            settings.Language = saved;
        }
    }

    [Fact]
    public void FormatSizeUsesUnitsAndCulture()
    {
        var saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal("0 B", FileUtil.FormatSize(0));
            Assert.Equal("999 B", FileUtil.FormatSize(999));
            // Units step by 1024 with up to two decimals and a comma in de-DE: 1000 divided by
            // 1024 is about 0.977, shown as 0,98 KB.
            Assert.Equal("0,98 KB", FileUtil.FormatSize(1000));
            Assert.Equal("1,5 KB", FileUtil.FormatSize(1536));
            Assert.Equal("999,99 MB", FileUtil.FormatSize((long)(999.99 * 1024 * 1024)));
            // 1048575 bytes is 1023.999 KB, which rounds up to a whole MB instead of showing 1024
            // KB.
            Assert.Equal("1 MB", FileUtil.FormatSize(1024 * 1024 - 1));
            // GB is the largest unit: 2 TiB stays 2048 GB, written with the German thousands
            // separator.
            Assert.Equal("2.048 GB", FileUtil.FormatSize(2L << 40));
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }

    [Fact]
    public void UniquePathCountsUpWhileTaken()
    {
        string folder = TestEnvironment.Folder(), path = Path.Combine(folder, "a.pdf");
        Assert.Equal(path, FileUtil.UniquePath(path));
        File.WriteAllText(path, "");
        Directory.CreateDirectory(Path.Combine(folder, "a (2).pdf"));
        // A directory counts as taken just like a file, so numbering skips (2) and returns (3).
        Assert.Equal(Path.Combine(folder, "a (3).pdf"), FileUtil.UniquePath(path));
    }

    [Theory]
    [InlineData("setup.EXE", true)]
    [InlineData("invoice.pdf.js", true)]
    [InlineData("trick.exe. .", true)]
    [InlineData("install.sh", true)]
    [InlineData("link.lnk", true)]
    [InlineData("report.pdf", false)]
    [InlineData("README", false)]
    [InlineData("folder.exe/file", false)]
    public void DangerousFileTypesByExtension(string name, bool dangerous)
        => Assert.Equal(dangerous, ShellUtil.IsDangerousFileType(name));
}
