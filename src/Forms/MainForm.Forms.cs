/*
 * Lets the user fill in form fields on the shown page: a left click finds the topmost editable
 * widget under the point and, by its type, toggles it, offers its options in a menu or opens a
 * text box over it. Each change goes through CommitFieldAsync, which writes the value as an
 * undoable step, hands it to the FormScriptRunner created when a document opens, and shows the
 * outcome. Ctrl+Z on the page view undoes a form change and reruns calculations and formats.
 * Closing the document drops the runner and any open editor.
 */
using PDFLight.Classes;
using PDFLight.Viewer;

namespace PDFLight.Forms;

/// <summary>Form fields in the page view: edited in place, their scripts run on each commit, undo.</summary>
internal sealed partial class MainForm
{
    /// <summary>
    /// Created per document in FormatFieldsAsync; while null, clicks edit no field and Ctrl+Z is
    /// ignored.
    /// </summary>
    private FormScriptRunner? formRunner;
    /// <summary>
    /// The open in-place text box; EditText disposes an old one before adding a new one, so at most
    /// one is shown.
    /// </summary>
    private TextBox? fieldEditor;
    /// <summary>
    /// Reused for every choice field; its items are rebuilt on each click.
    /// </summary>
    private readonly ContextMenuStrip fieldOptions = new();

    partial void InitForms()
    {
        DocumentOpened += FormatFieldsAsync;
        DocumentClosed += () =>
        {
            formRunner = null;
            fieldEditor?.Dispose();
        };
        pageView.PageClick += async (_, e) =>
        {
            // Clicks another handler has marked handled are skipped.
            if (!e.Handled && e.Button == MouseButtons.Left && document is { } shown)
                await EditFieldAsync(shown, e);
        };
        KeyDown += async (_, e) =>
        {
            // Ctrl+Z counts only while the page view has focus, so undo inside a text box stays
            // with that box.
            if (e.KeyCode != Keys.Z || !e.Control || !pageView.Focused || document is not { } shown || formRunner is not { } runner)
                return;
            e.Handled = true;
            // When nothing was undone, no scripts run.
            if (!await shown.FormUndoAsync())
                return;
            //An empty name runs the calculations and formats again.
            var outcome = await runner.HandleCommitAsync(new FieldCommittedEventArgs("", "", ""));
            // The outcome also redraws the page, so the undone value appears even without an
            // alert.
            await ShowFormOutcomeAsync(shown, outcome);
        };
    }

    //On opening, the fields with a format script and a value show their formatted text.
    private async Task FormatFieldsAsync()
    {
        if (document is not { } shown)
            return;
        // A fresh runner per opened document, made before the early returns, so documents without
        // format scripts still get commits and undo.
        formRunner = new FormScriptRunner(shown);
        var (_, fields) = await shown.FormScriptsAsync();
        // Without any format script, the values are not read at all.
        if (!fields.Exists(f => f.Format.Length > 0))
            return;
        var states = await shown.FormValuesAsync();
        // Only fields with both a format script and a non-empty value are formatted; a formatted
        // field whose value is empty stays as it is.
        var found = fields.Where(f => f.Format.Length > 0 && states.TryGetValue(f.Name, out var s) && s.Value.Length > 0)
            .Select(f => (f.Name, states[f.Name].Value, f.Format)).ToList();
        await formRunner.FormatAsync(found);
        // The document may have been closed or replaced during the awaits; then no page is
        // refreshed.
        if (shown == document)
            await RefreshPageAsync();
    }

    //The field that a click on the page edits, if any.
    private async Task<FormWidget?> FieldAtAsync(PdfiumDocument shown, PageClickEventArgs e)
        => shown.CanModify && formRunner is not null
            ? (await shown.FormWidgetsAsync(e.Page)).LastOrDefault(w => w.BoundsPt.Contains(e.PagePoint) && !w.ReadOnly && w.Type is >= 2 and <= 6)
            : null;

    //A click on a text field edits it in place; a check box or radio button toggles; a choice field offers its options.
    private async Task EditFieldAsync(PdfiumDocument shown, PageClickEventArgs e)
    {
        var widget = await FieldAtAsync(shown, e);
        // The awaits in FieldAtAsync can outlast a document switch or a page change; the click is
        // then dropped.
        if (widget is null || shown != document || e.Page != currentPage)
            return;
        switch (widget.Type)
        {
            case 2 or 3:
                // Type 2 toggles: a value equal to OnValue becomes "Off", anything else becomes
                // OnValue. Type 3 always sets OnValue, so clicking one already on commits nothing,
                // since CommitFieldAsync skips equal values.
                await CommitFieldAsync(widget.Name, widget.Value, widget.Value == widget.OnValue && widget.Type == 2 ? "Off" : widget.OnValue);
                break;
            case 4 or 5:
                fieldOptions.Items.Clear();
                // A new renderer on each click follows the current theme.
                fieldOptions.Renderer = new ViewerStripRenderer(dark);
                foreach (var option in widget.Options)
                {
                    var item = new ToolStripMenuItem(option) { Checked = option == widget.Value };
                    // Choosing the option already set commits nothing, as old and new values
                    // match.
                    item.Click += async (_, _) => await CommitFieldAsync(widget.Name, widget.Value, option);
                    fieldOptions.Items.Add(item);
                }
                fieldOptions.Show(pageView, e.ControlPoint);
                break;
            default:
                EditText(widget);
                break;
        }
    }

