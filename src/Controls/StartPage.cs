/*
 * Shows a RecentFilesView between a top panel (search box and open link) and a bottom panel (clear
 * link), with a tool strip of actions for the checked entries. The control does no file work of
 * its own: each click, key or menu choice becomes an event that carries the affected entry or the
 * checked entries, and the host is expected to act and then call SetEntries again. Search text
 * goes through TextSearch_TextChanged into listView.SetFilter. The list's CheckedChanged drives
 * UpdateActions, which shows and enables the tool strip. The icon colour given to ApplyTheme is
 * kept in a field, so a later UpdateMenuIcons redraws the action buttons in the same colour.
 */
using System.ComponentModel;
using System.Globalization;
using PDFLight.Classes;
using PDFLight.Viewer;

namespace PDFLight.Controls;

/// <summary>Die Startseite: listet die Favoriten und die zuletzt geöffneten Dokumente
/// (<see cref="RecentFilesView"/>), bietet ein Suchfeld und Schaltflächen zum Öffnen, Zusammenführen
/// und Entfernen der ausgewählten Einträge sowie ein Kontextmenü je Eintrag.</summary>
public class StartPage : UserControl
{
    /// <summary>
    /// Set by SetEntries and read only when the context menu opens, to decide whether adding a
    /// favourite is offered at all.
    /// </summary>
    private bool favoritesEnabled;
    private IContainer? components;
    private Panel panelTop = null!;
    private LinkLabel linkOpen = null!;
    private TextBox textSearch = null!;
    private RecentFilesView listView = null!;
    private ContextMenuStrip contextMenuEntry = null!;
    private ToolStripMenuItem mnuOpen = null!;
    private ToolStripMenuItem mnuShowInFolder = null!;
    private ToolStripSeparator toolStripSeparatorC1 = null!;
    private ToolStripMenuItem mnuAddFavorite = null!;
    private ToolStripMenuItem mnuRemoveFavorite = null!;
    private ToolStripMenuItem mnuRemoveRecent = null!;
    private Panel panelBottom = null!;
    private LinkLabel linkClear = null!;
    private ToolStrip toolStripActions = null!;
    private ToolStripLabel labelChecked = null!;
    private ToolStripButton btnOpenChecked = null!;
    private ToolStripButton btnMergeChecked = null!;
    private ToolStripButton btnRemoveChecked = null!;
    private ToolStripButton btnClearChecked = null!;

    public event EventHandler<RecentEntry>? OpenRequested;
    public event EventHandler? OpenDialogRequested;
    public event EventHandler<RecentEntry>? ShowInFolderRequested;
    public event EventHandler<RecentEntry>? AddFavoriteRequested;
    public event EventHandler<RecentEntry>? RemoveFavoriteRequested;
    public event EventHandler<RecentEntry>? RemoveRecentRequested;
    public event EventHandler? ClearRequested;
    /// <summary>
    /// The checked-entry events pass listView.CheckedEntries unfiltered, so handlers can receive
    /// missing files or the same path twice; ExistingPaths reduces such a list to distinct existing
    /// paths.
    /// </summary>
    public event EventHandler<IReadOnlyList<RecentEntry>>? OpenCheckedRequested;
    public event EventHandler<IReadOnlyList<RecentEntry>>? MergeRequested;
    public event EventHandler<IReadOnlyList<RecentEntry>>? RemoveCheckedRequested;
    public event EventHandler? CollapsedChanged;

    /// <summary>
    /// Rebuilt on every SetEntries and compared case-insensitively, so a recent entry "C:\A.pdf"
    /// counts as already favourite when "c:\a.pdf" is among the favourites.
    /// </summary>
    private HashSet<string> favoritePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Dark grey is used until ApplyTheme supplies the theme's icon colour.
    /// </summary>
    private Color iconColor = Color.FromArgb(64, 64, 64);

