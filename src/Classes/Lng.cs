using System.Globalization;

namespace PDFLight.Classes;

/// <summary>
/// The UI language. German is the source language: the texts in the code are German and are
/// looked up in the table of the language in use (the embedded resource Lng.&lt;code&gt;.txt, one
/// "German&lt;TAB&gt;translation" a line). A language without a table, and a text without an
/// entry, stay German.
/// </summary>
internal static class Lng
{
    private static readonly Dictionary<string, Dictionary<string, string>?> tables = new(StringComparer.Ordinal);

    /// <summary>The two-letter code in use: the setting, else the installer's choice, else the system's UI language.</summary>
    public static string CultureCode
    {
        get
        {
            var settings = AppSettings.Current;
            string code = settings.Language is { Length: > 0 } language ? language
                : settings.InstallerLanguage is { Length: > 0 } installer ? installer
                : CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            return code.ToLowerInvariant();
        }
    }

    /// <summary>The German text in the UI language.</summary>
    public static string T(string text) => T(text, text);

    /// <summary>The translation of <paramref name="key"/>, else <paramref name="fallback"/>.</summary>
    public static string T(string key, string fallback)
        => Table is { } table && table.TryGetValue(key, out var text) ? text : fallback;

    /// <summary>Translates the texts, tool tips and accessible names of a control tree, its tool strips and context menus included.</summary>
    public static void Apply(Control control)
    {
        if (Table is { } table)
            Apply(control, table);
    }

    private static void Apply(Control control, Dictionary<string, string> table)
    {
        // A text box's or list box's text is its content, not a label.
        if (control is not (TextBoxBase or UpDownBase or ListControl))
            control.Text = Look(control.Text, table);
        control.AccessibleName = Look(control.AccessibleName, table);
        if (control is ToolStrip strip)
            foreach (ToolStripItem item in strip.Items)
                Apply(item, table);
        if (control.ContextMenuStrip is { } menu)
            Apply(menu, table);
        foreach (Control child in control.Controls)
            Apply(child, table);
    }

    private static void Apply(ToolStripItem item, Dictionary<string, string> table)
    {
        if (item is not ToolStripControlHost)
            item.Text = Look(item.Text, table);
        item.ToolTipText = Look(item.ToolTipText, table);
        item.AccessibleName = Look(item.AccessibleName, table);
        if (item is ToolStripMenuItem menuItem)
            menuItem.ShortcutKeyDisplayString = Look(menuItem.ShortcutKeyDisplayString, table);
        if (item is ToolStripDropDownItem { HasDropDownItems: true } dropDown)
            foreach (ToolStripItem child in dropDown.DropDownItems)
                Apply(child, table);
    }

    private static string? Look(string? text, Dictionary<string, string> table)
        => text is { Length: > 0 } && table.TryGetValue(text, out var translated) ? translated : text;

    /// <summary>The table of the language in use; null for German and for a language without a table.</summary>
    private static Dictionary<string, string>? Table
    {
        get
        {
            string code = CultureCode;
            if (code == "de")
                return null;
            lock (tables)
            {
                if (!tables.TryGetValue(code, out var table))
                    tables[code] = table = Load(code);
                return table;
            }
        }
    }

    private static Dictionary<string, string>? Load(string code)
    {
        using var stream = typeof(Lng).Assembly.GetManifestResourceStream($"PDFLight.Lng.{code}.txt");
        if (stream is null)
            return null;
        Dictionary<string, string> table = new(StringComparer.Ordinal);
        using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
        while (reader.ReadLine() is { } line)
        {
            int tab = line.IndexOf('\t');
            // Blank lines and '#' comments carry no entry; a later line wins over an earlier one.
            if (tab > 0 && !line.StartsWith("#", StringComparison.Ordinal))
                table[Unescape(line[..tab])] = Unescape(line[(tab + 1)..]);
        }
        return table;
    }

    /// <summary>\n, \r, \t and \\ as in C#.</summary>
    private static string Unescape(string text)
    {
        if (!text.Contains('\\'))
            return text;
        var result = new System.Text.StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c == '\\' && i + 1 < text.Length)
                c = text[++i] switch { 'n' => '\n', 'r' => '\r', 't' => '\t', var other => other };
            result.Append(c);
        }
        return result.ToString();
    }
}
