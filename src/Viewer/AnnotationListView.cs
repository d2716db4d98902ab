using System.ComponentModel;
using PDFLight.Classes;

namespace PDFLight.Viewer;

/// <summary>
/// Viewer-owned list of annotations in collapsible groups. Virtualized: one layout pass per
/// refresh places every row, only those intersecting the clip rectangle are painted, and
/// hit-testing walks the laid-out table. Rows are plain GDI+ so themes, fonts and DPI behave.
/// </summary>
internal sealed class AnnotationListView : ScrollableControl
{
    private const int HeaderHeight = 30, EntryPadding = 10, LeftMargin = 12, RightMargin = 10;
    private const int IconSize = 24, IconGap = 8;
    private const int LineHeight = 20, MaxTextLines = 6;
    private const TextFormatFlags TextFlags = TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding | TextFormatFlags.SingleLine;

    /// <summary>Display name of an annotation's kind; supplied by the host.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Func<AnnotationEntry, string> TypeName { get; set; } = (AnnotationEntry e) => e.Subtype.ToString();

    private Color selectionBackColor = Color.FromArgb(0xCC, 0xE4, 0xF7);
    private Color hoverBackColor = Color.FromArgb(0xE5, 0xF3, 0xFF);
    private Color headerBackColor = Color.FromArgb(0xF0, 0xF0, 0xF0);
    private Color secondaryForeColor = SystemColors.GrayText;
    private string emptyText = string.Empty;

    /// <summary>Background of the selected entry.</summary>
    [Category("Darstellung"), DefaultValue(typeof(Color), "204, 228, 247")]
    [Description("Hintergrund des gewählten Eintrags.")]
    public Color SelectionBackColor { get => selectionBackColor; set { selectionBackColor = value; Invalidate(); } }

    /// <summary>Background of the entry under the mouse.</summary>
    [Category("Darstellung"), DefaultValue(typeof(Color), "229, 243, 255")]
    [Description("Hintergrund des Eintrags unter der Maus.")]
    public Color HoverBackColor { get => hoverBackColor; set { hoverBackColor = value; Invalidate(); } }

    /// <summary>Background of the group headings.</summary>
    [Category("Darstellung"), DefaultValue(typeof(Color), "240, 240, 240")]
    [Description("Hintergrund der Gruppenköpfe.")]
    public Color HeaderBackColor { get => headerBackColor; set { headerBackColor = value; Invalidate(); } }

    /// <summary>Kind, date and count.</summary>
    [Category("Darstellung"), DefaultValue(typeof(Color), "GrayText")]
    [Description("Farbe für Art, Datum und Anzahl.")]
    public Color SecondaryForeColor { get => secondaryForeColor; set { secondaryForeColor = value; Invalidate(); } }

    /// <summary>Text shown when there are no entries.</summary>
    [Category("Darstellung"), DefaultValue("")]
    [Description("Text, der ohne Einträge erscheint.")]
    public string EmptyText { get => emptyText; set { emptyText = value; Invalidate(); } }

    private readonly List<AnnotationGroup> groups = [];
    private readonly HashSet<string> collapsed = [];
    private readonly List<Row> rows = [];
    private AnnotationEntry? selected;
    private Font? boldFont, smallFont;
    private int hover = -1;
    private int layoutWidth = -1;

    public AnnotationListView()
    {
        DoubleBuffered = true;
        AutoScroll = true;
        SetStyle(ControlStyles.Selectable | ControlStyles.StandardClick, true);
    }

    [Browsable(false)]
    public AnnotationEntry? SelectedEntry => selected;

    [Browsable(false)]
    public IEnumerable<AnnotationEntry> Entries => groups.SelectMany(g => g.Entries);

    [Browsable(false)]
    public bool AllExpanded => collapsed.Count == 0 || groups.All(g => !collapsed.Contains(g.Key));

    [Browsable(false)]
    public bool AllCollapsed => groups.Count > 0 && groups.All(g => collapsed.Contains(g.Key));

