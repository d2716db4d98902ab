using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PDFLight.Classes;
using PDFLight.Viewer;

namespace PDFLight.Controls;

/// <summary>
/// The Summary side panel: a preset menu, the Gemini answer (Markdown rendered into a
/// RichTextBox with headings, lists and emphasis), a follow-up question box and
/// copy/save actions.
/// </summary>
public partial class SummaryPanel : UserControl
{
    public event EventHandler? RunRequested;

    public event EventHandler? CancelRequested;

    public event EventHandler<string>? QuestionAsked;

    public event EventHandler<int>? PageRequested;

    public event EventHandler? SaveRequested;

    public event EventHandler? ClearRequested;

    /// <summary>Creates the panel and applies the UI language.</summary>
    public SummaryPanel()
    {
        InitializeComponent();
        Lng.Apply(this);

        for (int i = 0; i < SummaryPresets.All.Length; i++)
        {
            ToolStripMenuItem item = new(Lng.T(SummaryPresets.All[i].Name)) { Tag = i };
            item.Click += PresetItem_Click;
            ddPreset.DropDownItems.Add(item);
        }
        textQuestion.PlaceholderText = TextBoxMargins.Placeholder(Lng.T("Frage zum Dokument…"));
        toolTip.SetToolTip(btnAsk, Lng.T("Frage senden (Eingabe)"));

        string disclaimer = Lng.T("KI-Antworten können unrichtig sein.");
        string terms = Lng.T("Nutzungsbedingungen");
        linkDisclaimer.Text = disclaimer + " " + terms;
        linkDisclaimer.LinkArea = new LinkArea(disclaimer.Length + 1, terms.Length);

        SelectPreset(0);
        UpdateButtons();
    }

    /// <summary>Whether page citations in answers are shown as links; otherwise they are
    /// removed from the text.</summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool PageLinks { get; set; } = true;

    /// <summary>The selected preset index.</summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int PresetIndex { get; private set; }

    /// <summary>Whether an AI request is currently running.</summary>
    [Browsable(false)]
    public bool Busy => kind == Kind.Busy;

    /// <summary>Whether keyboard focus is inside the panel.</summary>
    [Browsable(false)]
    public bool TextFocused => textQuestion.Focused || richText.Focused;

    /// <summary>Selects the preset with the given index.</summary>
    public void SelectPreset(int index)
    {
        PresetIndex = Math.Clamp(index, 0, SummaryPresets.All.Length - 1);
        ddPreset.Text = Lng.T(SummaryPresets.All[PresetIndex].Name);
        foreach (ToolStripMenuItem item in ddPreset.DropDownItems)
            item.Checked = (int)item.Tag! == PresetIndex;
    }

    /// <summary>Shows the thread and rebuilds the follow-up suggestions. <paramref name="scrollTo"/>:
    /// -1 keeps the position (or stays at the top for a new thread), <see cref="ScrollToEnd"/>
    /// goes to the newest turn, anything else to that turn's heading.</summary>
    public void ShowThread(IReadOnlyList<SummaryTurnView> thread, IReadOnlyList<string> questions, string footerText, int scrollTo = -1)
    {
        turns = thread;
        followUps = questions;
        footer = footerText;
        scrollToTurn = scrollTo;
        status = string.Empty;
        pendingHeading = null;
        pendingMarkdown = string.Empty;
        kind = Kind.Idle;
        Render();
        UpdateButtons();
    }

    /// <summary>Shows the running state, an error or a short info line after everything
    /// shown so far; <paramref name="heading"/> labels the info line for a question.</summary>
    public void ShowStatus(string text, bool busy = false, bool error = false, string? heading = null)
    {
        Kind newKind = busy ? Kind.Busy : error ? Kind.Error : Kind.Idle;
        if (newKind == kind && text == status && heading == pendingHeading
            && pendingMarkdown.Length == 0 && richText.TextLength > 0)
            return; // re-asserts while the request runs
        bool wasBusy = renderedBusy && newKind == Kind.Busy;
        status = text;
        kind = newKind;
        pendingHeading = heading;
        pendingMarkdown = string.Empty;
        scrollToTurn = ScrollToEnd; // while running, watch the newest turn grow
        if (wasBusy)
            UpdateTail(false);
        else
            Render();
        UpdateButtons();
    }

