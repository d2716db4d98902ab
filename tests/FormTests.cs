/*
 * Tests the form script path. A hand-written AcroForm PDF with a sum field, a number format and a
 * validation script is opened in PdfiumDocument, and values are committed the way MainForm commits
 * them. FormScriptRunner then runs the calculate, format and validate scripts, refuses bad input,
 * and supports undo and saving. Other tests call ScriptClient.RunAsync directly with single
 * scripts to check number keystroke and format helpers and field objects, and that an endless or
 * failing script ends as Failed.
 */
using System.Diagnostics;
using System.Text;
using PDFLight.Classes;
using PDFLight.Viewer;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace PDFLight.Tests;

public class FormTests
{
    //An AcroForm written as text: Summe = a + b with two decimals, Menge refuses negatives through a document-level function.
    private static string FormPdf()
    {
        // Escapes parentheses because the script sits inside a PDF literal string, which
        // parentheses delimit.
        static string Js(string s) => "<< /S /JavaScript /JS (" + s.Replace("(", "\\(").Replace(")", "\\)") + ") >>";
        // A text widget 180 wide and 24 high starting at y, placed on page object 3; more appends
        // extra entries such as actions.
        static string Field(string name, int y, string more = "")
            => $"<< /Type /Annot /Subtype /Widget /FT /Tx /T ({name}) /Rect [20 {y} 200 {y + 24}] /P 3 0 R /F 4 /DA (/Helv 12 Tf 0 g) {more}>>";
        // Objects are numbered by position from 1: catalog, page tree, page, font, then a, b,
        // Summe and Menge as 5 to 8, and object 9, the named script defining nonNegative. /CO
        // lists Summe as the only field to calculate, and Menge's /TU text is the label a refusal
        // reports.
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R /AcroForm << /Fields [5 0 R 6 0 R 7 0 R 8 0 R] /DA (/Helv 12 Tf 0 g) /DR << /Font << /Helv 4 0 R >> >> /CO [7 0 R] >> /Names << /JavaScript << /Names [(init) 9 0 R] >> >> >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 300] /Annots [5 0 R 6 0 R 7 0 R 8 0 R] >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            Field("a", 240), Field("b", 200),
            Field("Summe", 160, "/Ff 1 /AA << /C " + Js("AFSimple_Calculate(\"SUM\", [\"a\", \"b\"]);") + " /F " + Js("AFNumber_Format(2, 0, 0, 0, \"\", true);") + " >> "),
            Field("Menge", 120, "/TU (Menge in Stück) /AA << /V " + Js("if (!nonNegative(event.value)) { app.alert(\"Keine negativen Werte\"); event.rc = false; }") + " >> "),
            Js("function nonNegative(v) { return !(Number(v) < 0); }"),
        ];
        var pdf = new StringBuilder("%PDF-1.7\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            // Offset of each object, taken before it is written, for the cross-reference table.
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        // Entry 0 heads the free list; each further entry is a 10-digit offset with generation
        // 00000, in object order.
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
        // startxref gives the offset where the xref keyword begins.
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        var path = Path.Combine(TestEnvironment.Folder(), "form.pdf");
        // Code page 1252 stores each char in one byte, the ü of Stück included, so the char counts
        // used as offsets equal the file's byte offsets.
        File.WriteAllText(path, pdf.ToString(), Encoding.GetEncoding(1252));
        return path;
    }

    //What MainForm does on a commit.
    private static async Task<FormScriptOutcome> Commit(PdfiumDocument document, FormScriptRunner runner, string name, string value)
    {
        // The value before the commit is read first, since the commit event carries both the old
        // and the new value.
        var old = (await document.FormValuesAsync())[name].Value;
        await document.FormSetValuesAsync([(name, value, value)], undoable: true);
        return await runner.HandleCommitAsync(new FieldCommittedEventArgs(name, old, value));
    }

    [Fact]
    public async Task CommitsCalculateFormatRefuseAndSave()
    {
        var path = FormPdf();
        var saved = Path.ChangeExtension(path, ".saved.pdf");
        using (var document = await PdfiumDocument.OpenAsync(path))
        {
            var runner = new FormScriptRunner(document);
            await Commit(document, runner, "a", "2");
            await Commit(document, runner, "b", "3");
            // -4 fails nonNegative, so the runner reports Menge's label, the refused value and the
            // alert text, and the field stays empty.
            var refused = await Commit(document, runner, "Menge", "-4");
            Assert.Equal(("Menge in Stück", "-4", "Keine negativen Werte"), (refused.RejectedLabel, refused.RejectedValue, refused.Alert));
            Assert.Equal("", (await document.FormValuesAsync())["Menge"].Value);
            Assert.True(document.Modified);
            await document.SaveAsync(saved);
        }
        using (var reopened = await PdfiumDocument.OpenAsync(saved))
        {
            var values = await reopened.FormValuesAsync();
            // Summe is a + b = 2 + 3 = 5 after reopening, and the refused -4 was not kept.
            Assert.Equal(["2", "3", "5", ""], new[] { "a", "b", "Summe", "Menge" }.Select(n => values[n].Value));
        }
        //The file keeps the value 5, the page shows 5.00.
        using var pdf = PdfReader.Open(saved, PdfDocumentOpenMode.Import);
        var fields = pdf.AcroForm!.Elements.GetArray("/Fields")!;
        var summe = Enumerable.Range(0, fields.Elements.Count).Select(fields.Elements.GetDictionary).First(f => f!.Elements.GetString("/T") == "Summe")!;
        // The normal appearance stream draws the formatted text, so it holds 5.00 while the stored
        // value stays 5.
        var shown = summe.Elements.GetDictionary("/AP")!.Elements.GetDictionary("/N")!.Stream.UnfilteredValue;
        Assert.Contains("(5.00) Tj", Encoding.ASCII.GetString(shown));
    }

    [Fact]
    public async Task UndoTakesBackCommitAndCalculatesAgain()
    {
        using var document = await PdfiumDocument.OpenAsync(FormPdf());
        var runner = new FormScriptRunner(document);
        await Commit(document, runner, "a", "2");
        await Commit(document, runner, "b", "3");
        //A refused commit leaves no step to undo.
        await Commit(document, runner, "Menge", "-4");
        Assert.True(await document.FormUndoAsync());
        await runner.HandleCommitAsync(new FieldCommittedEventArgs("", "", ""));
        var values = await document.FormValuesAsync();
        Assert.Equal(("2", "", "2"), (values["a"].Value, values["b"].Value, values["Summe"].Value));
    }

    /// <summary>
    /// Runs one script as if field x were being edited, with the given value and the de locale;
    /// fields lists the other fields the script can reach with getField.
    /// </summary>
    private static Task<ScriptResult> Run(string script, string value, bool willCommit = true, params FormFieldState[] fields)
        => ScriptClient.RunAsync(new ScriptRequest([], fields, "x", script, value, willCommit, "de"));

    private static FormFieldState Field(string name, string value) => new(name, value, 6, 0, 0, false, []);

    [Fact]
    public async Task KeystrokeRefusesNonNumberAndNormalisesNumber()
    {
        var refused = await Run("AFNumber_Keystroke(2, 2, 0, 0, ' €', false);", "zwei");
        Assert.False(refused.Failed);
        Assert.False(refused.Rc);
        // The alert names the field, shown as [ x ].
        Assert.Contains("[ x ]", Assert.Single(refused.Alerts));
        // Dot grouping, a decimal comma and the currency suffix are accepted and normalised to a
        // plain number: 1.234,5 € gives 1234.5.
        var taken = await Run("AFNumber_Keystroke(2, 2, 0, 0, ' €', false);", "1.234,5 €");
        Assert.True(taken.Rc);
        Assert.Equal("1234.5", taken.Value);
    }

    [Fact]
    public async Task FormatAndFieldObjects()
    {
        // -1234.5 with two decimals becomes 1.234,50 €, set in parentheses because it is negative.
        var formatted = await Run("AFNumber_Format(2, 2, 2, 0, ' €', false);", "-1234.5", false);
        Assert.Equal("(1.234,50 €)", formatted.Value);
        // y holds 41 and the script adds 1, giving a write of 42; the display and required changes
        // come back as Properties entries in the order they were set.
        var result = await Run("""
            var f = this.getField("y"); f.value = f.value + 1; f.display = display.hidden; event.target.required = true;
            """, "", true, Field("x", ""), Field("y", "41"));
        Assert.Equal([("y", "42")], result.Writes);
        Assert.Equal([("y", 0, 1), ("x", 2, 0)], result.Properties);
    }

    [Fact]
    public async Task EndlessOrBrokenScriptFails()
    {
        var watch = Stopwatch.StartNew();
        // The endless loop must be stopped and reported as Failed within five seconds.
        Assert.True((await Run("while (true) {}", "")).Failed);
        Assert.InRange(watch.Elapsed.TotalSeconds, 0, 5);
        // Writing to a field that does not exist also ends as Failed instead of throwing.
        Assert.True((await Run("this.getField('missing').value = 1;", "")).Failed);
    }
}