    /// <summary>Replaces the entries; selection follows the same annotation, else its place.</summary>
    public void SetGroups(IReadOnlyList<AnnotationGroup> value, bool keepPosition = false)
    {
        int index = selected is null ? -1 : Entries.ToList().IndexOf(selected);
        var old = selected;
        groups.Clear();
        groups.AddRange(value);
        selected = null;
        if (old is not null)
        {
            var all = Entries.ToList();
            selected = all.FirstOrDefault(e => e.Page == old.Page && e.Number == old.Number && e.Subtype == old.Subtype && e.Contents == old.Contents)
                       ?? (keepPosition && all.Count > 0 && index >= 0 ? all[Math.Min(index, all.Count - 1)] : null);
        }

        hover = -1;
        Relayout();
        if (selected is not null)
            EnsureVisible(selected);
    }

    public void ExpandAll() { collapsed.Clear(); Relayout(); }

    public void CollapseAll()
    {
        foreach (var group in groups)
            collapsed.Add(group.Key);
        Relayout();
    }

    public event EventHandler<AnnotationEntry>? EntryActivated;
    public event EventHandler<AnnotationEntry>? EditRequested;
    public event EventHandler<AnnotationEntry>? DeleteRequested;

    public void SelectEntry(AnnotationEntry entry)
    {
        selected = entry;
        if (entry is not null)
        {
            var group = groups.FirstOrDefault(g => g.Entries.Contains(entry));
            if (group is not null && collapsed.Remove(group.Key))
                Relayout();
        }

        if (entry is not null)
            EnsureVisible(entry);

        Invalidate();
    }

    private int Scale(int logical) => LogicalToDeviceUnits(logical);

    private void Relayout()
    {
        layoutWidth = Width;
        int height = ArrangeRows(Width - Scale(RightMargin));
        // Whether the vertical scrollbar is needed depends on the layout width it leaves;
        // withdraw it and re-wrap if so, so text ends at the scrollbar rather than under it.
        if (height > Height)
            height = ArrangeRows(Width - SystemInformation.VerticalScrollBarWidth - Scale(RightMargin));
        AutoScrollMinSize = new Size(0, height);
        Invalidate();
    }

    /// <summary>Places every row top-to-bottom for the given right edge and returns the total height.</summary>
    private int ArrangeRows(int right)
    {
        rows.Clear();
        int y = 0;
        int indent = Scale(LeftMargin);
        int width = Math.Max(Scale(40), right - indent);

        foreach (var group in groups)
        {
            rows.Add(new Row(group, null, y, Scale(HeaderHeight), []));
            y += Scale(HeaderHeight);
            if (collapsed.Contains(group.Key))
                continue;

            foreach (var entry in group.Entries)
            {
                List<string> lines;
                if (string.IsNullOrWhiteSpace(entry.Contents))
                    lines = entry.Excerpt.Length > 0 ? [FitLine(entry.Excerpt, Font, width)] : [];
                else
                    lines = Wrap(entry.Contents, width, Font);

                int height = Scale(EntryPadding) * 2 + Scale(IconSize) + (lines.Count > 0 ? Scale(4) + lines.Count * Scale(LineHeight) : 0);
                rows.Add(new Row(group, entry, y, height, lines));
                y += height;
            }
        }

        return y;
    }

    /// <summary>Width of <paramref name="text"/> without the leading/trailing bearing its first and last glyph carry.</summary>
    private static int TextWidth(string text, Font font) => TextRenderer.MeasureText(text, font, new Size(int.MaxValue, int.MaxValue), TextFlags).Width;

    /// <summary>Word wrap; a single overlong token is still broken by characters; long text ends in an ellipsis.</summary>
    private static List<string> Wrap(string text, int width, Font font)
    {
        var result = new List<string>();
        foreach (string raw in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            string line = string.Empty;
            foreach (string word in raw.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string candidate = line.Length == 0 ? word : line + " " + word;
                if (TextWidth(candidate, font) <= width)
                {
                    line = candidate;
                    continue;
                }

                if (line.Length > 0)
                    result.Add(line);
                line = word;
                while (line.Length > 1 && TextWidth(line, font) > width)
                {
                    int count = 1;
                    while (count < line.Length && TextWidth(line[..(count + 1)], font) <= width)
                        count++;
                    result.Add(line[..count]);
                    line = line[count..];
                }
            }

            result.Add(line);
            if (result.Count > MaxTextLines)
                break;
        }

        while (result.Count > 1 && result[^1].Length == 0)
            result.RemoveAt(result.Count - 1);
        if (result.Count > MaxTextLines)
        {
            result.RemoveRange(MaxTextLines, result.Count - MaxTextLines);
            string last = result[^1];
            while (last.Length > 0 && TextWidth(last + "…", font) > width)
                last = last[..^1];
            result[^1] = last.TrimEnd() + "…";
        }

        return result;
    }