    /// <summary>Shows the streamed question draft under its heading while the request runs.</summary>
    public void ShowPending(string heading, string partialMarkdown)
    {
        bool fromScratch = pendingMarkdown.Length == 0;
        status = string.Empty;
        kind = Kind.Busy;
        pendingHeading = heading;
        pendingMarkdown = partialMarkdown;
        scrollToTurn = ScrollToPending; // keep the question on top; the answer streams below
        if (renderedBusy)
            UpdateTail(fromScratch);
        else
            Render();
        UpdateButtons();
    }

    /// <summary>Shows an info line in the result area.</summary>
    public void ShowMessage(string text) => ShowThreadless(text);

    private const int ScrollToEnd = int.MaxValue;
    private const int ScrollToPending = int.MinValue;

    private void ShowThreadless(string text)
    {
        turns = Array.Empty<SummaryTurnView>();
        followUps = Array.Empty<string>();
        footer = string.Empty;
        status = text;
        pendingHeading = null;
        pendingMarkdown = string.Empty;
        kind = Kind.Idle;
        scrollToTurn = -1;
        Render();
        UpdateButtons();
    }

    private void UpdateButtons()
    {
        bool busy = kind == Kind.Busy;
        string wanted = busy ? Lng.T("Abbrechen") : Lng.T("Erstellen");
        if (btnRun.Text != wanted)
        {
            btnRun.Text = wanted;
            btnRun.Image = RunIcon(busy);
            FitLabels();
        }
        btnRun.ToolTipText = busy ? Lng.T("Anfrage abbrechen") : Lng.T("Zusammenfassung erstellen");
        ddPreset.Enabled = !busy;
        btnCopy.Enabled = btnSave.Enabled = turns.Count > 0;
        btnClear.Enabled = turns.Count > 0 && !busy;
        textQuestion.Enabled = !busy;
        btnAsk.Enabled = !busy && textQuestion.Text.Trim().Length > 0;
    }

    /// <summary>Applies the viewer's current theme colors.</summary>
    public void ApplyTheme(bool dark, Color back, Color fore, Color secondary, Color icon, Color link, Color error, ToolStripRenderer renderer, ToolStripRenderer dropDownRenderer)
    {
        BackColor = panelBody.BackColor = richText.BackColor = panelAsk.BackColor = linkDisclaimer.BackColor = back;
        ForeColor = richText.ForeColor = fore;
        palette = new Palette(fore, secondary, link, error);
        iconColor = icon;

        foreach (ToolStrip strip in new[] { toolStripTop, toolStripActions })
        {
            strip.Renderer = renderer;
            strip.BackColor = back;
        }
        ddPreset.ForeColor = btnRun.ForeColor = btnCopy.ForeColor = btnSave.ForeColor = btnClear.ForeColor = fore;
        ddPreset.DropDown.Renderer = dropDownRenderer;

        textQuestion.BackColor = dark ? ViewerStripRenderer.FieldBackground : SystemColors.Window;
        textQuestion.ForeColor = dark ? ViewerStripRenderer.Foreground : SystemColors.WindowText;
        textQuestion.BorderStyle = dark ? BorderStyle.FixedSingle : BorderStyle.Fixed3D;
        TextBoxMargins.Keep(textQuestion, 2);
        btnAsk.BackColor = back;
        btnAsk.ForeColor = fore;
        btnAsk.FlatAppearance.MouseOverBackColor = dark ? Color.FromArgb(64, 64, 64) : Color.FromArgb(229, 229, 229);
        linkDisclaimer.ForeColor = secondary;
        linkDisclaimer.LinkColor = linkDisclaimer.ActiveLinkColor = linkDisclaimer.VisitedLinkColor = link;

        UpdateIcons();
        Render();
    }

    /// <summary>The small icon size in device pixels.</summary>
    private Size IconSize => new(LogicalToDeviceUnits(16), LogicalToDeviceUnits(16));

