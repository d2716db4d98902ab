using System.ComponentModel;
using System.Globalization;
using PDFLight.Classes;
using PDFLight.Forms;
using PDFLight.Viewer;

namespace PDFLight.Controls;

/// <summary>
/// Die Seitenleiste mit den Anmerkungen des Dokuments, gruppiert nach Seite,
/// Datum, Autor oder Art, mit Filtern nach Art, Autor und Farbe plus Suche.
/// Ein Klick auf die Zeile führt zur Anmerkung; im Kontextmenü gibt es
/// Bearbeiten, Löschen, Aufklappen und Zuklappen.
/// </summary>
public partial class AnnotationPanel : UserControl
{
    private enum SortOrder { Page, Date, Author, Type }

    #region Daten

    /// <summary>
    /// Ob die angezeigten Anmerkungen bearbeitbar sind. Ohne Bearbeiten sind
    /// "Bearbeiten", "Löschen" und "Alle löschen…" gesperrt.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool Editable { get; set; } = true;

    /// <summary>Alle Anmerkungen in Dokumentreihenfolge.</summary>
    private List<AnnotationEntry> all = [];
    private bool loading;
    private SortOrder sort = SortOrder.Page;
    private AnnotationFilter filter = new();
    private AnnotationFilterForm? filterForm;

    /// <summary>Zeitpunkt des letzten Schließens vom Filter-Formular – zum Abfangen des Wiedereröffnens.</summary>
    private long filterClosedAt;

    private bool dark;
    private Color iconColor = Color.FromArgb(64, 64, 64);
    private Color accentColor = Color.FromArgb(0, 120, 212);

    #endregion

    #region Konstruktion

    public AnnotationPanel()
    {
        InitializeComponent();

        Lng.Apply(this);
        Lng.Apply(contextMenuEntry);
        textSearch.PlaceholderText = TextBoxMargins.Placeholder(Lng.T(textSearch.PlaceholderText));
        TextBoxMargins.Keep(textSearch, 2);
        SearchClear.Attach(textSearch);

        listView.TypeName = e => TypeName(e.Subtype);
        listView.EmptyText = Lng.T("(keine Anmerkungen)");

        ((ToolStripDropDownMenu)btnSort.DropDown).ShowCheckMargin = true;
        UpdateSortChecks();
        UpdateCount();
    }

    #endregion

    #region Öffentlich

    /// <summary>Die Anzahl der Anmerkungen im Dokument, unabhängig vom Filter.</summary>
    [Browsable(false)]
    public int TotalCount => all.Count;

    /// <summary>Gibt der Liste den Tastaturfokus.</summary>
    public void FocusList() => listView.Focus();

    /// <summary>
    /// Sucht die Anmerkung mit der Seite und der Objektnummer unter den
    /// Einträgen der Liste und wählt sie aus. Ist sie nicht da, kommt null,
    /// und die Liste bleibt wie sie war.
    /// </summary>
    /// <param name="page">Die Seite der Anmerkung, ab 0.</param>
    /// <param name="number">Die Objektnummer im PDF.</param>
    /// <returns>Die gewählte Anmerkung, oder null, wenn sie nicht in der Liste steht.</returns>
    public AnnotationEntry? SelectAnnotation(int page, int number)
    {
        AnnotationEntry? entry = listView.Entries.FirstOrDefault(e => e.Page == page && e.Number == number);
        if (entry is null)
            return null;
        listView.SelectEntry(entry);
        return entry;
    }

    /// <summary>Ob eine Anmerkung bearbeitet werden kann – nur Notizen, Freitexte und Stempel.</summary>
    internal static bool CanEdit(AnnotationEntry entry) =>
        entry.Subtype is AnnotationAccess.Text or AnnotationAccess.FreeText or AnnotationAccess.Stamp;

