using PDFLight.Classes;
using PDFLight.Controls;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace PDFLight.Viewer;

/// <summary>The attachment list: a flicker-free scrolling list that shows each attachment's type icon, its name and a second
/// "size · modified" line. Selection and hover colors, the secondary text color and the empty-state text are configurable.</summary>
internal sealed class AttachmentListView : ScrollableControl
{
    #region State

    /// <summary>The vertical padding above and below a row's content, in logical units.</summary>
    private const int RowPadding = 8;

    /// <summary>The space left of the icon, in logical units.</summary>
    private const int LeftMargin = 12;

    /// <summary>The space right of the text, in logical units.</summary>
    private const int RightMargin = 10;

    /// <summary>The edge length of the type icon, in logical units.</summary>
    private const int IconSize = 32;

    /// <summary>The space between icon and text, in logical units.</summary>
    private const int IconGap = 10;

    /// <summary>The flags used to measure and draw all text of the list.</summary>
    private const TextFormatFlags TextFlags = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;

    /// <summary>The displayed items, in document order.</summary>
    private readonly List<AttachmentEntry> entries = [];

    /// <summary>The attachment that is highlighted with the keyboard or by a click.</summary>
    private AttachmentEntry? selected;

    /// <summary>The row index under the mouse pointer; -1 when the pointer is outside the list.</summary>
    private int hover = -1;

    /// <summary>The default size and date font that matches the label font at 90%.</summary>
    private Font? smallFont;

    #region Selection and attachment colors

    /// <summary>The background color of the chosen (selected) attachment.</summary>
    private Color selectionBackColor = Color.FromArgb(0xCC, 0xE4, 0xF7);

    /// <summary>The background color of an attachment under the mouse pointer.</summary>
    private Color hoverBackColor = Color.FromArgb(0xE5, 0xF3, 0xFF);

    /// <summary>The color of an attachment's size and date.</summary>
    private Color secondaryForeColor = SystemColors.GrayText;

    /// <summary>The text that is drawn when there are no attachments to show.</summary>
    private string emptyText = string.Empty;

    #endregion

    #endregion State

