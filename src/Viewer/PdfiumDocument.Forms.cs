using PdfSharp.Pdf.IO;
using static PDFLight.Viewer.Pdfium;

namespace PDFLight.Viewer;

/// <summary>The form fields: their scripts, values, shown texts and properties, and undo.</summary>
internal sealed partial class PdfiumDocument
{
    //Each undoable batch: the values and shown texts it replaced, with the writes that followed it.
    private readonly Stack<Dictionary<string, (string Value, string Display)>> formUndo = new();
    //The shown text of each field whose text differs from its value.
    private readonly Dictionary<string, string> formShown = new();

    public async Task<(List<string> DocumentScripts, List<FormField> Fields)> FormScriptsAsync()
    {
        var (scripts, fields) = await RunAsync(() =>
        {
            var scripts = new List<string>();
            for (var i = 0; i < FPDFDoc_GetJavaScriptActionCount(DocumentHandle); i++)
            {
                var action = FPDFDoc_GetJavaScriptAction(DocumentHandle, i);
                scripts.Add(Text((b, l) => FPDFJavaScriptAction_GetScript(action, b, l)));
                FPDFDoc_CloseJavaScriptAction(action);
            }
            var fields = new List<FormField>();
            ForEachWidget(null, (_, annot, name) =>
            {
                if (fields.Exists(f => f.Name == name))
                    return;
                //K, F, V, C: the additional actions 12 to 15.
                var js = Enumerable.Range(FPDF_ANNOT_AACTION_KEY_STROKE, 4)
                    .Select(e => Text((b, l) => FPDFAnnot_GetFormAdditionalActionJavaScript(FormHandle, annot, e, b, l))).ToArray();
                var label = FieldText(FPDFAnnot_GetFormFieldAlternateName, annot);
                fields.Add(new(name, label.Length > 0 ? label : name, js[0], js[1], js[2], js[3]));
            });
            return (scripts, fields);
        });
        //The calculation order (/CO) first, the other fields in page order.
        var order = fields.Exists(f => f.Calculate.Length > 0) ? await Task.Run(CalculationOrder) : [];
        return (scripts, fields.OrderBy(f => order.IndexOf(f.Name) is var i and >= 0 ? i : int.MaxValue).ToList());
    }

    public Task<Dictionary<string, FormFieldState>> FormValuesAsync() => RunAsync(FormValues);

    public Task FormSetValuesAsync(IEnumerable<(string Name, string Value, string Display)> values, bool undoable)
    {
        var list = values.ToList();
        return RunAsync(() =>
        {
            var old = FormValues();
            //A batch that changes no value (formatting only) is no step to undo.
            if (undoable && list.Exists(v => old.TryGetValue(v.Name, out var s) && s.Value != v.Value))
                formUndo.Push([]);
            if (formUndo.Count > 0)
                foreach (var (name, _, _) in list)
                    if (old.TryGetValue(name, out var state) && !formUndo.Peek().ContainsKey(name))
                        formUndo.Peek()[name] = (state.Value, formShown.GetValueOrDefault(name, state.Value));
            WriteValues(list, old);
            //A step whose values are all back (a refused commit) is gone.
            string Now(string name, string before) => list.FindLast(v => v.Name == name) is { Name: not null } v ? v.Value
                : old.TryGetValue(name, out var s) ? s.Value : before;
            if (formUndo.Count > 0 && formUndo.Peek().All(e => Now(e.Key, e.Value.Value) == e.Value.Value))
                formUndo.Pop();
        });
    }

    /// <summary>Takes back the last undoable batch; false when there is none.</summary>
    public Task<bool> FormUndoAsync() => RunAsync(() =>
    {
        if (formUndo.Count == 0)
            return false;
        WriteValues([.. formUndo.Pop().Select(e => (e.Key, e.Value.Value, e.Value.Display))], FormValues());
        return true;
    });

