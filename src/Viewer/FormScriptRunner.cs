using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PDFLight.Classes;

namespace PDFLight.Viewer;

/// <summary>
/// What running formatting scripts reported back: a commit that the
/// document's checks rejected, whether a script failed, the first alert a
/// script raised, and whether the time budget ran out.
/// </summary>
internal readonly record struct FormScriptOutcome(
    string? RejectedLabel = null,
    string? RejectedValue = null,
    string? FailedLabel = null,
    string? Alert = null,
    bool Stopped = false);

/// <summary>
/// Runs the document's form scripts against the form's values in the JS
/// runtime, and writes back what they changed: values, shown text and field
/// properties.
/// </summary>
internal sealed class FormScriptRunner
{
    private readonly PdfiumDocument document;
    //A commit gets ten seconds for all of its scripts; formatting gets ten
    //seconds in all.
    private static readonly TimeSpan Budget = TimeSpan.FromSeconds(10);

    private List<string> documentScripts = new();
    private List<FormField>? fields;
    //The raw value behind a field's text, by field name and that text.
    private readonly Dictionary<(string Name, string Typed), string> rawValues = new();
    private readonly Stopwatch formatTime = new();
    private Dictionary<string, FormFieldState>? formatStates;
    //A commit has used the whole budget: no script runs after this.
    private bool stopped;
    //Calculations run again while they change values, at most this often.
    private const int CalculatePasses = 3;
    //An alert longer than this is cut.
    private const int ALERT_LENGTH = 1000;
    //The flag bits a script may change.
    private const int FLAGS_SCRIPTS_MAY_CHANGE = 0b11;

    public FormScriptRunner(PdfiumDocument document)
    {
        this.document = document;
    }

    /// <summary>
    /// Runs the formatting scripts of the given fields and writes the text
    /// they show back as one undoable batch.
    /// </summary>
    public async Task FormatAsync(
        System.Collections.Generic.IReadOnlyList<(string Name, string Value, string Format)> found)
    {
        if (stopped || formatTime.Elapsed > Budget)
            return;
        if (fields is null)
            (documentScripts, fields) = await document.FormScriptsAsync();
        var states = formatStates ??= await document.FormValuesAsync();
        var output = new List<(string Name, string Value, string Display)>();

        foreach (var (name, value, format) in found)
        {
            if (formatTime.Elapsed > Budget)
                break;
            formatTime.Start();
            var result = await ScriptClient.RunAsync(new ScriptRequest(
                documentScripts, states.Values, name, format, value, false,
                Lng.CultureCode));
            formatTime.Stop();
            if (!result.Failed && result.Value.Length > 0 && result.Value != value)
                output.Add((name, value, result.Value));
        }

        if (output.Count > 0)
            await document.FormSetValuesAsync(output, undoable: true);
    }

    //A shared field with a format and a keystroke script holds its shown
    //text: give the scripts the raw value its keystroke script makes of it.
    private async Task UseRawValuesAsync(
        Dictionary<string, FormFieldState> states,
        Func<FormField, string, string, bool, Task<ScriptResult>> run)
    {
        foreach (var state in states.Values.Where(s => s.Shared && s.Value.Length > 0).ToList())
        {
            var field = fields?.Find(f => f.Name == state.Name);
            if (field is null || field.Format is not { Length: > 0 } || field.Keystroke is not { Length: > 0 })
                continue;
            if (!rawValues.TryGetValue((state.Name, state.Value), out var raw))
            {
                var result = await run(field, field.Keystroke, state.Value, true);
                //A failure keeps the value that is there.
                raw = result is { Failed: false, Rc: true } ? result.Value : state.Value;
                rawValues[(state.Name, state.Value)] = raw;
            }
            states[state.Name] = state with { Value = raw };
        }
    }