    /// <summary>Initializes a new instance of the <see cref="AttachmentListView"/> class.</summary>
    public AttachmentListView()
    {
        // Double buffering matters because every hover change repaints the whole client area.
        DoubleBuffered = true;

        AutoScroll = true;

        // Selectable lets the list take focus for keyboard navigation. ResizeRedraw is needed
        // because row width and ellipsizing depend on the client width.
        SetStyle(ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
    }

    #region Properties

    /// <summary>Gets or sets the background color of the selected attachment.</summary>
    /// <value>The background color of the chosen attachment.</value>
    [Category("Darstellung"), DefaultValue(typeof(Color), "204, 228, 247"),
     Description("Hintergrund des gewählten Eintrags.")]
    public Color SelectionBackColor
    {
        get => selectionBackColor;
        set
        {
            selectionBackColor = value;
            Invalidate();
        }
    }

    /// <summary>Gets or sets the background color of the attachment under the mouse pointer.</summary>
    /// <value>The hover background color.</value>
    [Category("Darstellung"), DefaultValue(typeof(Color), "229, 243, 255"), Description("Hintergrund des Eintrags unter der Maus.")]
    public Color HoverBackColor
    {
        get => hoverBackColor;
        set
        {
            hoverBackColor = value;
            Invalidate();
        }
    }

    /// <summary>Gets or sets the color of an attachment's size and date.</summary>
    /// <value>The foreground color of an attachment details line.</value>
    [Category("Darstellung"), DefaultValue(typeof(Color), "GrayText"), Description("Farbe für Größe und Datum.")]
    public Color SecondaryForeColor
    {
        get => secondaryForeColor;
        set
        {
            secondaryForeColor = value;
            Invalidate();
        }
    }

    /// <summary>Gets or sets the text that is drawn when there are no attachments to show.</summary>
    /// <value>The text to show; or an empty string to show nothing.</value>
    [Category("Darstellung"), DefaultValue(""), Description("Text, der ohne Einträge erscheint.")]
    public string EmptyText
    {
        get => emptyText;
        set
        {
            emptyText = value;
            Invalidate();
        }
    }

    /// <summary>Gets the selected attachment.</summary>
    /// <value>The selected attachment; or <see langword="null"/> when none is selected.</value>
    [Browsable(false)]
    public AttachmentEntry? SelectedEntry => selected;

    /// <summary>Gets the entries that are currently displayed, in document order.</summary>
    /// <value>Read only list of the displayed attachments.</value>
    [Browsable(false)]
    public IReadOnlyList<AttachmentEntry> Entries => entries;
    #endregion Properties

    #region Public API

    /// <summary>Occurs when the user asks to open an attachment with a double click or Enter.</summary>
    public event EventHandler<AttachmentEntry>? OpenRequested;

    /// <summary>Occurs when the selected attachment changes.</summary>
    public event EventHandler? SelectionChanged;

    #region Methods

    /// <summary>Replaces the displayed attachments, keeping the chosen attachment by name when it is still there.</summary>
    /// <param name="value">The attachments to show, in document order.</param>
    public void SetEntries(IReadOnlyList<AttachmentEntry> value)
    {
        var old = selected?.Name;

        entries.Clear();

        entries.AddRange(value);

        // The new entries are different objects, so the selection is matched by name. With
        // duplicate names the first match wins. An entry whose size or date changed stays
        // selected.
        selected = old is null ? null : entries.FirstOrDefault(e => e.Name == old);

        // The old hover index may now be out of range or point at a different entry.
        hover = -1;

        Relayout();

        // This is raised on every call, even when the same name was reselected.
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Selects the first attachment that is called <paramref name="name"/>, when there is one.</summary>
    /// <param name="name">The display name of the attachment to select.</param>
    public void SelectByName(string name)
    {
        if (entries.FirstOrDefault(e => e.Name == name) is { } entry)
        {
            Select(entry);
        }
    }

    #endregion Methods

    #endregion Public API

    #region Layout

    /// <summary>Converts a logical 96 dpi unit into the current device's units for hi-DPI rendering. </summary>
    /// <param name="logical">The logical 96 dpi unit value which may be converted to the device-specific DPI scale.</param> <returns>The device unit value.</returns>
    private int Scale(int logical) => LogicalToDeviceUnits(logical);

    /// <summary>Gets the height of a row (name and details lines) in device units.</summary>
    /// <value>The pixel height of one attachment row.</value>
    private int RowHeight => (2 * Scale(RowPadding)) + Math.Max(Scale(IconSize), this.Font.Height + Scale(4) + (smallFont ?? Font).Height);

    /// <summary>Recomputes the scrolling area from the current row set and redraws.</summary>
    private void Relayout()
    {
        // The width is 0 so only a vertical scrollbar appears; rows always span the client width.
        AutoScrollMinSize = new(0, entries.Count * RowHeight);

        Invalidate();
    }

    /// <summary>Gets the screen bounds of the row at <paramref name="index"/>.</summary>
    /// <param name="index">The row index inspected by the mouse and paint operations.</param> <returns>The row bounds.</returns>
    private Rectangle RowBounds(int index)
        => new(0, (index * RowHeight) + AutoScrollPosition.Y, ClientSize.Width, RowHeight);

    /// <summary>Gets the index of the row under <paramref name="point"/>; -1 when there is none.</summary>
    /// <param name="point">The client coordinate being tested for a row index.</param> <returns>The row index; or -1 when outside the rows.</returns>
    private int RowAt(Point point)
    {
        if (entries.Count == 0)
        {
            return -1;
        }

        // The Math.Max guard prevents division by zero if RowHeight is ever 0.
        var index = (point.Y - AutoScrollPosition.Y) / Math.Max(1, RowHeight);

        // Integer division truncates toward zero, so a point just above the content would give row
        // 0. Points above the first row and below the last both yield -1.
        return point.Y < AutoScrollPosition.Y || index >= entries.Count ? -1 : index;
    }
    #endregion Layout

    #region Fonts

    /// <summary>Creates the size and date font that matches the label font at 90%.</summary>
    private void UpdateFonts()
    {
        // The previous small font is disposed before it is replaced, because the list owns it.
        smallFont?.Dispose();

        // Font(FontFamily, float) takes points, e.g. 9 pt becomes 8.1 pt.
        smallFont = new(Font.FontFamily, Font.SizeInPoints * 0.9f);
    }

    #region Events

    /// <summary>Creates the size and date font once the control is created.</summary>
    protected override void OnCreateControl()
    {
        base.OnCreateControl();

        if (smallFont is null)
        {
            UpdateFonts();
            // Creating smallFont changes RowHeight, so the scroll area has to be recomputed.
            Relayout();
        }
    }

    /// <summary>Handles the <see cref="Control.FontChanged"/> event whenever the font property of the control is changed.</summary>
    /// <param name="e"> A <see cref="EventArgs"/> that contains the event data.</param>
    protected override void OnFontChanged(EventArgs e)
    {
        base.OnFontChanged(e);

        UpdateFonts();
        Relayout();
    }

    /// <summary>Recomputes the layout after the DPI changed.</summary>
#if NET
    protected override void OnDpiChangedAfterParent(EventArgs e)
    {
        base.OnDpiChangedAfterParent(e);

        Relayout();
    }
#endif

    /// <summary>Releases the fonts the list created itself.</summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            smallFont?.Dispose();
        }

        base.Dispose(disposing);
    }

