/*
 * Runs one Acrobat-style form script in a new Jint engine and returns its effect as plain data.
 * RunAsync serializes the request's fields and event into JSON. The Prelude parses that JSON into
 * field states, and getField wraps each state in an object whose setters mark writes and property
 * changes. The document scripts run next, then the event script. The Epilogue then turns
 * event.value, event.rc, the marked fields and the alerts into JSON, which RunAsync parses into a
 * ScriptResult; any failure, the timeout included, yields Failure instead.
 */
using System.Text.Json;
using Jint;
using PDFLight.Viewer;

namespace PDFLight.Classes;

/// <summary>One form script to run: the document-level scripts, the form's fields, and the event.</summary>
internal sealed record ScriptRequest(IReadOnlyList<string> DocumentScripts, IEnumerable<FormFieldState> Fields, string Name, string Script, string Value, bool WillCommit, string Culture);

/// <summary>What a script did: event.value and event.rc, the field values and properties it set, its alerts.</summary>
internal sealed record ScriptResult(bool Failed, string Value, bool Rc, IReadOnlyList<(string Name, string Value)> Writes, IReadOnlyList<(string Name, int Flags, int Display)> Properties, IReadOnlyList<string> Alerts)
{
    /// <summary>
    /// Failed is true and Rc false, and the result has no writes, no properties and no alerts, so
    /// it carries no field changes.
    /// </summary>
    public static readonly ScriptResult Failure = new(true, "", false, [], [], []);
}

/// <summary>
/// Runs an Acrobat form script in Jint with the objects such scripts use: <c>event</c>, <c>getField</c>
/// and field objects, <c>app.alert</c>, <c>display</c>, and the AFSimple_Calculate and AFNumber helpers.
/// </summary>
internal static class ScriptClient
{
    //Each run, document-level scripts included, gets this long.
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(2);

    //The Acrobat objects. Values are strings; a field's value reads as a number where it is one.
    private const string Prelude = """
        var __in = JSON.parse(__json), __s = {}, __o = {}, __w = {}, __p = {}, __a = [];
        var display = { visible: 0, hidden: 1, noPrint: 2, noView: 3 };
        var app = { alert: function (m) { __a.push(String(m && typeof m == 'object' ? m.cMsg : m)); return 1; } };
        __in.fields.forEach(function (f) { __s[f.name] = f; });
        function __F(s) { this.__s = s; }
        function __flag(s, bit, on) { s.flags = on ? s.flags | bit : s.flags & ~bit; __p[s.name] = 1; }
        Object.defineProperties(__F.prototype, {
            name: { get: function () { return this.__s.name; } },
            type: { get: function () { return ['', 'button', 'checkbox', 'radiobutton', 'combobox', 'listbox', 'text', 'signature'][this.__s.type] || ''; } },
            valueAsString: { get: function () { return this.__s.value; } },
            value: {
                get: function () { var v = this.__s.value; return v.trim() !== '' && !isNaN(v) ? Number(v) : v; },
                set: function (v) { this.__s.value = v == null ? '' : String(v); __w[this.__s.name] = 1; } },
            display: { get: function () { return this.__s.display; }, set: function (v) { this.__s.display = v | 0; __p[this.__s.name] = 1; } },
            readonly: { get: function () { return (this.__s.flags & 1) != 0; }, set: function (v) { __flag(this.__s, 1, v); } },
            required: { get: function () { return (this.__s.flags & 2) != 0; }, set: function (v) { __flag(this.__s, 2, v); } }
        });
        function getField(n) { return __s[n] ? __o[n] || (__o[n] = new __F(__s[n])) : null; }
        var event = { value: __in.value, rc: true, willCommit: __in.willCommit, change: '', changeEx: '', selStart: 0, selEnd: 0,
            targetName: __in.name, target: getField(__in.name) || new __F({ name: __in.name, value: __in.value, type: 0, flags: 0, display: 0 }) };
        function AFMakeNumber(v) { return __num(v, 0, ''); }
        //A number written in the given separator style, with or without thousands separators and currency, or null.
        function __num(v, sep, cur) {
            if (typeof v == 'number') return v;
            var s = String(v).split(cur || '\u0000').join('').replace(/\s/g, ''), neg = /^\(.*\)$/.test(s);
            if (neg) s = s.slice(1, -1);
            s = s.replace(/'/g, '');
            //With both marks in it, the last one separates the decimals.
            var dec = s.indexOf('.') >= 0 && s.indexOf(',') >= 0 ? (s.lastIndexOf(',') > s.lastIndexOf('.') ? ',' : '.')
                : sep == 2 || sep == 3 ? ',' : '.', th = dec == ',' ? '.' : ',';
            if (s.indexOf(dec) >= 0 || new RegExp('^[+-]?\\d{1,3}(\\' + th + '\\d{3})+$').test(s)) s = s.split(th).join('');
            s = s.replace(',', '.');
            return /^[+-]?(\d+\.?\d*|\.\d+)$/.test(s) ? (neg ? -1 : 1) * Number(s) : null;
        }
        function AFSimple_Calculate(op, list) {
            var names = typeof list == 'string' ? list.split(',') : list, r = op == 'PRD' ? 1 : 0;
            for (var i = 0; i < names.length; i++) {
                var n = AFMakeNumber(getField(String(names[i]).trim()).value) || 0;
                r = i == 0 && (op == 'MIN' || op == 'MAX') ? n : op == 'PRD' ? r * n : op == 'MIN' ? Math.min(r, n) : op == 'MAX' ? Math.max(r, n) : r + n;
            }
            event.value = op == 'AVG' && names.length ? r / names.length : r;
        }
        function AFNumber_Format(nDec, sep, neg, currStyle, cur, prepend) {
            var n = __num(event.value, sep, cur);
            if (n == null) return;
            var p = Math.abs(n).toFixed(nDec).split('.'), th = [',', '', '.', '', "'"][sep] || '';
            var s = p[0].replace(/\B(?=(\d{3})+(?!\d))/g, th) + (p[1] ? (sep == 2 || sep == 3 ? ',' : '.') + p[1] : '');
            if (cur) s = prepend ? cur + s : s + cur;
            event.value = n < 0 && (neg == 2 || neg == 3) ? '(' + s + ')' : n < 0 && neg != 1 ? '-' + s : s;
        }
        function AFNumber_Keystroke(nDec, sep, neg, currStyle, cur, prepend) {
            if (!event.willCommit) { event.rc = /^[\d\s.,'()+-]*$/.test(event.change); return; }
            if (String(event.value).trim() === '') return;
            var n = __num(event.value, sep, cur);
            if (n == null) { event.rc = false; app.alert(__in.message.replace('{0}', event.targetName)); }
            else event.value = String(n);
        }
        """;