    public StartPage()
    {
        InitializeComponent();
        Lng.Apply(this);
        // The context menu is a component rather than one of this control's children, so it is
        // passed to Lng.Apply separately.
        Lng.Apply(contextMenuEntry);
        // Die Texte der Liste werden hier übersetzt gesetzt.
        listView.FavoritesHeader = Lng.T("Favoriten");
        listView.RecentHeader = Lng.T("Zuletzt geöffnet");
        listView.NameColumnHeader = Lng.T("Name");
        listView.OpenedColumnHeader = Lng.T("Geöffnet");
        listView.SizeColumnHeader = Lng.T("Größe");
        listView.NoMatchText = Lng.T("Keine Treffer");
        textSearch.PlaceholderText =
            TextBoxMargins.Placeholder(Lng.T("Suchen"));
        TextBoxMargins.Keep(textSearch, 2);
        SearchClear.Attach(textSearch);
    }

    /// <summary>Ob der Favoritenabschnitt zugeklappt ist.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool FavoritesCollapsed
    {
        get => listView.FavoritesCollapsed;
        set => listView.FavoritesCollapsed = value;
    }

    /// <summary>Ob der Abschnitt der zuletzt geöffneten Dokumente zugeklappt ist.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool RecentCollapsed
    {
        get => listView.RecentCollapsed;
        set => listView.RecentCollapsed = value;
    }

    // ------------------------------------------------------------ Einträge & Thema --

    /// <summary>Übergibt die Einträge (Favoriten und zuletzt geöffnete Dokumente) samt der Angabe, ob
    /// Favoriten und der Verlauf eingeschaltet sind; danach richten sich der Leertext der Liste und
    /// die Schaltfläche zum Leeren.</summary>
    internal void SetEntries(IReadOnlyList<RecentEntry> entries, bool favorites, bool historyEnabled)
    {
        favoritesEnabled = favorites;
        // Only entries flagged Favorite go into the set. IsFavorite can then match a non-favourite
        // entry against the favourites by path.
        favoritePaths = entries.Where(e => e.Favorite).Select(e => e.Path)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The list's empty text depends on historyEnabled: one message says there are no entries,
        // the other says history is switched off in the settings.
        listView.EmptyText = historyEnabled
            ? Lng.T("(keine zuletzt geöffneten Dateien)")
            : Lng.T("(Verlauf in den Einstellungen abgeschaltet)");
        listView.SetEntries(entries);
        // Only non-favourite entries are counted. With 3 favourites and 5 recent entries the link
        // reads "Liste leeren (5)"; with no recent entries it is hidden.
        var others = entries.Count(e => !e.Favorite);
        linkClear.Text = string.Format(CultureInfo.CurrentCulture,
            Lng.T("Liste leeren ({0})"), others);
        linkClear.Visible = others > 0;
    }

    /// <summary>Gibt der Liste den Tastaturfokus.</summary>
    public void FocusList() => listView.Focus();

    /// <summary>Setzt den Tastaturfokus ins Suchfeld und markiert dessen Inhalt.</summary>
    public void FocusSearch()
    {
        textSearch.Focus();
        textSearch.SelectAll();
    }

    /// <summary>Ob das Suchfeld den Tastaturfokus hält.</summary>
    [Browsable(false)]
    public bool SearchFocused => textSearch.Focused;

    /// <summary>Ob etwas eingetragen ist, das Esc aus dem Feld löschen könnte.</summary>
    public bool HasSearchText => textSearch.TextLength > 0;

    /// <summary>Setzt den Suchtext zurück, ohne das Feld zu verlassen (Esc bei eingetragenem Text);
    /// der Filter folgt danach durch die Textänderung wie bei jedem Tastendruck.</summary>
    public void ClearSearch() => textSearch.Clear();