    /// <summary>Renders the toolbar and button glyphs from Segoe MDL2 Assets.</summary>
    private void UpdateIcons()
    {
        if (!ToolbarIcons.FontAvailable)
            return;

        Size size = IconSize;
        toolStripTop.ImageScalingSize = toolStripActions.ImageScalingSize = size;
        foreach ((ToolStripItem item, char glyph) in new[] { (btnCopy, '\uE8C8'), (btnSave, '\uE792'), (btnClear, '\uE72C') })
            item.Image = ToolbarIcons.Get(glyph, size, iconColor);
        btnRun.Image = RunIcon(kind == Kind.Busy);
        btnAsk.Image = ToolbarIcons.Get('\uE724', size, iconColor);
        btnAsk.Text = string.Empty;
        FitLabels();
    }

    /// <summary>The play icon for a fresh run, the cancel icon while one is running.</summary>
    private Image? RunIcon(bool busy)
        => ToolbarIcons.FontAvailable ? ToolbarIcons.Get(busy ? '\uE711' : '\uE768', IconSize, iconColor) : null;

    /// <summary>Icons and text on the wide toolbar buttons; the narrow panel keeps
    /// icons only and shows the text as tooltips.</summary>
    private void FitLabels()
    {
        if (!ToolbarIcons.FontAvailable || btnCopy.Image is null)
            return;
        FitLabels(toolStripTop, btnRun);
        FitLabels(toolStripActions, btnCopy, btnSave, btnClear);
    }

    /// <summary>Shows icon and text on the given items when the strip still fits the panel's
    /// width, icons only otherwise; a margin keeps the layout from flipping back and forth.</summary>
    private void FitLabels(ToolStrip strip, params ToolStripItem[] items)
    {
        bool wide = items.All(i => i.DisplayStyle == ToolStripItemDisplayStyle.ImageAndText);
        strip.SuspendLayout();
        try
        {
            foreach (ToolStripItem item in items)
                item.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            int width = strip.Padding.Horizontal + strip.Items.Cast<ToolStripItem>().Where(i => i.Available).Sum(i => i.GetPreferredSize(Size.Empty).Width + i.Margin.Horizontal);
            int reserved = wide ? 0 : LogicalToDeviceUnits(24);
            if (width + reserved > ClientSize.Width)
                foreach (ToolStripItem item in items)
                    item.DisplayStyle = ToolStripItemDisplayStyle.Image;
        }
        finally
        {
            strip.ResumeLayout();
        }
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        FitLabels();

        // The disclaimer line wraps, so its height follows the wrapped text.
        int width = Math.Max(40, ClientSize.Width - linkDisclaimer.Padding.Horizontal);
        Size textSize = TextRenderer.MeasureText(linkDisclaimer.Text, linkDisclaimer.Font, new Size(width, int.MaxValue), TextFormatFlags.WordBreak);
        int wanted = textSize.Height + linkDisclaimer.Padding.Vertical + LogicalToDeviceUnits(2);
        if (linkDisclaimer.Height != wanted)
            linkDisclaimer.Height = wanted;
    }

    private void BtnRun_Click(object? sender, EventArgs e)
    {
        if (kind == Kind.Busy)
            CancelRequested?.Invoke(this, EventArgs.Empty);
        else
            RunRequested?.Invoke(this, EventArgs.Empty);
    }

    private void PresetItem_Click(object? sender, EventArgs e)
    {
        if (sender is ToolStripMenuItem { Tag: int index })
            SelectPreset(index);
    }

    private void TextQuestion_TextChanged(object? sender, EventArgs e) => UpdateButtons();