    /// <summary>Der angezeigte Name einer Subtype-Zahl aus dem PDF.</summary>
    internal static string TypeName(int subtype) => subtype switch
    {
        AnnotationAccess.Text => Lng.T("Notiz"),
        AnnotationAccess.FreeText => Lng.T("Freitext"),
        AnnotationAccess.Line => Lng.T("Linie"),
        AnnotationAccess.Square => Lng.T("Rechteck"),
        AnnotationAccess.Circle => Lng.T("Ellipse"),
        AnnotationAccess.Polygon => Lng.T("Polygon"),
        AnnotationAccess.PolyLine => Lng.T("Polylinie"),
        AnnotationAccess.Highlight => Lng.T("Hervorhebung"),
        AnnotationAccess.Underline => Lng.T("Unterstreichung"),
        AnnotationAccess.Squiggly => Lng.T("Wellenlinie"),
        AnnotationAccess.StrikeOut => Lng.T("Durchstreichung"),
        AnnotationAccess.Stamp => Lng.T("Stempel"),
        AnnotationAccess.Caret => Lng.T("Einfügemarke"),
        AnnotationAccess.Ink => Lng.T("Zeichnung"),
        AnnotationAccess.FileAttachment => Lng.T("Dateianhang"),
        AnnotationAccess.Sound => Lng.T("Ton"),
        AnnotationAccess.Redact => Lng.T("Schwärzung"),
        _ => Lng.T("Anmerkung"),
    };

    /// <summary>
    /// Nimmt die Anmerkungen des Dokuments in die Liste auf, gruppiert nach
    /// der aktuellen Sortierung.
    /// </summary>
    /// <param name="entries">Alle Anmerkungen, in Dokumentreihenfolge.</param>
    /// <param name="stillLoading">Ob das Dokument noch gelesen wird – die Anzahl am Kopf zeigt es mit "…".</param>
    /// <param name="keepPosition">Ob die Liste ihre Position behält.</param>
    internal void SetEntries(IReadOnlyList<AnnotationEntry> entries, bool stillLoading, bool keepPosition = false)
    {
        all = entries.ToList();
        loading = stillLoading;
        Rebuild(keepPosition);
    }

    /// <summary>Leert die Liste, zum Datei schließen.</summary>
    public void Clear()
    {
        filter = new AnnotationFilter();
        textSearch.Text = string.Empty;
        btnSearch.Checked = false;
        SetEntries([], false);
    }

    /// <summary>
    /// Färbt Leiste, Kopf, Menüs wie der Viewer sie hat, mit den übergebenen
    /// Farben.
    /// </summary>
    /// <param name="darkTheme">Ob das dunkle Thema der App gilt, für das Suchfeld und die Menüs.</param>
    /// <param name="back">Der Grund der Leiste, der Liste und des Suchbereichs.</param>
    /// <param name="fore">Der Text in der Liste und den Spaltenköpfen.</param>
    /// <param name="secondary">Der Text in der zweiten Spalte und den Gruppen-Köpfen.</param>
    /// <param name="header">Der Spaltenkopf darunter.</param>
    /// <param name="selection">Die gewählte Zeile.</param>
    /// <param name="hover">Die Zeile unter dem Mauszeiger.</param>
    /// <param name="icon">Der Strich der Leistenschaltflächen.</param>
    /// <param name="accent">Die Schaltflächen, wo ein Filter aktiv ist.</param>
    /// <param name="renderer">Der Renderer der Leiste.</param>
    public void ApplyTheme(bool darkTheme, Color back, Color fore, Color secondary,
                           Color header, Color selection, Color hover,
                           Color icon, Color accent, ToolStripRenderer renderer)
    {
        dark = darkTheme;
        textSearch.BackColor = dark ? ViewerStripRenderer.FieldBackground : SystemColors.Window;
        textSearch.ForeColor = dark ? ViewerStripRenderer.Foreground : SystemColors.WindowText;
        textSearch.BorderStyle = dark ? BorderStyle.FixedSingle : BorderStyle.Fixed3D;
        SearchClear.Update(textSearch);
        BackColor = listView.BackColor = panelSearch.BackColor = back;
        ForeColor = listView.ForeColor = fore;
        listView.SecondaryForeColor = secondary;
        listView.HeaderBackColor = header;
        listView.SelectionBackColor = selection;
        listView.HoverBackColor = hover;
        toolStripTop.Renderer = renderer;

        ViewerStripRenderer menuRenderer = new(dark);
        btnMore.DropDown.Renderer = menuRenderer;
        btnSort.DropDown.Renderer = menuRenderer;
        toolStripTop.BackColor = back;
        labelCount.ForeColor = fore;
        iconColor = icon;
        accentColor = accent;
        UpdateIcons();
        UpdateMenuIcons();
    }