    private Rectangle RowBounds(Row row) => new(0, row.Top + AutoScrollPosition.Y, ClientSize.Width, row.Height);

    private int RowAt(Point point)
    {
        for (int i = 0; i < rows.Count; i++)
        {
            if (RowBounds(rows[i]).Contains(point))
                return i;
        }

        return -1;
    }

    private void UpdateFonts()
    {
        boldFont?.Dispose();
        smallFont?.Dispose();
        boldFont = new Font(Font, FontStyle.Bold);
        smallFont = new Font(Font.FontFamily, Font.SizeInPoints * 0.9f);
    }

    protected override void OnCreateControl()
    {
        base.OnCreateControl();
        if (boldFont is null)
        {
            UpdateFonts();
            Relayout();
        }
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        if (Width != layoutWidth)
            Relayout();
    }

    protected override void OnFontChanged(EventArgs e)
    {
        base.OnFontChanged(e);
        UpdateFonts();
        Relayout();
    }

#if NET
    protected override void OnDpiChangedAfterParent(EventArgs e)
    {
        base.OnDpiChangedAfterParent(e);
        Relayout();
    }
#endif

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            boldFont?.Dispose();
            smallFont?.Dispose();
        }

        base.Dispose(disposing);
    }

    // -- Painting -------------------------------------------------------------

    /// <summary>Symbol glyph for an annotation subtype code.</summary>
    private static char GlyphOf(int subtype) => subtype switch
    {
        AnnotationAccess.Text => '\uE90A',
        AnnotationAccess.FreeText => 'T',
        >= AnnotationAccess.Highlight and <= AnnotationAccess.StrikeOut => '\uE7E6',
        AnnotationAccess.Stamp => '\uE7C1',
        AnnotationAccess.Ink => '\uE76D',
        AnnotationAccess.FileAttachment => '\uE723',
        _ => '\uE70F'
    };

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        var g = e.Graphics;
        if (boldFont is null)
            UpdateFonts();

        if (rows.Count == 0)
        {
            if (EmptyText.Length > 0)
                TextRenderer.DrawText(g, EmptyText, Font, new Point(Scale(LeftMargin), Scale(EntryPadding)), SystemColors.GrayText, TextFlags);
            return;
        }

        for (int i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            var bounds = RowBounds(row);
            if (bounds.Bottom < e.ClipRectangle.Top)
                continue;
            if (bounds.Top > e.ClipRectangle.Bottom)
                break;

            if (row.Entry is null)
                PaintHeader(g, row, bounds, i == hover);
            else
                PaintEntry(g, row, row.Entry, bounds, i == hover);
        }
    }

    private void PaintHeader(Graphics g, Row row, Rectangle bounds, bool hot)
    {
        using (var background = new SolidBrush(hot ? HoverBackColor : HeaderBackColor))
            g.FillRectangle(background, bounds);

        int textTop = bounds.Y + (bounds.Height - boldFont!.Height) / 2;
        TextRenderer.DrawText(g, row.Group.Header, boldFont, new Point(Scale(LeftMargin), textTop), ForeColor, TextFlags);

        var marker = new Rectangle(bounds.Right - Scale(RightMargin) - Scale(16), bounds.Y, Scale(16), bounds.Height);
        string count = row.Group.Entries.Count.ToString(System.Globalization.CultureInfo.CurrentCulture);
        int countWidth = TextWidth(count, Font);
        TextRenderer.DrawText(g, count, Font, new Point(marker.Left - Scale(6) - countWidth, bounds.Y + (bounds.Height - Font.Height) / 2), SecondaryForeColor, TextFlags);
        ToolbarIcons.DrawExpander(g, marker, !collapsed.Contains(row.Group.Key), ForeColor, DeviceDpi / 96f);
    }

    private void PaintEntry(Graphics g, Row row, AnnotationEntry entry, Rectangle bounds, bool hot)
    {
        var background = entry == selected ? SelectionBackColor : hot ? HoverBackColor : Color.Empty;
        if (background != Color.Empty)
        {
            using var brush = new SolidBrush(background);
            g.FillRectangle(brush, bounds);
        }

        int left = Scale(LeftMargin);
        int top = bounds.Y + Scale(EntryPadding);
        var icon = new Rectangle(left, top, Scale(IconSize), Scale(IconSize));
        PaintIcon(g, icon, entry);

        int x = icon.Right + Scale(IconGap);
        if (entry.Author.Length > 0)
        {
            string author = Ellipsize(entry.Author, boldFont!, Math.Max(Scale(LineHeight), bounds.Width - x - Scale(RightMargin) - Scale(90)));
            TextRenderer.DrawText(g, author, boldFont!, new Point(x, icon.Y + (icon.Height - boldFont!.Height) / 2), ForeColor, TextFlags);
            x += TextWidth(author, boldFont) + Scale(8);
        }

        string kind = TypeName(entry) + (entry.Modified is { } date ? " · " + date.ToString("g", System.Globalization.CultureInfo.CurrentCulture) : string.Empty);
        TextRenderer.DrawText(g, Ellipsize(kind, smallFont!, Math.Max(0, bounds.Width - x - Scale(RightMargin))), smallFont!,
            new Point(x, icon.Y + (icon.Height - smallFont!.Height) / 2), SecondaryForeColor, TextFlags);

        int y = icon.Bottom + Scale(4) + (Scale(LineHeight) - Font.Height) / 2;
        foreach (string line in row.Lines)
        {
            TextRenderer.DrawText(g, line, Font, new Point(left, y), ForeColor, TextFlags);
            y += Scale(LineHeight);
        }
    }

    private static string FitLine(string text, Font font, int width)
    {
        if (TextWidth(text, font) <= width)
            return text;

        (int low, int high) = (0, text.Length - 1);
        while (low < high)
        {
            int mid = (low + high + 1) / 2;
            if (TextWidth(string.Concat(text.AsSpan(0, mid), "…"), font) <= width)
                low = mid;
            else
                high = mid - 1;
        }

        return string.Concat(text.AsSpan(0, low).TrimEnd(), "…");
    }

    private static string Ellipsize(string text, Font font, int width)
    {
        if (TextWidth(text, font) <= width)
            return text;
        while (text.Length > 1 && TextWidth(text + "…", font) > width)
            text = text[..^1];
        return text + "…";
    }

    private static void PaintIcon(Graphics g, Rectangle icon, AnnotationEntry entry)
    {
        var fill = entry.Color ?? Color.FromArgb(0x6E, 0x6E, 0x6E);
        double luminance = (0.299 * fill.R + 0.587 * fill.G + 0.114 * fill.B) / 255;
        var glyphColor = luminance > 0.6 ? Color.FromArgb(0x28, 0x28, 0x28) : Color.White;

        var smoothing = g.SmoothingMode;
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        using (var brush = new SolidBrush(fill))
            g.FillEllipse(brush, icon);
        if (luminance > 0.92)
        {
            using var rim = new Pen(Color.FromArgb(0xB4, 0xB4, 0xB4));
            g.DrawEllipse(rim, icon);
        }
        g.SmoothingMode = smoothing;

        char glyph = GlyphOf(entry.Subtype);

        var hint = g.TextRenderingHint;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        using var textBrush = new SolidBrush(glyphColor);
        if (glyph is 'T' || !ToolbarIcons.FontAvailable)
        {
            using var font = new Font("Segoe UI", icon.Height * 0.5f, FontStyle.Bold, GraphicsUnit.Pixel);
            g.DrawString(glyph == 'T' ? "T" : "•", font, textBrush, icon, format);
        }
        else if (ToolbarIcons.GlyphFont((int)(icon.Height * 0.55f)) is { } symbol)
        {
            g.DrawString(glyph.ToString(), symbol, textBrush, icon, format);
        }

        g.TextRenderingHint = hint;
    }

    // -- Basic interaction --------------------------------------------------

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        int index = RowAt(e.Location);
        if (index == hover)
            return;
        hover = index;
        Cursor = index >= 0 ? Cursors.Hand : Cursors.Default;
        Invalidate();
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        hover = -1;
        Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        Focus();
        int index = RowAt(e.Location);
        if (index < 0)
            return;

        var row = rows[index];
        if (row.Entry is null)
        {
            if (e.Button == MouseButtons.Left)
                Toggle(row.Group);
            return;
        }

        if (e.Button == MouseButtons.Left && e.Clicks == 2)
        {
            EditRequested?.Invoke(this, row.Entry);
            return;
        }

        if (e.Button is MouseButtons.Left or MouseButtons.Right)
            Select(row.Entry, true);
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        Invalidate();
    }

    protected override void OnScroll(ScrollEventArgs se)
    {
        base.OnScroll(se);
        Invalidate();
    }

    protected override bool IsInputKey(Keys keyData) =>
        keyData is Keys.Enter or Keys.Up or Keys.Down or Keys.PageUp or Keys.PageDown or Keys.Home or Keys.End or Keys.Left or Keys.Right or Keys.Delete
        || base.IsInputKey(keyData);

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        var entries = rows.Where(r => r.Entry is not null).Select(r => r.Entry!).ToList();
        int index = selected is null ? -1 : entries.IndexOf(selected);
        int page = Math.Max(1, ClientSize.Height / Math.Max(1, Scale(80)));

        switch (e.KeyData)
        {
            case Keys.Up when entries.Count > 0:
                Select(entries[Math.Max(0, index - 1)], true);
                break;
            case Keys.Down when entries.Count > 0:
                Select(entries[Math.Min(entries.Count - 1, index + 1)], true);
                break;
            case Keys.PageUp when entries.Count > 0:
                Select(entries[Math.Max(0, index - page)], true);
                break;
            case Keys.PageDown when entries.Count > 0:
                Select(entries[Math.Min(entries.Count - 1, Math.Max(0, index) + page)], true);
                break;
            case Keys.Home when entries.Count > 0:
                Select(entries[0], true);
                break;
            case Keys.End when entries.Count > 0:
                Select(entries[^1], true);
                break;
            case Keys.Left when GroupOf(selected) is { } open && !collapsed.Contains(open.Key):
                Toggle(open);
                break;
            case Keys.Right when GroupOf(selected) is { } closed && collapsed.Contains(closed.Key):
                Toggle(closed);
                break;
            case Keys.Enter when selected is not null:
                EditRequested?.Invoke(this, selected);
                break;
            case Keys.Delete when selected is not null:
                DeleteRequested?.Invoke(this, selected);
                break;
            default:
                return;
        }

        e.Handled = e.SuppressKeyPress = true;
    }

    private AnnotationGroup? GroupOf(AnnotationEntry? entry) =>
        entry is null ? null : groups.FirstOrDefault(g => g.Entries.Contains(entry));

    private void Select(AnnotationEntry entry, bool activate)
    {
        selected = entry;
        EnsureVisible(entry);
        Invalidate();
        if (activate)
            EntryActivated?.Invoke(this, entry);
    }

    private void Toggle(AnnotationGroup group)
    {
        if (!collapsed.Remove(group.Key))
            collapsed.Add(group.Key);
        Relayout();
    }

    private void EnsureVisible(AnnotationEntry entry)
    {
        var row = rows.FirstOrDefault(r => r.Entry == entry);
        if (row is null)
            return;
        int top = row.Top + AutoScrollPosition.Y;
        if (top < 0)
            AutoScrollPosition = new Point(0, row.Top);
        else if (top + row.Height > ClientSize.Height)
            AutoScrollPosition = new Point(0, row.Top + row.Height - ClientSize.Height);
        Invalidate();
    }

    private sealed record Row(AnnotationGroup Group, AnnotationEntry? Entry, int Top, int Height, List<string> Lines);
}