    #endregion Events

    #endregion Fonts

    #region Drawing

    /// <summary>Gets the second line of an entry: "size · date" with only the parts the PDF recorded.</summary>
    /// <param name="entry">The entry whose size and date text is built.</param> <returns>A localized date/size line.</returns>
    internal static string Details(AttachmentEntry entry)
    {
        List<string> parts = new(2);

        // A negative size means the size is unrecorded; a size of 0 is still shown. With neither a
        // size nor a date, the line is empty.
        if (entry.Size >= 0)
        {
            parts.Add(FileUtil.FormatSize(entry.Size));
        }

        if (entry.Modified is { } date)
        {
            parts.Add(date.ToString("g", CultureInfo.CurrentCulture));
        }

        return string.Join(" · ", parts);
    }

    /// <summary>Paints the visible rows.</summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        var g = e.Graphics;

        // PaintEntry relies on smallFont being non-null, and painting can come before
        // OnCreateControl.
        if (smallFont is null)
        {
            UpdateFonts();
        }

        if (entries.Count == 0)
        {
            if (EmptyText.Length > 0)
            {
                TextRenderer.DrawText(g, EmptyText, Font, new Point(Scale(LeftMargin), Scale(8)),
                                      SystemColors.GrayText, TextFlags);
            }

            return;
        }