    //Gives the outcome as JSON.
    private const string Epilogue = """
        JSON.stringify({ value: event.value == null ? '' : String(event.value), rc: !!event.rc, alerts: __a,
            writes: Object.keys(__w).map(function (n) { return [n, __s[n].value]; }),
            props: Object.keys(__p).map(function (n) { return [n, __s[n].flags, __s[n].display]; }) })
        """;

    /// <summary>
    /// The JSON is built on the caller's thread, so request.Fields is enumerated there once, by
    /// ToList; only the engine work runs on the thread pool.
    /// </summary>
    public static Task<ScriptResult> RunAsync(ScriptRequest request)
    {
        // Type, flags and display go in as numbers: the Prelude maps type to a name by index and
        // tests flag bit 1 for readonly and bit 2 for required. The message keeps its {0}, which
        // AFNumber_Keystroke replaces with the target field's name when it raises its alert.
        var json = JsonSerializer.Serialize(new Dictionary<string, object>
        {
            ["fields"] = request.Fields.Select(f => new Dictionary<string, object>
                { ["name"] = f.Name, ["value"] = f.Value, ["type"] = f.Type, ["flags"] = f.Flags, ["display"] = f.Display }).ToList(),
            ["name"] = request.Name, ["value"] = request.Value, ["willCommit"] = request.WillCommit,
            ["message"] = Lng.T("Der eingegebene Wert entspricht nicht dem Format des Feldes [ {0} ]."),
        });
        return Task.Run(() =>
        {
            try
            {
                // One token serves the whole engine, so the Prelude and the Epilogue count against
                // the same limit; when it fires, Jint stops with an exception that the catch turns
                // into Failure.
                using var timeout = new CancellationTokenSource(Timeout);
                // A new engine for each run carries no globals from one script to the next;
                // LimitRecursion(200) makes deep recursion fail instead of exhausting the stack.
                var engine = new Engine(o => o.CancellationToken(timeout.Token).LimitRecursion(200));
                // The Prelude reads its input only from this global, through JSON.parse, so names
                // and values reach the scripts as data and are never run as code.
                engine.SetValue("__json", json);
                // This must run first, because it defines event, getField, app, display and the AF
                // helpers that the later scripts call, and the __w and __p records that the
                // Epilogue reads.
                engine.Execute(Prelude);
                // These scripts share the global scope with the event script and run before it, so
                // the functions they declare are visible to it. A throw in any one of them fails
                // the whole run.
                foreach (var script in request.DocumentScripts)
                    engine.Execute(script);
                engine.Execute(request.Script);
                // Evaluate returns the string that the Epilogue's JSON.stringify expression
                // produces.
                using var doc = JsonDocument.Parse(engine.Evaluate(Epilogue).AsString());
                var r = doc.RootElement;
                // Each write pairs a marked field with its value, which the value setter has
                // already turned into a string. Props give flags and display as integers: setting
                // readonly to true on a field with flags 0 yields [name, 1, display].
                return new ScriptResult(false, r.GetProperty("value").GetString()!, r.GetProperty("rc").GetBoolean(),
                    [.. r.GetProperty("writes").EnumerateArray().Select(w => (w[0].GetString()!, w[1].GetString()!))],
                    [.. r.GetProperty("props").EnumerateArray().Select(p => (p[0].GetString()!, p[1].GetInt32(), p[2].GetInt32()))],
                    [.. r.GetProperty("alerts").EnumerateArray().Select(a => a.GetString()!)]);
            }
            catch (Exception)
            {
                // A script error, the timeout, the recursion limit and unexpected JSON all end
                // here, in the shared Failure result, and none of them reaches the caller.
                return ScriptResult.Failure;
            }
        });
    }
}