    /// <summary>Setzt die Startseite in den Ruhezustand: bricht das Laden der Seitenbilder ab
    /// (<see cref="RecentFilesView.CancelThumbnails"/>), leert die Suche und hebt die Auswahl auf.</summary>
    public void Deactivate()
    {
        // Thumbnail loading is cancelled first. Clearing the text then resets the filter through
        // TextSearch_TextChanged, and the checked entries are cleared last.
        listView.CancelThumbnails();
        textSearch.Clear();
        listView.ClearChecked();
    }

    /// <summary>Übernimmt das Farbthema des Anzeigerhosts in die Liste der zuletzt geöffneten Dateien
    /// und die Schaltflächen darunter.</summary>
    public void ApplyTheme(bool dark, Color back, Color fore, Color secondary,
        Color selection, Color hover, Color fieldBack, Color fieldFore,
        Color link, Color accent, ToolStripRenderer renderer, Color icon)
    {
        // One chained assignment gives the control, both panels, the list and the tool strip the
        // same background.
        BackColor = panelTop.BackColor = panelBottom.BackColor =
            listView.BackColor = toolStripActions.BackColor = back;
        ForeColor = listView.ForeColor = labelChecked.ForeColor = fore;
        listView.SecondaryForeColor = secondary;
        listView.SelectionBackColor = selection;
        listView.HoverBackColor = hover;
        listView.ThumbnailBorderColor = secondary;
        listView.AccentColor = accent;
        listView.CheckBackColor = fieldBack;
        toolStripActions.Renderer = renderer;
        foreach (ToolStripItem item in toolStripActions.Items)
            item.ForeColor = fore;
        // Farbe der Schaltflächensymbole.
        iconColor = icon;
        // Must follow the iconColor assignment, because UpdateActionIcons draws the button images
        // in that colour.
        UpdateActionIcons();
        textSearch.BackColor = fieldBack;
        textSearch.ForeColor = fieldFore;
        // In the dark theme a flat single border replaces the 3D border.
        textSearch.BorderStyle = dark ? BorderStyle.FixedSingle : BorderStyle.Fixed3D;
        SearchClear.Update(textSearch);
        linkOpen.LinkColor = linkOpen.ActiveLinkColor = linkClear.LinkColor = linkClear.ActiveLinkColor = link;
    }

    /// <summary>Setzt die Symbole an den Einträgen des Kontextmenüs und an den Schaltflächen unter der
    /// Liste; diese entfallen, wo die Symbolschrift fehlt oder
    /// <see cref="ToolbarIcons.MenuIconsEnabled"/> sie abschaltet.</summary>
    public void UpdateMenuIcons()
    {
        mnuOpen.Image = ToolbarIcons.MenuIcon('\uE8E5', this);
        mnuShowInFolder.Image = ToolbarIcons.MenuIcon('\uE838', this);
        mnuAddFavorite.Image = ToolbarIcons.MenuIcon('\uE734', this);
        mnuRemoveFavorite.Image = ToolbarIcons.MenuIcon('\uE74D', this);
        // Removing a favourite and removing a recent entry share one glyph.
        mnuRemoveRecent.Image = ToolbarIcons.MenuIcon('\uE74D', this);
        UpdateActionIcons();
    }

    private void UpdateActionIcons()
    {
        // Icons appear only when the symbol font is present and menu icons are enabled; otherwise
        // the buttons fall back to text only.
        var showIcons = ToolbarIcons.FontAvailable && ToolbarIcons.MenuIconsEnabled;
        // 16 logical pixels are scaled to the device, for example to 24 pixels at 150 % scaling.
        // The tool strip's ImageScalingSize is set to the same size so the images are not
        // rescaled.
        var size = new Size(LogicalToDeviceUnits(16), LogicalToDeviceUnits(16));
        toolStripActions.ImageScalingSize = size;
        // btnClearChecked is not in this list and keeps the text-only style set in
        // InitializeComponent.
        foreach (var (button, codepoint) in new (ToolStripItem, char)[]
        {
            (btnOpenChecked, '\uE8E5'),
            (btnMergeChecked, '\uE723'),
            (btnRemoveChecked, '\uE74D')
        })
        {
            button.Image = showIcons ? ToolbarIcons.Get(codepoint, size, iconColor) : null;
            button.DisplayStyle = showIcons
                ? ToolStripItemDisplayStyle.ImageAndText
                : ToolStripItemDisplayStyle.Text;
        }
    }