    /// <summary>
    /// Legt auf alle Schaltflächen der Leiste Icons, berechnet in der Größe
    /// für den Monitor, auf dem sie liegt.
    /// </summary>
    private void UpdateIcons()
    {
        if (!ToolbarIcons.FontAvailable)
            return;
        Size size = new(LogicalToDeviceUnits(16), LogicalToDeviceUnits(16));
        toolStripTop.ImageScalingSize = size;
        bool filtered = !filter.IsEmpty;
        (ToolStripItem item, char glyph, bool active)[] icons =
        [
            (btnSearch, '\uE721', textSearch.Text.Length > 0),
            (btnSort, '\uE8CB', false),
            (btnFilter, '\uE71C', filtered),
            (btnMore, '\uE712', false),
        ];
        foreach ((ToolStripItem item, char glyph, bool active) in icons)
        {
            item.Image = ToolbarIcons.Get(glyph, size, active ? accentColor : iconColor);
            item.DisplayStyle = ToolStripItemDisplayStyle.Image;
        }
    }

    /// <summary>Rechnet die Icons der Menüs neu, nach Einstellung und Thema – zum Öffnen und beim Umschalten.</summary>
    public void UpdateMenuIcons()
    {
        mnuExpandAll.Image = MonoMenuIcon('\uE70D');
        mnuCollapseAll.Image = MonoMenuIcon('\uE70E');
        mnuDeleteAll.Image = MonoMenuIcon('\uE894');
        mnuSortPage.Image = MonoMenuIcon('\uE7C3');
        mnuSortDate.Image = MonoMenuIcon('\uE787');
        mnuSortAuthor.Image = MonoMenuIcon('\uE77B');
        mnuSortType.Image = MonoMenuIcon('\uE8EC');
        mnuCtxExpandAll.Image = ToolbarIcons.MenuIcon('\uE70D', this);
        mnuCtxCollapseAll.Image = ToolbarIcons.MenuIcon('\uE70E', this);
        mnuEdit.Image = ToolbarIcons.MenuIcon('\uE70F', this);
        mnuDelete.Image = ToolbarIcons.MenuIcon('\uE74D', this);
    }

    #endregion

    #region Filtern, suchen, gruppieren

    /// <summary>Ob die Anmerkung die Filter und die Suche passiert.</summary>
    private bool Matches(AnnotationEntry entry)
    {
        if (!filter.Matches(entry))
            return false;
        string query = textSearch.Text.Trim();
        return query.Length == 0
            || entry.Contents.Contains(query, StringComparison.CurrentCultureIgnoreCase)
            || entry.Excerpt.Contains(query, StringComparison.CurrentCultureIgnoreCase)
            || entry.Author.Contains(query, StringComparison.CurrentCultureIgnoreCase)
            || TypeName(entry.Subtype).Contains(query, StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// Baut die Gruppen aus allen Anmerkungen, nach dem Filter, der Suche
    /// und Sortieren, und reicht sie an die Liste weiter.
    /// </summary>
    private void Rebuild(bool keepPosition = false)
    {
        List<AnnotationEntry> shown = all.Where(Matches).ToList();
        CultureInfo culture = CultureInfo.CurrentCulture;
        IEnumerable<AnnotationGroup> groups = sort switch
        {
            SortOrder.Date => shown
                .GroupBy(e => e.Modified?.Date)
                .OrderByDescending(g => g.Key ?? DateTime.MinValue)
                .Select(g =>
                {
                    string key = "d" + g.Key?.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                    string heading = g.Key?.ToString("D", culture) ?? Lng.T("Ohne Datum");
                    List<AnnotationEntry> entries = [.. g.OrderByDescending(e => e.Modified)];
                    return new AnnotationGroup(key, heading, entries);
                }),
            SortOrder.Author => shown
                .GroupBy(e => e.Author)
                .OrderBy(g => g.Key.Length == 0)
                .ThenBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase)
                .Select(g =>
                {
                    string key = "a" + g.Key;
                    string heading = g.Key.Length > 0 ? g.Key : Lng.T("Ohne Autor");
                    List<AnnotationEntry> entries = [.. g.OrderBy(e => e.Page).ThenBy(e => e.Number)];
                    return new AnnotationGroup(key, heading, entries);
                }),
            SortOrder.Type => shown
                .GroupBy(e => TypeName(e.Subtype))
                .OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase)
                .Select(g =>
                {
                    string key = "t" + g.Key;
                    string heading = g.Key;
                    List<AnnotationEntry> entries = [.. g.OrderBy(e => e.Page).ThenBy(e => e.Number)];
                    return new AnnotationGroup(key, heading, entries);
                }),
            _ => shown
                .GroupBy(e => e.Page)
                .OrderBy(g => g.Key)
                .Select(g =>
                {
                    string key = "p" + g.Key.ToString(CultureInfo.InvariantCulture);
                    string heading = string.Format(Lng.T("Seite {0}"), g.Key + 1);
                    List<AnnotationEntry> entries = [.. g.OrderBy(e => e.Number)];
                    return new AnnotationGroup(key, heading, entries);
                }),
        };

        listView.EmptyText = all.Count == 0
            ? (loading ? Lng.T("Wird gelesen…") : Lng.T("(keine Anmerkungen)"))
            : Lng.T("Keine passenden Anmerkungen");
        listView.SetGroups(groups.ToList(), keepPosition);
        btnFilter.Enabled = all.Count > 0 || !filter.IsEmpty;
        UpdateCount(shown.Count);
        UpdateIcons();
    }