        for (var i = 0; i < entries.Count; i++)
        {
            var bounds = RowBounds(i);

            // Rows run top to bottom, so rows above the clip are skipped and the loop stops at the
            // first row below it.
            if (bounds.Bottom < e.ClipRectangle.Top)
            {
                continue;
            }

            if (bounds.Top > e.ClipRectangle.Bottom)
            {
                break;
            }

            PaintEntry(g, entries[i], bounds, i == hover);
        }
    }

    /// <summary>Paints one entry: background, type icon, name and details.</summary>
    private void PaintEntry(Graphics g, AttachmentEntry entry, Rectangle bounds, bool hot)
    {
        // Records compare by value, so two entries with identical fields would both show as
        // selected.
        var back = entry == selected ? SelectionBackColor
                                     : hot ? HoverBackColor : Color.Empty;

        if (back != Color.Empty)
        {
            using SolidBrush brush = new(back);

            g.FillRectangle(brush, bounds);
        }

        // Logical sizes are scaled to the monitor's DPI so the icon and offsets stay proportionate on hi-DPI displays.
        var size = Scale(IconSize);
        // The icon is centred vertically in the row. The text is still placed after the icon's
        // slot when the lookup returns no icon, so names stay aligned.
        Rectangle iconRect = new(Scale(LeftMargin), bounds.Y + ((bounds.Height - size) / 2), size, size);

        if (ShellInfo.GetTypeIcon(Path.GetExtension(entry.Name), size) is { } icon)
        {
            g.DrawImage(icon, iconRect);
        }

        var textLeft = iconRect.Right + Scale(IconGap);
        // The width is at least 20 logical units, so a very narrow list never passes a negative
        // width to Ellipsize.
        var textWidth = Math.Max(Scale(20), bounds.Right - textLeft - Scale(RightMargin));
        Font small = smallFont!;
        // This uses the same 4-unit line gap as RowHeight, so the two text lines sit centred as a
        // block.
        var textHeight = Font.Height + Scale(4) + small.Height;
        var textTop = bounds.Y + ((bounds.Height - textHeight) / 2);

        // An empty name is shown as "?" so the row still has a visible first line.
        TextRenderer.DrawText(g, Ellipsize(entry.Name.Length > 0 ? entry.Name : "?", Font, textWidth),
                              Font, new Point(textLeft, textTop), ForeColor, TextFlags);

        TextRenderer.DrawText(g, Ellipsize(Details(entry), small, textWidth), small,
                              new Point(textLeft, textTop + Font.Height + Scale(4)), SecondaryForeColor, TextFlags);
    }

    /// <summary>Measures the width of one line of text with the list's standard text flags.</summary>
    /// <param name="text">The text being measured.</param>
    /// <param name="font">The font used to draw the text.</param> <returns>The pixel width.</returns>
    private static int TextWidth(string text, Font font)
        => TextRenderer.MeasureText(text, font, new(int.MaxValue, int.MaxValue), TextFlags).Width;

    /// <summary>Cuts <paramref name="text"/> with a trailing "…" so that it fits <paramref name="width"/> pixels (found by binary search).</summary>
    /// <param name="text">The full text candidate.</param> <param name="font">The font used to draw the text.</param>
    /// <param name="width">The available pixel width.</param>
    /// <returns>The original text or a shortened version with a trailing ellipsis.</returns>
    private static string Ellipsize(string text, Font font, int width)
    {
        if (TextWidth(text, font) <= width)
        {
            return text;
        }

        var low = 0;
        // The full text did not fit, so at most Length - 1 characters can stand before the "…".
        // For "Report.pdf" the search runs over 0..9.
        var high = text.Length - 1;

        while (low < high)
        {
            // Rounding mid up is what ends the loop: with low = 3 and high = 4, mid is 4, so low
            // or high always moves. Rounding down could leave low at mid forever.
            var mid = (low + high + 1) / 2;

            if (TextWidth(text[..mid] + "…", font) <= width)
            {
                low = mid;
            }
            else
            {
                high = mid - 1;
            }
        }

        // Trailing spaces are dropped so the "…" never follows a blank. When not even one
        // character fits, the result is "…" alone.
        return text[..low].TrimEnd() + "…";
    }
    #endregion Drawing

    #region Mouse and keyboard

    /// <summary>Tracks the hovered row and repaints when it changes.</summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);

        var hit = RowAt(e.Location);

        // Mouse moves arrive often, so the list repaints only when the row under the pointer
        // changes.
        if (hit == hover)
        {
            return;
        }

        hover = hit;

        Invalidate();
    }

    /// <summary>Clears the hover highlight when the pointer leaves the list.</summary>
    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);

        hover = -1;

        Invalidate();
    }

    /// <summary>Selects the row under a click and opens it with a double click.</summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);

        // Focus is taken even when the click misses every row, so the arrow keys work afterwards.
        Focus();

        var index = RowAt(e.Location);

        if (index < 0)
        {
            return;
        }

        var entry = entries[index];

        // The first click of a double click has already selected the row. Returning here opens the
        // entry without selecting it again.
        if (e.Button == MouseButtons.Left && e.Clicks == 2)
        {
            OpenRequested?.Invoke(this, entry);

            return;
        }

        if (e.Button is MouseButtons.Left or MouseButtons.Right)
        {
            Select(entry);
        }
    }

    /// <summary>Repaints after the wheel scrolled the list.</summary>
    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);

        // Rows are drawn offset by AutoScrollPosition, so after a scroll the whole list is
        // redrawn.
        Invalidate();
    }

    /// <summary>Repaints after the scrollbar moved.</summary>
    protected override void OnScroll(ScrollEventArgs se)
    {
        base.OnScroll(se);

        Invalidate();
    }

    /// <summary>Claims the navigation keys so the container never steals them.</summary>
    /// <param name="keyData">The key being evaluated by Windows input processing.</param>
    protected override bool IsInputKey(Keys keyData)
        => keyData is Keys.Up or Keys.Down or Keys.Home or Keys.End or Keys.PageUp
                   or Keys.PageDown or Keys.Enter || base.IsInputKey(keyData);

    /// <summary>Handles arrow, page, home/end and Enter navigation.</summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);

        if (entries.Count == 0)
        {
            return;
        }

        // -1 means nothing is selected. Then Up, Down, PageUp and PageDown all start from the
        // first row: for example, Down selects index 0.
        var index = selected is null ? -1 : entries.IndexOf(selected);
        // The page is the number of whole rows that fit, at least 1; e.g. 300 / 49 = 6.
        var page = Math.Max(1, ClientSize.Height / Math.Max(1, RowHeight));

        switch (e.KeyData)
        {
            case Keys.Up: Select(entries[Math.Max(0, index - 1)]); break;
            case Keys.Down: Select(entries[Math.Min(entries.Count - 1, index + 1)]); break;
            case Keys.PageUp: Select(entries[Math.Max(0, index - page)]); break;
            case Keys.PageDown: Select(entries[Math.Min(entries.Count - 1, Math.Max(0, index) + page)]); break;
            case Keys.Home: Select(entries[0]); break;
            case Keys.End: Select(entries[^1]); break;
            case Keys.Enter when selected is not null: OpenRequested?.Invoke(this, selected); break;
            // Unhandled keys, and Enter with no selection, return without marking the event
            // handled.
            default: return;
        }

        e.Handled = e.SuppressKeyPress = true;
    }

    #endregion Mouse and keyboard

    #region Selection

    /// <summary>Selects an entry, scrolls it into view and notifies when the choice changed.</summary>
    /// <param name="entry">The entry selected by the current interaction.</param>
    private void Select(AttachmentEntry entry)
    {
        // The comparison is made before assigning. Reselecting the same entry still scrolls it
        // into view but raises no event.
        var changed = selected != entry;

        selected = entry;

        var index = entries.IndexOf(entry);
        var top = (index * RowHeight) + AutoScrollPosition.Y;

        // AutoScrollPosition is set with positive offsets but read back negative. A row above the
        // view is aligned to the top edge.
        if (top < 0)
        {
            AutoScrollPosition = new(0, index * RowHeight);
        }
        else if (top + RowHeight > ClientSize.Height)
        {
            // A row below the view is aligned to the bottom edge, e.g. index 6, height 49, client
            // 300: 7·49 − 300 = 43.
            AutoScrollPosition = new(0, ((index + 1) * RowHeight) - ClientSize.Height);
        }

        Invalidate();

        if (changed)
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
#endregion Selection