    /// <summary>Writes the field flags (/Ff) and the display (the widgets' annotation flags).</summary>
    public Task FormSetPropertiesAsync(IReadOnlyList<(string Name, int Flags, int Display)> properties) => RunAsync(() =>
    {
        ForEachWidget(null, (_, annot, name) =>
        {
            foreach (var (_, flags, display) in properties.Where(p => p.Name == name))
            {
                FPDFAnnot_SetFormFieldFlags(FormHandle, annot, flags);
                const int hidden = 2, print = 4, noView = 32;
                FPDFAnnot_SetFlags(annot, FPDFAnnot_GetFlags(annot) & ~(hidden | print | noView)
                    | display switch { 1 => hidden, 2 => 0, 3 => noView | print, _ => print });
            }
        });
        MarkModified();
    });

    /// <summary>The visible widgets of a page, for editing them in place.</summary>
    public Task<IReadOnlyList<FormWidget>> FormWidgetsAsync(int page) => RunAsync<IReadOnlyList<FormWidget>>(() =>
    {
        var widgets = new List<FormWidget>();
        ForEachWidget(page, (_, annot, name) =>
        {
            if (Display(FPDFAnnot_GetFlags(annot)) is 1 or 3 || Bounds(annot) is not { } bounds)
                return;
            var type = FPDFAnnot_GetFormFieldType(FormHandle, annot);
            widgets.Add(new(name, type,
                bounds,
                FieldText(FPDFAnnot_GetFormFieldValue, annot), Options(annot, type),
                (FPDFAnnot_GetFormFieldFlags(FormHandle, annot) & 1) != 0,
                type is 2 or 3 ? FieldText(FPDFAnnot_GetFormFieldExportValue, annot) : ""));
        });
        return widgets;
    });

    private Dictionary<string, FormFieldState> FormValues()
    {
        var states = new Dictionary<string, FormFieldState>();
        ForEachWidget(null, (_, annot, name) =>
        {
            if (states.TryGetValue(name, out var seen))
            {
                states[name] = seen with { Shared = true };
                return;
            }
            var type = FPDFAnnot_GetFormFieldType(FormHandle, annot);
            states[name] = new(name, FieldText(FPDFAnnot_GetFormFieldValue, annot), type,
                FPDFAnnot_GetFormFieldFlags(FormHandle, annot), Display(FPDFAnnot_GetFlags(annot)), false, Options(annot, type));
        });
        return states;
    }

    //The page shows the text through PDFium's form filling, which builds the appearance; the
    //field's /V then gets the value. A changed value marks the document modified, a shown text alone not.
    private void WriteValues(List<(string Name, string Value, string Display)> values, Dictionary<string, FormFieldState> old)
    {
        if (values.Exists(v => old.TryGetValue(v.Name, out var s) && s.Value != v.Value))
            MarkModified();
        var pending = values.GroupBy(v => v.Name).ToDictionary(g => g.Key, g => g.Last());
        ForEachWidget(null, (page, annot, name) =>
        {
            if (!pending.TryGetValue(name, out var v))
                return;
            var type = FPDFAnnot_GetFormFieldType(FormHandle, annot);
            if (type is 2 or 3)
            {
                //A check box or radio button: a click on each widget whose state is to change.
                var on = FieldText(FPDFAnnot_GetFormFieldExportValue, annot);
                if ((v.Value == on) != FPDFAnnot_IsChecked(FormHandle, annot) && (type == 2 || v.Value == on)
                    && Bounds(annot) is { } r)
                {
                    FORM_OnLButtonDown(FormHandle, page, 0, r.X + r.Width / 2, r.Y + r.Height / 2);
                    FORM_OnLButtonUp(FormHandle, page, 0, r.X + r.Width / 2, r.Y + r.Height / 2);
                    FORM_ForceToKillFocus(FormHandle);
                }
                return;
            }
            pending.Remove(name);
            FORM_SetFocusedAnnot(FormHandle, annot);
            var index = type is 4 or 5 ? Options(annot, type).IndexOf(v.Display) : -1;
            if (index >= 0)
                FORM_SetIndexSelected(FormHandle, page, index, true);
            else
            {
                FORM_SelectAllText(FormHandle, page);
                FORM_ReplaceSelection(FormHandle, page, v.Display);
            }
            FORM_ForceToKillFocus(FormHandle);
            formShown.Remove(name);
            if (v.Value == v.Display)
                return;
            formShown[name] = v.Display;
            //The field's dictionary: the widget itself, or its parent where the field has several.
            var field = FPDFAnnot_HasKey(annot, "T") ? annot : FPDFAnnot_GetLinkedAnnot(annot, "Parent");
            if (field == 0)
                return;
            FPDFAnnot_SetStringValue(field, "V", v.Value);
            if (field != annot)
                FPDFPage_CloseAnnot(field);
        });
    }