    private void UpdateActions()
    {
        // Every tool strip item, including the count label, is shown only while at least one entry
        // is checked. Opening needs one existing distinct path and merging needs two. For example,
        // two checked entries whose paths differ only in case give openable 1, so merge stays
        // disabled. Remove is enabled only if a non-favourite entry is checked.
        var checkedEntries = listView.CheckedEntries;
        foreach (ToolStripItem item in toolStripActions.Items)
            item.Visible = checkedEntries.Count > 0;
        labelChecked.Text = string.Format(CultureInfo.CurrentCulture,
            Lng.T("{0} ausgewählt"), checkedEntries.Count);
        var openable = ExistingPaths(checkedEntries).Count;
        btnOpenChecked.Enabled = openable > 0;
        btnMergeChecked.Enabled = openable > 1;
        btnRemoveChecked.Enabled = checkedEntries.Any(e => !e.Favorite);
    }

    /// <summary>
    /// Keeps entries whose file exists and drops case-insensitive duplicate paths. LINQ Distinct
    /// keeps the first occurrence, so the list order is preserved.
    /// </summary>
    internal static List<string> ExistingPaths(IEnumerable<RecentEntry> entries) =>
        entries.Where(e => e.Exists).Select(e => e.Path)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    // ----------------------------------------------------------------- Anordnung --

    private void StartPage_Resize(object? sender, EventArgs e)
    {
        // Aligns the search box, the panels' right edges and the tool strip with the list's column
        // start. With colLeft 40 at 100 % scaling, the search box sits at 48, both panels get
        // right padding 48, and the tool strip gets 44 on each side.
        var colLeft = listView.ColumnLeftFor(ClientSize.Width);
        textSearch.Left = colLeft + LogicalToDeviceUnits(8);
        panelTop.Padding = new Padding(0, LogicalToDeviceUnits(14),
            colLeft + LogicalToDeviceUnits(8), 0);
        panelBottom.Padding = new Padding(0, LogicalToDeviceUnits(10),
            colLeft + LogicalToDeviceUnits(8), 0);
        toolStripActions.Padding = new Padding(
            colLeft + LogicalToDeviceUnits(4), 0,
            colLeft + LogicalToDeviceUnits(4), 0);
    }

    private void ListView_CheckedChanged(object? sender, EventArgs e) => UpdateActions();

    private void ListView_CollapsedChanged(object? sender, EventArgs e) => CollapsedChanged?.Invoke(this, EventArgs.Empty);

    private void BtnOpenChecked_Click(object? sender, EventArgs e) =>
        OpenCheckedRequested?.Invoke(this, listView.CheckedEntries);

    private void BtnMergeChecked_Click(object? sender, EventArgs e) =>
        MergeRequested?.Invoke(this, listView.CheckedEntries);

    private void BtnRemoveChecked_Click(object? sender, EventArgs e) =>
        RemoveCheckedRequested?.Invoke(this, listView.CheckedEntries);

    private void BtnClearChecked_Click(object? sender, EventArgs e) => listView.ClearChecked();

    /// <summary>Hebt die Auswahl aller Einträge auf.</summary>
    public void ClearChecked() => listView.ClearChecked();

    private void ListView_OpenRequested(object? sender, RecentEntry e) => OpenRequested?.Invoke(this, e);

    /// <summary>
    /// The list raises a single remove request; the entry's Favorite flag decides which of the two
    /// host events is raised.
    /// </summary>
    private void ListView_RemoveRequested(object? sender, RecentEntry e)
    {
        if (e.Favorite)
            RemoveFavoriteRequested?.Invoke(this, e);
        else
            RemoveRecentRequested?.Invoke(this, e);
    }