    private void TextQuestion_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.Enter || e.Modifiers != Keys.None)
            return;
        e.SuppressKeyPress = true;
        Ask();
    }

    private void BtnAsk_Click(object? sender, EventArgs e) => Ask();

    private void Ask()
    {
        string question = textQuestion.Text.Trim();
        if (question.Length == 0 || kind == Kind.Busy)
            return;
        textQuestion.Clear();
        QuestionAsked?.Invoke(this, question);
    }

    private void BtnClear_Click(object? sender, EventArgs e) => ClearRequested?.Invoke(this, EventArgs.Empty);

    private void BtnSave_Click(object? sender, EventArgs e) => SaveRequested?.Invoke(this, EventArgs.Empty);

    private void BtnCopy_Click(object? sender, EventArgs e)
    {
        if (turns.Count == 0)
            return;
        DataObject data = new();
        data.SetData(DataFormats.Rtf, ExportRtf());
        data.SetData(DataFormats.UnicodeText, ExportMarkdown());
        try { Clipboard.SetDataObject(data, copy: true, retryTimes: 5, retryDelay: 50); }
        catch (ExternalException) { /* clipboard busy: ignore. */ }
    }

    /// <summary>Saves the rendered thread as a Word-readable RTF file.</summary>
    public void SaveRtf(string path) => File.WriteAllText(path, ExportRtf(), Encoding.ASCII);

    private string ExportRtf()
    {
        using RichTextBox box = new() { Font = richText.Font };
        Render(box, ExportPalette, export: true);
        return box.Rtf ?? string.Empty;
    }

    private string ExportMarkdown()
    {
        StringBuilder text = new();
        foreach (SummaryTurnView turn in turns)
        {
            if (text.Length > 0)
                text.AppendLine().AppendLine();
            text.AppendLine("## " + turn.Heading).AppendLine();
            text.Append(CitationRegex().Replace(WithoutCitations(turn.Markdown).Trim(), m => PageSymbol + PageNumbers(m)));
        }
        if (footer.Length > 0)
            text.AppendLine().AppendLine().Append(footer);
        return text.ToString();
    }

    /// <summary>Colors for copied and saved text.</summary>
    private static readonly Palette ExportPalette = new(Color.Black, Color.FromArgb(96, 96, 96), Color.FromArgb(0, 102, 204), Color.Firebrick);

    /// <summary>The theme colors the renderer uses.</summary>
    private sealed record Palette(Color Fore, Color Secondary, Color Link, Color Error);

    /// <summary>The cached fonts for one render.</summary>
    private sealed class Fonts : IDisposable
    {
        public readonly Font Bold, Italic, BoldItalic, Heading1, Heading2, Heading3, Gap, Small, Link, Base, PageSymbol;

        public Fonts(Font baseFont)
        {
            Bold = new Font(baseFont, FontStyle.Bold);
            Italic = new Font(baseFont, FontStyle.Italic);
            BoldItalic = new Font(baseFont, FontStyle.Bold | FontStyle.Italic);
            Heading1 = new Font(baseFont.FontFamily, baseFont.Size * 1.25f, FontStyle.Bold);
            Heading2 = new Font(baseFont.FontFamily, baseFont.Size * 1.12f, FontStyle.Bold);
            Heading3 = new Font(baseFont, FontStyle.Bold);
            Gap = new Font(baseFont.FontFamily, baseFont.Size * 0.5f);
            Small = new Font(baseFont.FontFamily, baseFont.Size * 0.9f);
            Link = new Font(baseFont, FontStyle.Underline);
            // Segoe UI Symbol carries the page icon (U+1F5CE); 🗎 is not in every host font.
            Base = baseFont;
            PageSymbol = SymbolFont(baseFont);
        }

        private static Font SymbolFont(Font baseFont)
        {
            Font candidate = new("Segoe UI Symbol", baseFont.Size, FontStyle.Underline);
            if (candidate.Name == "Segoe UI Symbol")
                return candidate;
            candidate.Dispose();
            return new Font(baseFont, FontStyle.Underline);
        }

        public void Dispose()
        {
            foreach (Font font in new[] { Bold, Italic, BoldItalic, Heading1, Heading2, Heading3, Gap, Small, Link, PageSymbol })
                font.Dispose();
        }
    }

    /// <summary>Appends Markdown to a RichTextBox.</summary>
    private sealed class MarkdownWriter(RichTextBox box, Fonts fonts, Palette colors, List<(int Start, int Length, int Page, string? Question)>? links, int indentStep, int indentBase, bool started = false)
    {
        private bool first = !started, pendingGap;

        public void RequestGap()
        {
            if (!first)
                pendingGap = true;
        }

        public void StartParagraph(int indent, int hanging, bool gapBefore)
        {
            if (!first)
            {
                Insert("\n", fonts.Base, colors.Fore);
                if (gapBefore || pendingGap)
                {
                    box.SelectionIndent = 0;
                    box.SelectionHangingIndent = 0;
                    Insert("\n", fonts.Gap, colors.Fore);
                }
            }
            box.Select(box.TextLength, 0);
            box.SelectionIndent = indent;
            box.SelectionHangingIndent = hanging;
            first = false;
            pendingGap = false;
        }

        public void Insert(string text, Font font, Color color)
        {
            box.Select(box.TextLength, 0);
            box.SelectionFont = font;
            box.SelectionColor = color;
            box.SelectedText = text;
        }

        public void InsertLink(string text, Font font, Color color, int page, string? question)
        {
            int start = box.TextLength;
            Insert(text, font, color);
            links?.Add((start, box.TextLength - start, page, question));
        }

        public void Write(string markdown)
        {
            foreach (string raw in markdown.Replace("\r\n", "\n").Split('\n'))
            {
                string line = raw.TrimEnd();
                string trimmed = line.TrimStart();
                if (trimmed.Length == 0 || RuleRegex().IsMatch(trimmed))
                {
                    RequestGap();
                    continue;
                }
                if (trimmed.StartsWith("```", StringComparison.Ordinal))
                    continue;
                if (trimmed.StartsWith('>'))
                    trimmed = trimmed.TrimStart('>').TrimStart();

                int level = (line.Length - line.TrimStart().Length) / 2;
                Match heading = HeadingRegex().Match(trimmed);
                if (heading.Success)
                {
                    int count = heading.Groups[1].Value.Length;
                    Font font = count switch { 1 => fonts.Heading1, 2 => fonts.Heading2, _ => fonts.Bold };
                    StartParagraph(0, 0, gapBefore: true);
                    Inline(heading.Groups[2].Value.Trim().Trim('*'), font, font, font, font);
                    continue;
                }
                Match bullet = BulletRegex().Match(trimmed);
                if (bullet.Success)
                {
                    string mark = level == 0 ? "• " : "◦ ";
                    int width = TextRenderer.MeasureText(mark, fonts.Base, Size.Empty, TextFormatFlags.NoPadding).Width;
                    StartParagraph(indentBase + level * indentStep, width, gapBefore: false);
                    Insert(mark, fonts.Base, colors.Fore);
                    Inline(bullet.Groups[1].Value, fonts.Base, fonts.Bold, fonts.Italic, fonts.BoldItalic);
                    continue;
                }
                Match number = NumberRegex().Match(trimmed);
                if (number.Success)
                {
                    string mark = number.Groups[1].Value + ". ";
                    int width = TextRenderer.MeasureText(mark, fonts.Base, Size.Empty, TextFormatFlags.NoPadding).Width;
                    StartParagraph(indentBase + level * indentStep, width, gapBefore: false);
                    Insert(mark, fonts.Base, colors.Fore);
                    Inline(number.Groups[2].Value, fonts.Base, fonts.Bold, fonts.Italic, fonts.BoldItalic);
                    continue;
                }
                StartParagraph(0, 0, gapBefore: false);
                Inline(trimmed, fonts.Base, fonts.Bold, fonts.Italic, fonts.BoldItalic);
            }
        }

        /// <summary>Writes inline markup; page citations become links.</summary>
        private void Inline(string text, Font regular, Font strong, Font emphasis, Font both)
        {
            int last = 0;
            foreach (Match inline in InlineRegex().Matches(text))
            {
                if (inline.Index > last)
                    Insert(text[last..inline.Index], regular, colors.Fore);
                if (inline.Groups["from"].Success)
                {
                    int start = box.TextLength;
                    Insert(PageSymbol, fonts.PageSymbol, colors.Link);
                    Insert(PageNumbers(inline), fonts.Link, colors.Link);
                    links?.Add((start, box.TextLength - start, int.Parse(inline.Groups["from"].Value, CultureInfo.InvariantCulture), null));
                }
                else if (inline.Groups["bi"].Success)
                    Insert(inline.Groups["bi"].Value, both, colors.Fore);
                else if (inline.Groups["b"].Success)
                    Insert(inline.Groups["b"].Value, strong, colors.Fore);
                else if (inline.Groups["b2"].Success)
                    Insert(inline.Groups["b2"].Value, strong, colors.Fore);
                else if (inline.Groups["i"].Success)
                    Insert(inline.Groups["i"].Value, emphasis, colors.Fore);
                else
                    Insert(inline.Groups["c"].Value, regular, colors.Fore);
                last = inline.Index + inline.Length;
            }
            if (last < text.Length)
                Insert(text[last..], regular, colors.Fore);
        }
    }

    /// <summary>The symbol in front of a page link. One UTF-16 unit (U+1F5CE took two, which Mono's
    /// RichTextBox counts as one, so every link after it was hit one character off).</summary>
    private const string PageSymbol = "\u25A4";

    /// <summary>One page citation in its variants: <c>[[p.46]]</c>, <c>[p. 46]</c> or a range.</summary>
    private const string Citation = @"\[\[?\s*p\.?\s*\d{1,5}(?:\s*[-–]\s*p?\.?\s*\d{1,5})?\s*\]\]?";

    /// <summary>One page citation or several separated by just a space or a comma, e.g.
    /// <c>[[p.46]], [[p.51]]</c> or <c>([[p.46]] [[p.51]])</c>.</summary>
    private const string Citations = Citation + @"(?:[ \t]*[,;]?[ \t]*" + Citation + ")*";

    /// <summary>A citation group, optionally in parentheses, with the whitespace before it,
    /// so no gap is left behind when it is removed.</summary>
    [GeneratedRegex(@"[ \t]*(?:\([ \t]*" + Citations + @"[ \t]*\)|" + Citations + ")")]
    private static partial Regex CitationGroupRegex();

    [GeneratedRegex(@"^(#{1,6})\s+(.*)$")] private static partial Regex HeadingRegex();
    [GeneratedRegex(@"^[-*+•]\s+(.*)$")] private static partial Regex BulletRegex();
    [GeneratedRegex(@"^(\d{1,3})[.)]\s+(.*)$")] private static partial Regex NumberRegex();
    [GeneratedRegex(@"^([-*_])(\s*\1){2,}$")] private static partial Regex RuleRegex();

    /// <summary>A page citation with its first and, for a range, its last page.</summary>
    [GeneratedRegex(@"\[\[?\s*p\.?\s*(?<from>\d{1,5})(?:\s*[-–]\s*p?\.?\s*(?<to>\d{1,5}))?\s*\]\]?")]
    private static partial Regex CitationRegex();

    [GeneratedRegex(@"\[\[?\s*p\.?\s*(?<from>\d{1,5})(?:\s*[-–]\s*p?\.?\s*(?<to>\d{1,5}))?\s*\]\]?|\*\*\*(?<bi>[^*]+)\*\*\*|\*\*(?<b>.+?)\*\*|__(?<b2>[^_]+)__|(?<![\w*])\*(?<i>[^*\s](?:[^*]*[^*\s])?)\*(?![\w*])|`(?<c>[^`]+)`")]
    private static partial Regex InlineRegex();

    private enum Kind { Idle, Busy, Error }

    private IReadOnlyList<SummaryTurnView> turns = Array.Empty<SummaryTurnView>();
    private IReadOnlyList<string> followUps = Array.Empty<string>();
    private string footer = string.Empty;
    private string status = string.Empty;
    private Kind kind;

    /// <summary>Heading of a running question whose answer streams in below it.</summary>
    private string? pendingHeading;

    /// <summary>Streamed draft of the running question's answer.</summary>
    private string pendingMarkdown = string.Empty;

    private Palette palette = new(SystemColors.WindowText, SystemColors.GrayText, Color.FromArgb(0, 102, 204), Color.Firebrick);
    private Color iconColor = Color.FromArgb(64, 64, 64);

    /// <summary>Page links by char range with their target, kept for hit-testing.</summary>
    private readonly List<(int Start, int Length, int Page, string? Question)> links = [];

    /// <summary>Where the rebuildable tail (the answer still being composed) starts, or -1.</summary>
    private int tailStart = -1;

    /// <summary>Where the running question's draft starts; scroll target.</summary>
    private int pendingStart;

    private bool renderedBusy;

    /// <summary>ScrollToEnd, ScrollToPending, or a turn index.</summary>
    private int scrollToTurn = -1;

    [LibraryImport("user32.dll", EntryPoint = "SendMessageW")]
    private static partial nint SendMessage(nint hWnd, uint msg, nint wParam, ref ScrollPoint lParam);

    private struct ScrollPoint { public int X, Y; }

    private const uint WM_SETREDRAW = 0x0B;
    private const uint EM_GETSCROLLPOS = 0x4DD;
    private const uint EM_SETSCROLLPOS = 0x4DE;

    /// <summary>Turns drawing of the text box off and on around a rebuild, so the
    /// changing text does not flicker.</summary>
    private void SetRedraw(bool on)
    {
        if (!richText.IsHandleCreated)
            return;
        NativeMethods.SendMessage(richText.Handle, WM_SETREDRAW, on ? 1 : 0, 0);
        if (on)
            richText.Invalidate();
    }

    /// <summary>Remembers the viewed scroll position across a rebuild.</summary>
    private ScrollPoint GetScrollPosition()
    {
        ScrollPoint point = default;
        if (richText.IsHandleCreated)
            SendMessage(richText.Handle, EM_GETSCROLLPOS, 0, ref point);
        return point;
    }

    private void SetScrollPosition(ScrollPoint point)
    {
        if (richText.IsHandleCreated)
            SendMessage(richText.Handle, EM_SETSCROLLPOS, 0, ref point);
    }

    /// <summary>Renders the whole thread; returns each turn's start for scrolling.</summary>
    private List<int> Render(RichTextBox box, Palette colors, bool export)
    {
        box.Clear();
        List<int> starts = [];
        // Not disposed: Mono's RichTextBox keeps the fonts it is given and draws with them later.
        Fonts fonts = new(box.Font);
        MarkdownWriter writer = new(box, fonts, colors, export ? null : links, LogicalToDeviceUnits(14), LogicalToDeviceUnits(4));

        foreach (SummaryTurnView turn in turns)
        {
            writer.StartParagraph(0, 0, gapBefore: true);
            starts.Add(box.TextLength);
            writer.Insert(turn.Heading, fonts.Heading3, colors.Secondary);
            writer.Write(WithoutCitations(turn.Markdown));
            writer.RequestGap();
        }

        if (!export && followUps.Count > 0 && kind == Kind.Idle)
        {
            foreach ((string question, int i) in followUps.Select((q, i) => (q, i)))
            {
                writer.StartParagraph(0, LogicalToDeviceUnits(16), gapBefore: i == 0);
                writer.InsertLink(question, fonts.Link, colors.Link, 0, question);
            }
        }
        if (footer.Length > 0 && turns.Count > 0)
        {
            writer.StartParagraph(0, 0, gapBefore: true);
            writer.Insert(footer, fonts.Small, colors.Secondary);
        }
        if (!export)
        {
            tailStart = box.TextLength;
            WriteTail(writer, fonts, colors, box);
        }
        return starts;
    }

    /// <summary>The rebuildable part while the question runs: the heading and the streamed
    /// draft or a status line. Kept apart from committed turns so the streaming answer
    /// never rewrites what is already on screen.</summary>
    private void WriteTail(MarkdownWriter writer, Fonts fonts, Palette colors, RichTextBox box)
    {
        if (pendingHeading is not null)
        {
            writer.StartParagraph(0, 0, gapBefore: true);
            pendingStart = box.TextLength;
            writer.Insert(pendingHeading, fonts.Heading3, colors.Secondary);
            if (pendingMarkdown.Length > 0)
                writer.Write(WithoutCitations(pendingMarkdown));
        }
        if (status.Length > 0)
        {
            writer.StartParagraph(0, 0, gapBefore: turns.Count > 0 && pendingHeading is null);
            writer.Insert(status, fonts.Base, kind == Kind.Error ? colors.Error : colors.Secondary);
        }
    }

    /// <summary>Rebuilds only the pending tail: the committed answer stays untouched.
    /// Scrolls to the pending heading when asked to, otherwise keeps the viewed position
    /// for the growing answer.</summary>
    private void UpdateTail(bool scrollToPendingStart)
    {
        if (tailStart < 0 || tailStart > richText.TextLength)
        {
            Render();
            return;
        }
        ScrollPoint viewed = GetScrollPosition();
        SetRedraw(false);
        try
        {
            richText.Select(tailStart, richText.TextLength - tailStart);
            richText.ReadOnly = false;
            richText.SelectedText = string.Empty;
            richText.ReadOnly = true;
            links.RemoveAll(l => l.Start >= tailStart);
            Fonts fonts = new(richText.Font);
            MarkdownWriter writer = new(richText, fonts, palette, links, LogicalToDeviceUnits(14), LogicalToDeviceUnits(4), started: tailStart > 0);
            WriteTail(writer, fonts, palette, richText);
            if (scrollToPendingStart)
            {
                richText.Select(pendingStart, 0);
                richText.ScrollToCaret();
            }
            else
            {
                richText.Select(tailStart, 0);
                SetScrollPosition(viewed);
            }
        }
        finally
        {
            SetRedraw(true);
        }
    }

    /// <summary>Rebuilds the display after content or theme changes.</summary>
    private void Render()
    {
        ScrollPoint viewed = GetScrollPosition();
        SetRedraw(false);
        try
        {
            links.Clear();
            List<int> starts = Render(richText, palette, export: false);
            renderedBusy = kind == Kind.Busy;
            if (scrollToTurn == ScrollToEnd)
            {
                richText.Select(richText.TextLength, 0);
                richText.ScrollToCaret();
            }
            else if (scrollToTurn == ScrollToPending)
            {
                richText.Select(pendingStart, 0);
                richText.ScrollToCaret();
            }
            else if (scrollToTurn >= 0 && scrollToTurn < starts.Count)
            {
                richText.Select(starts[scrollToTurn], 0);
                richText.ScrollToCaret();
            }
            else
            {
                richText.Select(0, 0);
                SetScrollPosition(viewed);
            }
        }
        finally
        {
            SetRedraw(true);
        }
    }

    /// <summary>The number or range a citation stands for.</summary>
    private static string PageNumbers(Match citation)
        => citation.Groups["to"].Success
            ? citation.Groups["from"].Value + "–" + citation.Groups["to"].Value
            : citation.Groups["from"].Value;

    /// <summary>The text as is when page links are on, else without its page citations.</summary>
    private string WithoutCitations(string markdown)
        => PageLinks ? markdown : CitationGroupRegex().Replace(markdown, string.Empty);

    /// <summary>Opens the AI service's terms of use in the browser.</summary>
    private void LinkDisclaimer_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(GeminiClient.TermsUrl + "?hl=" + Lng.CultureCode) { UseShellExecute = true });
        }
        catch (Exception exception) when (exception is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            // no browser started: nothing to do here.
        }
    }

    /// <summary>The link under the given point: its page, or the follow-up question it asks;
    /// null when the point is not on a link's text.</summary>
    private (int Page, string? Question)? LinkAt(Point point)
    {
        if (links.Count == 0)
            return null;
        int charIndex = richText.GetCharIndexFromPosition(point);
        Point at = richText.GetPositionFromCharIndex(charIndex);
        Point after = charIndex + 1 < richText.TextLength ? richText.GetPositionFromCharIndex(charIndex + 1) : at;
        int right = after.Y == at.Y && after.X > at.X ? after.X : at.X + richText.Font.Height;
        if (point.X < at.X - 1 || point.X > right + 1 || point.Y < at.Y || point.Y > at.Y + richText.Font.Height * 3 / 2)
            return null;
        foreach ((int start, int length, int page, string? question) in links)
            if (charIndex >= start && charIndex < start + length)
                return (page, question);
        return null;
    }

    private void RichText_MouseMove(object? sender, MouseEventArgs e)
    {
        Cursor cursor = LinkAt(e.Location) is not null ? Cursors.Hand : Cursors.IBeam;
        if (richText.Cursor != cursor)
            richText.Cursor = cursor;
    }

    /// <summary>A click on a page citation requests the page; one on a follow-up question asks it.</summary>
    private void RichText_MouseUp(object? sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left || richText.SelectionLength > 0 || LinkAt(e.Location) is not { } hit)
            return;
        (int page, string? question) = hit;
        if (question is not null)
        {
            if (kind != Kind.Busy)
                QuestionAsked?.Invoke(this, question);
        }
        else
        {
            PageRequested?.Invoke(this, page);
        }
    }
}