    /// <summary>
    /// Commits one field's value and runs the whole commit: keystroke and
    /// validate of the field, then the calculations and the formats of every
    /// changed field. A refused commit puts the old value back.
    /// </summary>
    public async Task<FormScriptOutcome> HandleCommitAsync(FieldCommittedEventArgs commit)
    {
        if (fields is null)
            (documentScripts, fields) = await document.FormScriptsAsync();
        //A form without any script behaves exactly as without this runner.
        if (!fields.Exists(f => f.HasScript))
            return default;
        //No script runs once the budget has run out, and an unchanged value
        //is not committed again.
        if (stopped || (commit.Name.Length > 0 && commit.OldValue == commit.NewValue))
            return default;
        //Rebuilt from the document for every commit.
        formatStates = null;
        var states = await document.FormValuesAsync();
        //The values this commit wrote, the properties it set, and every field
        //whose value changed, in order.
        var writes = new Dictionary<string, string>();
        var properties = new Dictionary<string, (int Flags, int Display)>();
        var changed = new List<string>();
        //The whole commit gets ten seconds.
        var elapsed = Stopwatch.StartNew();
        string? failed = null, alert = null;
        string GetValue(string name) => states.TryGetValue(name, out var s) ? s.Value : string.Empty;

        void SetValue(string name, string val)
        {
            if (!states.TryGetValue(name, out var state) || state.Value == val)
                return;
            states[name] = state with { Value = val };
            writes[name] = val;
            if (!changed.Contains(name))
                changed.Add(name);
        }

        async Task<ScriptResult> RunScriptAsync(FormField field, string script, string value,
                                                bool willCommit)
        {
            //Refused once the commit's clock has run out.
            if (elapsed.Elapsed > Budget)
            {
                failed ??= field.Label;
                stopped = true;
                return ScriptResult.Failure;
            }
            var result = await ScriptClient.RunAsync(new ScriptRequest(
                documentScripts, states.Values, field.Name, script, value, willCommit,
                Lng.CultureCode));
            if (result.Failed)
            {
                failed ??= field.Label;
                return result;
            }
            foreach (var (name, val) in result.Writes)
                SetValue(name, val);
            foreach (var (name, flags, display) in result.Properties)
            {
                if (!states.TryGetValue(name, out var state))
                    continue;
                var merged = state.Flags & ~FLAGS_SCRIPTS_MAY_CHANGE
                           | flags & FLAGS_SCRIPTS_MAY_CHANGE;
                properties[name] = (merged, display);
                states[name] = state with { Flags = merged, Display = display };
            }
            //Only the first alert is kept.
            if (alert is null && result.Alerts.Count > 0)
                alert = result.Alerts[0].Length > ALERT_LENGTH
                    ? result.Alerts[0].Substring(0, ALERT_LENGTH) + "…"
                    : result.Alerts[0];
            return result;
        }

        //Writes the properties the scripts set, in one batch.
        async Task ApplyPropertiesAsync()
        {
            if (properties.Count == 0)
                return;
            await document.FormSetPropertiesAsync([.. properties.Select(p =>
                (p.Key, p.Value.Flags, p.Value.Display))]);
        }

        bool MatchesCommit(FormField f) => f.Name == commit.Name;

        //The rejected commit as data: the field's label and the value it was
        //given.
        FormScriptOutcome Rejected(FormField field)
            => new(field.Label, commit.NewValue, null, alert, stopped);

        await UseRawValuesAsync(states, RunScriptAsync);

        //Keystroke and validate run on the committed field; a refusal puts the
        //old value back and ends the commit.
        var focused = fields.Find(MatchesCommit);
        if (focused is not null)
        {
            changed.Add(focused.Name);
            foreach (var (script, willCommit) in new[] { (focused.Keystroke, true), (focused.Validate, false) })
            {
                if (script.Length == 0)
                    continue;
                var result = await RunScriptAsync(focused, script,
                    states.TryGetValue(focused.Name, out var current) ? current.Value : commit.NewValue,
                    willCommit);
                if (result.Failed)
                    continue;
                if (result.Rc)
                {
                    SetValue(focused.Name, result.Value);
                    continue;
                }
                //The script refused the commit: the old value and its shown
                //text go back.
                var old = rawValues.GetValueOrDefault((focused.Name, commit.OldValue), commit.OldValue);
                var display = old;
                if (focused.Format is { Length: > 0 }
                    && await RunScriptAsync(focused, focused.Format, old, false) is { Failed: false } shown)
                    display = shown.Value;
                await document.FormSetValuesAsync(
                    new[] { (focused.Name, old, display) }, undoable: false);
                await ApplyPropertiesAsync();
                return Rejected(focused);
            }
        }

        for (var pass = 0; pass < CalculatePasses; pass++)
        {
            var before = changed.Count + writes.Count;
            var again = false;
            foreach (var field in fields.Where(f => f.Calculate.Length > 0))
            {
                var current = GetValue(field.Name);
                var result = await RunScriptAsync(field, field.Calculate, current, false);
                if (result.Failed || !result.Rc || result.Value == current)
                    continue;
                SetValue(field.Name, result.Value);
                again = true;
            }
            if (!again && changed.Count + writes.Count == before)
                break;
        }

        //One formatting pass, after every calculation has settled: each
        //changed field is formatted once, from its value in the state.
        var displays = new Dictionary<string, string>();
        foreach (var name in changed.ToArray())
        {
            var field = fields.Find(f => f.Name == name);
            if (field?.Format is not { Length: > 0 })
                continue;
            var result = await RunScriptAsync(field, field.Format, GetValue(name), false);
            if (!result.Failed)
                displays[name] = result.Value;
        }

        //A field is written when a script wrote it or its shown text differs
        //from its value.
        var apply = new List<(string Name, string Value, string Display)>();
        foreach (var name in writes.Keys.Union(displays.Keys))
        {
            var writeValue = GetValue(name);
            var display = displays.GetValueOrDefault(name, writeValue);
            if (!writes.ContainsKey(name) && display == writeValue)
                continue;
            apply.Add((name, writeValue, display));
            //A shared field keeps the raw value behind its shown text.
            if (states.TryGetValue(name, out var state) && state.Shared)
                rawValues[(name, display)] = writeValue;
        }
        if (apply.Count > 0)
            await document.FormSetValuesAsync(apply, undoable: false);
        await ApplyPropertiesAsync();
        return new FormScriptOutcome(RejectedLabel: null, RejectedValue: null, failed, alert, stopped);
    }
}