    private void ListView_LeaveUpRequested(object? sender, EventArgs e) => textSearch.Focus();

    private void ListView_TypeAheadRequested(object? sender, char e)
    {
        // Ein in der Liste getippter Buchstabe wird ans Suchfeld angehängt, das den Fokus erhält.
        textSearch.Focus();
        textSearch.AppendText(e.ToString());
    }

    /// <summary>
    /// Drag events on the list are re-raised as this control's own DragEnter and DragDrop, so the
    /// host's handlers also see drops onto the list.
    /// </summary>
    private void ListView_DragEnter(object? sender, DragEventArgs e) => OnDragEnter(e);

    private void ListView_DragDrop(object? sender, DragEventArgs e) => OnDragDrop(e);

    private void LinkOpen_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e) =>
        OpenDialogRequested?.Invoke(this, EventArgs.Empty);

    private void LinkClear_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e) =>
        ClearRequested?.Invoke(this, EventArgs.Empty);

    private void TextSearch_TextChanged(object? sender, EventArgs e)
    {
        // Runs on every text change, including Clear from Esc, ClearSearch and Deactivate, so the
        // filter always matches the box.
        SearchClear.Update(textSearch);
        listView.SetFilter(textSearch.Text);
    }

    private void TextSearch_KeyDown(object? sender, KeyEventArgs e)
    {
        switch (e.KeyCode)
        {
            case Keys.Enter:
                // Enter selects the first visible entry before reading SelectedEntry, so Enter
                // opens the top match of the filter.
                listView.SelectFirst();
                if (listView.SelectedEntry is { } selected)
                    OpenRequested?.Invoke(this, selected);
                break;
            case Keys.Escape:
                // With an empty box the key is left unhandled, so Esc still reaches the host.
                if (textSearch.TextLength > 0) { textSearch.Clear(); break; }
                return;
            case Keys.Down:
                listView.Focus();
                listView.SelectFirst();
                break;
            default:
                return;
        }
        // Only the keys handled above get here. SuppressKeyPress also keeps the key from producing
        // a KeyPress in the box.
        e.Handled = e.SuppressKeyPress = true;
    }

    // Elemente des Kontextmenüs

    private void MnuOpen_Click(object? sender, EventArgs e)
    {
        // Every menu handler checks SelectedEntry again and does nothing if no entry is selected.
        if (listView.SelectedEntry is { } selected)
            OpenRequested?.Invoke(this, selected);
    }

    private void MnuShowInFolder_Click(object? sender, EventArgs e)
    {
        if (listView.SelectedEntry is { } selected)
            ShowInFolderRequested?.Invoke(this, selected);
    }

    private void MnuAddFavorite_Click(object? sender, EventArgs e)
    {
        if (listView.SelectedEntry is { } selected)
            AddFavoriteRequested?.Invoke(this, selected);
    }

    private void MnuRemoveFavorite_Click(object? sender, EventArgs e)
    {
        if (listView.SelectedEntry is { } selected)
            RemoveFavoriteRequested?.Invoke(this, selected);
    }

    private void MnuRemoveRecent_Click(object? sender, EventArgs e)
    {
        if (listView.SelectedEntry is { } selected)
            RemoveRecentRequested?.Invoke(this, selected);
    }

    private void ContextMenuEntry_Opening(object? sender, CancelEventArgs e)
    {
        if (listView.SelectedEntry is not { } selected)
        {
            // Without a selected entry the menu is cancelled, so right-clicking where no entry is
            // selected shows nothing.
            e.Cancel = true;
            return;
        }
        // Opening and showing in the folder are disabled for entries whose file no longer exists.
        mnuOpen.Enabled = mnuShowInFolder.Enabled = selected.Exists;
        // Adding a favourite is offered only when favourites are enabled and the entry's path is
        // not already a favourite under any letter case.
        mnuAddFavorite.Visible = favoritesEnabled && !selected.Favorite && !IsFavorite(selected.Path);
        mnuRemoveFavorite.Visible = selected.Favorite;
        mnuRemoveRecent.Visible = !selected.Favorite;
        toolStripSeparatorC1.Visible = true;
    }

    private bool IsFavorite(string path) => favoritePaths.Contains(path);

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Layout is suspended while the children are built. The action label and buttons start hidden
    /// until UpdateActions runs. The Fill list is added first so that it docks last and takes the
    /// space the panels and tool strip leave.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        panelTop = new Panel();
        textSearch = new TextBox();
        linkOpen = new LinkLabel();
        listView = new RecentFilesView();
        contextMenuEntry = new ContextMenuStrip(components);
        mnuOpen = new ToolStripMenuItem();
        mnuShowInFolder = new ToolStripMenuItem();
        toolStripSeparatorC1 = new ToolStripSeparator();
        mnuAddFavorite = new ToolStripMenuItem();
        mnuRemoveFavorite = new ToolStripMenuItem();
        mnuRemoveRecent = new ToolStripMenuItem();
        panelBottom = new Panel();
        linkClear = new LinkLabel();
        toolStripActions = new ToolStrip();
        labelChecked = new ToolStripLabel();
        btnOpenChecked = new ToolStripButton();
        btnMergeChecked = new ToolStripButton();
        btnRemoveChecked = new ToolStripButton();
        btnClearChecked = new ToolStripButton();
        panelTop.SuspendLayout();
        contextMenuEntry.SuspendLayout();
        panelBottom.SuspendLayout();
        toolStripActions.SuspendLayout();
        SuspendLayout();
        //
        // panelTop
        //
        panelTop.Controls.Add(linkOpen);
        panelTop.Controls.Add(textSearch);
        panelTop.Dock = DockStyle.Top;
        panelTop.Padding = new Padding(0, 14, 8, 0);
        panelTop.Location = new Point(24, 8);
        panelTop.Name = "panelTop";
        panelTop.Size = new Size(712, 48);
        panelTop.TabIndex = 0;
        //
        // textSearch
        //
        textSearch.Location = new Point(8, 11);
        textSearch.Name = "textSearch";
        textSearch.PlaceholderText = "Suchen";
        textSearch.Size = new Size(280, 25);
        textSearch.TabIndex = 0;
        textSearch.Font = new Font("Segoe UI", 10F);
        textSearch.TextChanged += TextSearch_TextChanged;
        textSearch.KeyDown += TextSearch_KeyDown;
        //
        // linkOpen
        //
        linkOpen.ActiveLinkColor = Color.FromArgb(0, 90, 158);
        linkOpen.AutoSize = true;
        linkOpen.Dock = DockStyle.Right;
        linkOpen.Font = new Font("Segoe UI", 10F);
        linkOpen.LinkBehavior = LinkBehavior.HoverUnderline;
        linkOpen.LinkColor = Color.FromArgb(0, 102, 204);
        linkOpen.Location = new Point(593, 14);
        linkOpen.Name = "linkOpen";
        linkOpen.Size = new Size(111, 17);
        linkOpen.TabIndex = 1;
        linkOpen.TabStop = true;
        linkOpen.Text = "Dokument öffnen…";
        linkOpen.LinkClicked += LinkOpen_LinkClicked;
        //
        // listView
        //
        listView.AccessibleName = "Zuletzt geöffnet";
        listView.AccessibleRole = AccessibleRole.List;
        listView.AllowDrop = true;
        listView.AutoScroll = true;
        listView.ContextMenuStrip = contextMenuEntry;
        listView.Dock = DockStyle.Fill;
        listView.Font = new Font("Segoe UI", 10.5F);
        listView.Location = new Point(24, 56);
        listView.Name = "listView";
        listView.Size = new Size(712, 400);
        listView.TabIndex = 1;
        listView.OpenRequested += ListView_OpenRequested;
        listView.RemoveRequested += ListView_RemoveRequested;
        listView.LeaveUpRequested += ListView_LeaveUpRequested;
        listView.TypeAheadRequested += ListView_TypeAheadRequested;
        listView.CheckedChanged += ListView_CheckedChanged;
        listView.CollapsedChanged += ListView_CollapsedChanged;
        listView.DragEnter += ListView_DragEnter;
        listView.DragDrop += ListView_DragDrop;
        //
        // contextMenuEntry
        //
        contextMenuEntry.Name = "contextMenuEntry";
        contextMenuEntry.Size = new Size(246, 120);
        contextMenuEntry.Items.AddRange(new ToolStripItem[]
        {
            mnuOpen, mnuShowInFolder, toolStripSeparatorC1,
            mnuAddFavorite, mnuRemoveFavorite, mnuRemoveRecent
        });
        contextMenuEntry.Opening += ContextMenuEntry_Opening;
        //
        // mnuOpen
        //
        mnuOpen.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        mnuOpen.Name = "mnuOpen";
        mnuOpen.ShortcutKeyDisplayString = "Eingabe";
        mnuOpen.Size = new Size(245, 22);
        mnuOpen.Text = "Ö&ffnen";
        mnuOpen.Click += MnuOpen_Click;
        //
        // mnuShowInFolder
        //
        mnuShowInFolder.Name = "mnuShowInFolder";
        mnuShowInFolder.Size = new Size(245, 22);
        mnuShowInFolder.Text = "&Im Ordner anzeigen";
        mnuShowInFolder.Click += MnuShowInFolder_Click;
        //
        // toolStripSeparatorC1
        //
        toolStripSeparatorC1.Name = "toolStripSeparatorC1";
        toolStripSeparatorC1.Size = new Size(242, 6);
        //
        // mnuAddFavorite
        //
        mnuAddFavorite.Name = "mnuAddFavorite";
        mnuAddFavorite.Size = new Size(245, 22);
        mnuAddFavorite.Text = "Zu den Fa&voriten hinzufügen…";
        mnuAddFavorite.Click += MnuAddFavorite_Click;
        //
        // mnuRemoveFavorite
        //
        mnuRemoveFavorite.Name = "mnuRemoveFavorite";
        mnuRemoveFavorite.Size = new Size(245, 22);
        mnuRemoveFavorite.Text = "Aus den Favoriten &entfernen";
        mnuRemoveFavorite.Click += MnuRemoveFavorite_Click;
        //
        // mnuRemoveRecent
        //
        mnuRemoveRecent.Name = "mnuRemoveRecent";
        mnuRemoveRecent.ShortcutKeyDisplayString = "Entf";
        mnuRemoveRecent.Size = new Size(245, 22);
        mnuRemoveRecent.Text = "Aus der &Liste entfernen";
        mnuRemoveRecent.Click += MnuRemoveRecent_Click;
        //
        // panelBottom
        //
        panelBottom.Controls.Add(linkClear);
        panelBottom.Dock = DockStyle.Bottom;
        panelBottom.Padding = new Padding(0, 10, 8, 0);
        panelBottom.Location = new Point(24, 456);
        panelBottom.Name = "panelBottom";
        panelBottom.Size = new Size(712, 40);
        panelBottom.TabIndex = 2;
        //
        // linkClear
        //
        linkClear.ActiveLinkColor = Color.FromArgb(0, 90, 158);
        linkClear.AutoSize = true;
        linkClear.Dock = DockStyle.Right;
        linkClear.Font = new Font("Segoe UI", 10F);
        linkClear.LinkBehavior = LinkBehavior.HoverUnderline;
        linkClear.LinkColor = Color.FromArgb(0, 102, 204);
        linkClear.Location = new Point(620, 10);
        linkClear.Name = "linkClear";
        linkClear.Size = new Size(84, 17);
        linkClear.TabIndex = 0;
        linkClear.TabStop = true;
        linkClear.Text = "Liste leeren";
        linkClear.LinkClicked += LinkClear_LinkClicked;
        //
        // toolStripActions
        //
        toolStripActions.AutoSize = false;
        toolStripActions.Font = new Font("Segoe UI", 9.75F);
        toolStripActions.GripStyle = ToolStripGripStyle.Hidden;
        toolStripActions.Items.AddRange(new ToolStripItem[]
        {
            labelChecked, btnOpenChecked, btnMergeChecked, btnRemoveChecked,
            btnClearChecked
        });
        toolStripActions.Location = new Point(0, 56);
        toolStripActions.Name = "toolStripActions";
        toolStripActions.Padding = new Padding(24, 0, 24, 0);
        toolStripActions.Size = new Size(760, 36);
        toolStripActions.TabIndex = 3;
        //
        // labelChecked
        //
        labelChecked.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold);
        labelChecked.Margin = new Padding(0, 1, 12, 2);
        labelChecked.Name = "labelChecked";
        labelChecked.Size = new Size(76, 33);
        labelChecked.Text = "{0} ausgewählt";
        labelChecked.Visible = false;
        //
        // btnOpenChecked
        //
        btnOpenChecked.Name = "btnOpenChecked";
        btnOpenChecked.Size = new Size(48, 33);
        btnOpenChecked.Text = "Öffnen";
        btnOpenChecked.ToolTipText = "Jede Datei in einem eigenen Fenster öffnen";
        btnOpenChecked.Visible = false;
        btnOpenChecked.Click += BtnOpenChecked_Click;
        //
        // btnMergeChecked
        //
        btnMergeChecked.Name = "btnMergeChecked";
        btnMergeChecked.Size = new Size(110, 33);
        btnMergeChecked.Text = "Zusammenführen…";
        btnMergeChecked.ToolTipText = "Die Dateien zu einer neuen Sammelmappe zusammenführen";
        btnMergeChecked.Visible = false;
        btnMergeChecked.Click += BtnMergeChecked_Click;
        //
        // btnRemoveChecked
        //
        btnRemoveChecked.Name = "btnRemoveChecked";
        btnRemoveChecked.Size = new Size(200, 33);
        btnRemoveChecked.Text = "Aus „Zuletzt geöffnet“ entfernen";
        btnRemoveChecked.Visible = false;
        btnRemoveChecked.Click += BtnRemoveChecked_Click;
        //
        // btnClearChecked
        //
        btnClearChecked.Alignment = ToolStripItemAlignment.Right;
        btnClearChecked.DisplayStyle = ToolStripItemDisplayStyle.Text;
        btnClearChecked.Name = "btnClearChecked";
        btnClearChecked.Size = new Size(23, 33);
        btnClearChecked.Text = "✕";
        btnClearChecked.Visible = false;
        btnClearChecked.ToolTipText = "Auswahl aufheben";
        btnClearChecked.Click += BtnClearChecked_Click;
        //
        // StartPage
        //
        AllowDrop = true;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.FromArgb(232, 232, 232);
        Controls.Add(listView);
        Controls.Add(toolStripActions);
        Controls.Add(panelBottom);
        Controls.Add(panelTop);
        Name = "StartPage";
        Padding = new Padding(0, 8, 0, 0);
        Size = new Size(760, 496);
        Resize += StartPage_Resize;
        panelTop.ResumeLayout(false);
        panelTop.PerformLayout();
        contextMenuEntry.ResumeLayout(false);
        panelBottom.ResumeLayout(false);
        panelBottom.PerformLayout();
        toolStripActions.ResumeLayout(false);
        toolStripActions.PerformLayout();
        ResumeLayout(false);
    }
}