    //A text box over the widget; Enter or leaving it commits, Escape cancels.
    private void EditText(FormWidget widget)
    {
        // The widget's PDF bounds become page-view coordinates; the font is 55% of that height, at
        // least 8 pixels: a 20-pixel-high box gets an 11-pixel font.
        var bounds = pageView.ToControl(widget.BoundsPt);
        var box = new TextBox
        {
            Text = widget.Value,
            Bounds = bounds,
            BorderStyle = BorderStyle.FixedSingle,
            Font = new Font(Font.FontFamily, Math.Max(8f, bounds.Height * 0.55f), GraphicsUnit.Pixel),
        };
        // Enter followed by the Leave it causes both reach EndAsync; done lets only the first act,
        // so the value is committed once.
        var done = false;
        async Task EndAsync(bool commit)
        {
            if (done)
                return;
            done = true;
            var text = box.Text;
            // Clearing fieldEditor keeps a later EditText from disposing this box again.
            fieldEditor = null;
            // Moving focus raises the box's Leave, which returns at once because done is set.
            pageView.Focus();
            // Disposal is posted for later so the box is not destroyed inside its own KeyDown or
            // Leave handler.
            BeginInvoke(new Action(box.Dispose));
            if (commit)
                await CommitFieldAsync(widget.Name, widget.Value, text);
        }
        box.KeyDown += async (_, e) =>
        {
            if (e.KeyCode is not (Keys.Enter or Keys.Escape))
                return;
            // Suppressing the key press keeps Enter and Escape from reaching the box as input.
            e.SuppressKeyPress = true;
            await EndAsync(e.KeyCode == Keys.Enter);
        };
        box.Leave += async (_, _) => await EndAsync(true);
        fieldEditor?.Dispose();
        fieldEditor = box;
        // The box is a child of the page view, matching the coordinates ToControl returned.
        pageView.Controls.Add(box);
        box.Focus();
        box.SelectAll();
    }

    //Writes the value as one undoable step, then runs the field's scripts and the calculations.
    private async Task CommitFieldAsync(string name, string oldValue, string newValue)
    {
        // An unchanged value writes nothing and runs no scripts.
        if (document is not { } shown || formRunner is not { } runner || oldValue == newValue)
            return;
        // One undoable write, which the Ctrl+Z handler reverts.
        await shown.FormSetValuesAsync([(name, newValue, newValue)], undoable: true);
        var outcome = await runner.HandleCommitAsync(new FieldCommittedEventArgs(name, oldValue, newValue));
        await ShowFormOutcomeAsync(shown, outcome);
    }

    //Shows the page anew, then a refused value with its alert, a failed script, or an alert.
    private async Task ShowFormOutcomeAsync(PdfiumDocument shown, FormScriptOutcome outcome)
    {
        // Outcomes for a document no longer shown are dropped.
        if (shown != document)
            return;
        await RefreshPageAsync();
        // The heading takes the first case that applies: a refused value, then a failed script,
        // then a plain alert; with none, only the refresh happens.
        var heading = outcome.RejectedLabel is { } label
            ? string.Format(Lng.T("Der Wert „{0}“ wurde für „{1}“ nicht übernommen."), outcome.RejectedValue, label)
            : outcome.FailedLabel is { } failed ? string.Format(Lng.T("Ein Skript des Feldes „{0}“ ist fehlgeschlagen."), failed)
            : outcome.Alert is not null ? Lng.T("Hinweis des Formulars") : null;
        if (heading is null)
            return;
        var text = outcome.Alert ?? "";
        // Trim removes the leading blank lines when there was no alert text.
        if (outcome.Stopped)
            text = (text + "\n\n" + Lng.T("Die Skripte des Formulars wurden angehalten, weil sie zu lange liefen.")).Trim();
        // Information only for a plain alert; a refused value or failed script gets Warning.
        TaskDlg.MsgTaskDlg(Handle, heading, text, outcome.RejectedLabel is null && outcome.FailedLabel is null
            ? TaskDialogIcon.Information : TaskDialogIcon.Warning);
    }
}