    //Calls work(page, widget, field name) for each widget of one page or of all pages.
    private void ForEachWidget(int? onlyPage, Action<nint, nint, string> work)
    {
        if (FPDF_GetFormType(DocumentHandle) == 0)
            return;
        for (var p = onlyPage ?? 0; p < (onlyPage + 1 ?? PageCount); p++)
        {
            var page = Page(p);
            for (var i = 0; i < FPDFPage_GetAnnotCount(page); i++)
            {
                var annot = FPDFPage_GetAnnot(page, i);
                try
                {
                    if (FPDFAnnot_GetSubtype(annot) == FPDF_ANNOT_WIDGET)
                        work(page, annot, FieldText(FPDFAnnot_GetFormFieldName, annot));
                }
                finally
                {
                    FPDFPage_CloseAnnot(annot);
                }
            }
        }
    }

    private string FieldText(Func<nint, nint, byte[]?, nuint, uint> get, nint annot) => Text((b, l) => get(FormHandle, annot, b, l));

    private List<string> Options(nint annot, int type) => type is 4 or 5
        ? [.. Enumerable.Range(0, Math.Max(0, FPDFAnnot_GetOptionCount(FormHandle, annot)))
            .Select(i => Text((b, l) => FPDFAnnot_GetOptionLabel(FormHandle, annot, i, b, l)))]
        : [];

    //The widget's rectangle in PDF user space: left, bottom, width, height.
    private static RectangleF? Bounds(nint annot)
    {
        var r = new float[4]; //left, top, right, bottom
        return FPDFAnnot_GetRect(annot, r)
            ? new RectangleF(Math.Min(r[0], r[2]), Math.Min(r[1], r[3]), Math.Abs(r[2] - r[0]), Math.Abs(r[1] - r[3]))
            : null;
    }

    //Acrobat's display: 0 visible, 1 hidden, 2 noPrint, 3 noView, from the annotation flags.
    private static int Display(int flags) => (flags & 2) != 0 ? 1 : (flags & 32) != 0 ? 3 : (flags & 4) == 0 ? 2 : 0;

    //The fully qualified names of the AcroForm's /CO, read with PDFsharp (PDFium has no call for it).
    private List<string> CalculationOrder()
    {
        try
        {
            using var pdf = PdfReader.Open(Path, PdfDocumentOpenMode.Import);
            var co = pdf.AcroForm?.Elements.GetArray("/CO");
            return [.. Enumerable.Range(0, co?.Elements.Count ?? 0).Select(i =>
            {
                var parts = new List<string>();
                for (var d = co!.Elements.GetDictionary(i); d is not null; d = d.Elements.GetDictionary("/Parent"))
                    if (d.Elements.GetString("/T") is { Length: > 0 } t)
                        parts.Insert(0, t);
                return string.Join(".", parts);
            })];
        }
        catch (Exception)
        {
            return [];
        }
    }
}

/// <summary>One form field's widget on a page, for editing it in place.</summary>
internal sealed record FormWidget(string Name, int Type, RectangleF BoundsPt, string Value, IReadOnlyList<string> Options, bool ReadOnly, string OnValue);

/// <summary>A field's value was committed in the page view.</summary>
internal sealed class FieldCommittedEventArgs(string name, string oldValue, string newValue) : EventArgs
{
    public string Name { get; } = name;
    public string OldValue { get; } = oldValue;
    public string NewValue { get; } = newValue;
}