    /// <summary>Rechnet die Anzahl am Kopf aus, nach der Filterung.</summary>
    private void UpdateCount(int? shown = null)
    {
        int shownCount = shown ?? all.Count;
        int total = all.Count;
        labelCount.Text = shownCount != total
            ? string.Format(Lng.T("{0} von {1}"), shownCount, total)
            : total == 1 ? Lng.T("1 Anmerkung") : string.Format(Lng.T("{0} Anmerkungen"), total);
        if (loading)
            labelCount.Text += " …";
    }

    /// <summary>Setzt die Haken an den Sortierungen.</summary>
    private void UpdateSortChecks()
    {
        mnuSortPage.Checked = sort == SortOrder.Page;
        mnuSortDate.Checked = sort == SortOrder.Date;
        mnuSortAuthor.Checked = sort == SortOrder.Author;
        mnuSortType.Checked = sort == SortOrder.Type;
    }

    private void MnuSort_Click(object? sender, EventArgs e)
    {
        sort = sender == mnuSortDate ? SortOrder.Date
            : sender == mnuSortAuthor ? SortOrder.Author
            : sender == mnuSortType ? SortOrder.Type : SortOrder.Page;
        UpdateSortChecks();
        Rebuild();
    }

    private void BtnFilter_Click(object? sender, EventArgs e)
    {
        // Sitzt das Formular schon, bleibt es stehen. Schließt das gleiche
        // Klick es gerade erst, kommt das Ereignis danach; dann macht nur
        // der Zeitabstand zum Schließen daraus zwei Klicks.
        if (filterForm is not null || Environment.TickCount64 - filterClosedAt < 300)
            return;
        IOrderedEnumerable<string> authors = all.Select(a => a.Author).Distinct().OrderBy(a => a.Length == 0).ThenBy(a => a, StringComparer.CurrentCultureIgnoreCase);
        IOrderedEnumerable<(int Type, string Name)> types = all.Select(a => a.Subtype).Distinct().Select(t => (Type: t, Name: TypeName(t))).OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase);
        IOrderedEnumerable<int> colors = all.Where(a => a.Color is not null).Select(a => a.Color!.Value.ToArgb()).Distinct().OrderBy(c => c);
        Point location = toolStripTop.PointToScreen(new Point(btnFilter.Bounds.Right, btnFilter.Bounds.Bottom));
        AnnotationFilterForm form = new(authors, types, colors, filter, location, dark);
        form.FormClosed += FilterForm_FormClosed;
        filterForm = form;
        form.Show(FindForm()!);
    }

    private void FilterForm_FormClosed(object? sender, FormClosedEventArgs e)
    {
        if (sender is not AnnotationFilterForm form)
            return;
        filterForm = null;
        filterClosedAt = Environment.TickCount64;
        // Geschlossen auf X, Escape oder einen zweiten Klick auf den
        // Knopf bleibt der Filter, wie er war.
        if (form.DialogResult != DialogResult.OK)
            return;
        filter = form.Result;
        Rebuild();
    }

    private void BtnSearch_CheckedChanged(object? sender, EventArgs e)
    {
        panelSearch.Visible = btnSearch.Checked;
        if (btnSearch.Checked)
        {
            textSearch.Focus();
            return;
        }
        // Ausblenden leert und macht die Suche vergessen, der Filter bleibt.
        if (textSearch.Text.Length > 0)
            textSearch.Text = string.Empty;
    }

    private void TextSearch_TextChanged(object? sender, EventArgs e)
    {
        SearchClear.Update(textSearch);
        Rebuild();
    }

    private void TextSearch_KeyDown(object? sender, KeyEventArgs e)
    {
        switch (e.KeyCode)
        {
            case Keys.Escape:
                e.Handled = e.SuppressKeyPress = true;
                btnSearch.Checked = false;
                listView.Focus();
                break;
            case Keys.Enter:
            case Keys.Down:
                e.Handled = e.SuppressKeyPress = true;
                listView.Focus();
                break;
        }
    }

    private void BtnMore_DropDownOpening(object? sender, EventArgs e)
    {
        mnuExpandAll.Enabled = !listView.AllExpanded;
        mnuCollapseAll.Enabled = !listView.AllCollapsed;
        mnuDeleteAll.Enabled = Editable && all.Count > 0 && !loading;
    }

    private void ContextMenuEntry_Opening(object? sender, CancelEventArgs e)
    {
        AnnotationEntry? entry = listView.SelectedEntry;
        if (!listView.Entries.Any())
        {
            e.Cancel = true;
            return;
        }
        mnuEdit.Enabled = Editable && entry is not null && CanEdit(entry);
        mnuDelete.Enabled = Editable && entry is not null;
        mnuCtxExpandAll.Enabled = !listView.AllExpanded;
        mnuCtxCollapseAll.Enabled = !listView.AllCollapsed;
    }

    #endregion

    #region Weitere Reaktion

    private void MnuExpandAll_Click(object? sender, EventArgs e) => listView.ExpandAll();

    private void MnuCollapseAll_Click(object? sender, EventArgs e) => listView.CollapseAll();

    private void MnuDeleteAll_Click(object? sender, EventArgs e) =>
        DeleteAllRequested?.Invoke(this, EventArgs.Empty);

    private void MnuEdit_Click(object? sender, EventArgs e)
    {
        if (listView.SelectedEntry is { } entry)
            ListView_EditRequested(sender, entry);
    }

    private void MnuDelete_Click(object? sender, EventArgs e)
    {
        if (listView.SelectedEntry is { } entry)
            ListView_DeleteRequested(sender, entry);
    }

    private void ListView_EntryActivated(object? sender, AnnotationEntry e) =>
        EntryActivated?.Invoke(this, e);

    private void ListView_EditRequested(object? sender, AnnotationEntry e)
    {
        if (Editable && CanEdit(e))
            EditRequested?.Invoke(this, e);
    }

    private void ListView_DeleteRequested(object? sender, AnnotationEntry e)
    {
        if (Editable)
            DeleteRequested?.Invoke(this, e);
    }

    #endregion

    #region Ereignisse

    /// <summary>Eine Anmerkung wird angesehen, zu ihr auf ihre Seite gegangen.</summary>
    public event System.EventHandler<AnnotationEntry>? EntryActivated;

    /// <summary>Eine Anmerkung wird bearbeitet.</summary>
    public event System.EventHandler<AnnotationEntry>? EditRequested;

    /// <summary>Eine Anmerkung wird gelöscht.</summary>
    public event System.EventHandler<AnnotationEntry>? DeleteRequested;

    /// <summary>Alle Anmerkungen werden gelöscht.</summary>
    public event System.EventHandler? DeleteAllRequested;

    #endregion

    /// <summary>
    /// Das Icon eines Menüeintrags: im dunklen Thema mit eingeschalteten
    /// Menü-Icons einfarbig in der Vordergrundfarbe der Leiste, sonst das
    /// übliche Menü-Icon.
    /// </summary>
    private Image MonoMenuIcon(char glyph)
    {
        if (!dark || !ToolbarIcons.MenuIconsEnabled)
            return ToolbarIcons.MenuIcon(glyph, this);
        return ToolbarIcons.Get(glyph, LogicalToDeviceUnits(new Size(16, 16)), ViewerStripRenderer.Foreground);
    }
}
