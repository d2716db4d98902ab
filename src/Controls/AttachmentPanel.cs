/*
 * Shows a document's embedded file attachments in a list below a toolbar and passes user actions
 * on to other code. The panel itself opens or saves nothing; it raises OpenRequested,
 * SaveRequested or SaveAllRequested for the owning code to handle. The entries and the selection
 * live in the inner list view, and SetEntries and every selection change re-run UpdateButtons so
 * the toolbar matches the list. The context menu works out its own state each time it opens.
 * ApplyTheme stores the icon color before rebuilding the glyph images, so the new icons use the
 * theme color.
 */
using System.ComponentModel;
using System.Drawing.Text;
using PDFLight.Classes;
using PDFLight.Viewer;

namespace PDFLight.Controls;

/// <summary>
/// Panel für die eingebetteten PDF-Dateianhänge (Sidebar, neben den Seiten-Miniaturen).
/// Die Kopfzeile wird als Toolstrip gerendert – so fügt sie sich farblich, mit Hover-Effekten und kontrastreichen
/// Symbolen in die Sidebar-Kopfzeile ein. Die Anhänge selbst stehen in einer Liste; ein Doppelklick oder Kontextmenü öffnet sie.
/// </summary>
public class AttachmentPanel : UserControl
{
    public AttachmentPanel()
    {
        // InitializeComponent must run first, because the translation calls below and UpdateCount
        // use the controls it creates.
        InitializeComponent();

        Lng.Apply(this);
        // The context menu needs its own call because it is not in the panel's Controls
        // collection; it is only attached to the list view.
        Lng.Apply(contextMenuEntry); // Sprache der Kontextmenü-Einträge
        listView.EmptyText = Lng.T("(keine Anhänge)");
        // Replaces the designer text "Anhänge", which has no count, with the zero-entry wording at
        // once.
        UpdateCount();
    }

    /// <summary>Aktuell angezeigte Anhänge (Reihenfolge wie angezeigt).</summary>
    [Browsable(false)]
    internal IReadOnlyList<AttachmentEntry> Entries => listView.Entries;

    /// <summary>Setzt den Tastaturfokus auf die Anhangsliste.</summary>
    public void FocusList() => listView.Focus();

    /// <summary>Ersetzt die angezeigten Anhänge.</summary>
    internal void SetEntries(IReadOnlyList<AttachmentEntry> entries)
    {
        listView.SetEntries(entries);
        // Both refreshes must come after the list update because they read listView.Entries and
        // the new selection.
        UpdateCount();
        UpdateButtons();
    }

    /// <summary>Wählt den (ersten) Eintrag mit dem angegebenen Dateinamen aus und stellt ihn sichtbar.</summary>
    internal void SelectByName(string name) => listView.SelectByName(name);

    /// <summary>Entfernt alle Anhänge (z.B. beim Schließen des Dokuments).</summary>
    public void Clear() => SetEntries([]);

    private void UpdateCount()
    {
        int count = listView.Entries.Count;
        // Only exactly one entry uses the singular text; for example, 3 fills "{0}" in the
        // translated plural text, formatted with the current culture.
        labelCount.Text = count == 1 ? Lng.T("1 Anhang") : string.Format(System.Globalization.CultureInfo.CurrentCulture, Lng.T("{0} Anhänge"), count);
    }

    private void UpdateButtons()
    {
        bool hasSelection = listView.SelectedEntry != null;
        // The null-forgiving access runs only when hasSelection is true, because &&
        // short-circuits. Open is also disabled when ShellUtil.IsDangerousFileType flags the
        // cleaned file name, while "save as" stays enabled for such files.
        btnOpen.Enabled = hasSelection && !ShellUtil.IsDangerousFileType(AttachmentFiles.SafeFileName(listView.SelectedEntry!.Name));
        btnSaveAs.Enabled = hasSelection;
        btnSaveAll.Enabled = listView.Entries.Count > 0;
    }

    /// <summary>Übernimmt Hintergrund-, Vordergrund- und Akzentfarben aus dem Theme.</summary>
    public void ApplyTheme(Color back, Color fore, Color secondary, Color selection, Color hover, Color icon, ToolStripRenderer renderer)
    {
        this.BackColor = listView.BackColor = back;
        this.ForeColor = listView.ForeColor = fore;
        listView.SecondaryForeColor = secondary;
        listView.SelectionBackColor = selection;
        listView.HoverBackColor = hover;
        toolStripTop.Renderer = renderer;
        toolStripTop.BackColor = back;
        labelCount.ForeColor = fore;
        // Must be set before UpdateIcons, which draws with this color.
        iconColor = icon;
        UpdateIcons();
        UpdateMenuIcons();
    }

    // Symbolfarbe der Toolbar-Symbole (aus dem Theme) — bei Themenwechsel anpassen.
    private Color iconColor = Color.FromArgb(64, 64, 64);

    private void UpdateIcons()
    {
        // If the icon font is missing, the buttons keep the text display style set in the
        // designer.
        if (!ToolbarIcons.FontAvailable) return;
        // Uses 16 logical pixels scaled to the current DPI, for example 24 pixels at 150% scaling.
        Size size = new(LogicalToDeviceUnits(16), LogicalToDeviceUnits(16));
        toolStripTop.ImageScalingSize = size;
        // The same three glyph codes are reused in UpdateMenuIcons, so each button matches its
        // context-menu item.
        foreach ((ToolStripItem item, char glyph) in new[] { (btnOpen, '\uE8E5'), (btnSaveAs, '\uE792'), (btnSaveAll, '\uE838') })
        {
            item.Image = ToolbarIcons.Get(glyph, size, iconColor);
            item.DisplayStyle = ToolStripItemDisplayStyle.Image;
        }
    }

    /// <summary>Aktualisiert die Menü-Symbole auf die aktuelle Vordergrundfarbe (z.B. nach Themenwechsel).</summary>
    public void UpdateMenuIcons()
    {
        // The control itself is passed here instead of iconColor.
        mnuOpen.Image = ToolbarIcons.MenuIcon('\uE8E5', this);
        mnuSaveAs.Image = ToolbarIcons.MenuIcon('\uE792', this);
        mnuCtxSaveAll.Image = ToolbarIcons.MenuIcon('\uE838', this);
    }

    // ------------------------------------------------------------------ //
    // Ereignisbehandlung                                                  //
    // ------------------------------------------------------------------ //

    private void ListView_SelectionChanged(object? sender, EventArgs e)
        => UpdateButtons();

    /// <summary>
    /// Raises the event again with the panel as sender, so subscribers see the panel rather than
    /// the inner list.
    /// </summary>
    private void ListView_OpenRequested(object? sender, AttachmentEntry e)
        => OpenRequested?.Invoke(this, e);

    private void MnuOpen_Click(object? sender, EventArgs e)
    {
        // Does nothing if no entry is selected.
        if (listView.SelectedEntry is { } entry) OpenRequested?.Invoke(this, entry);
    }

    private void MnuSaveAs_Click(object? sender, EventArgs e)
    {
        if (listView.SelectedEntry is { } entry) SaveRequested?.Invoke(this, entry);
    }

    /// <summary>
    /// The toolbar button and the context-menu item share this handler.
    /// </summary>
    private void MnuSaveAll_Click(object? sender, EventArgs e)
        => SaveAllRequested?.Invoke(this, EventArgs.Empty);

    private void ContextMenuEntry_Opening(object? sender, CancelEventArgs e)
    {
        bool hasSelection = listView.SelectedEntry != null;
        // With no selection, only "save all" remains visible.
        mnuOpen.Visible = mnuSaveAs.Visible = toolStripSeparatorC1.Visible = hasSelection;
        // Copies the toolbar button's state, so the menu follows the same dangerous-file-type
        // rule.
        mnuOpen.Enabled = btnOpen.Enabled;
        mnuCtxSaveAll.Enabled = listView.Entries.Count > 0;
    }

    // ------------------------------------------------------------------ //
    // Ereignis für den Dokumentcode                                       //
    // ------------------------------------------------------------------ //

    /// <summary>Wird gesendet, wenn der Anhang geöffnet werden soll (Doppelklick, Schaltfläche oder Kontextmenü "Öffnen").</summary>
    public event EventHandler<AttachmentEntry>? OpenRequested;

    /// <summary>Wird gesendet, wenn der Anhang unter einem anderen Namen gespeichert werden soll (Kontextmenü).</summary>
    public event EventHandler<AttachmentEntry>? SaveRequested;

    /// <summary>Wird gesendet, wenn alle Anhänge gespeichert werden sollen.</summary>
    public event EventHandler? SaveAllRequested;

    /// <summary>
    /// listView is added before toolStripTop so that the list, docked to Fill, takes the space left
    /// below the toolbar.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolStripTop = new ToolStrip();
        labelCount = new ToolStripLabel();
        btnSaveAll = new ToolStripButton();
        btnSaveAs = new ToolStripButton();
        btnOpen = new ToolStripButton();
        listView = new AttachmentListView();
        contextMenuEntry = new ContextMenuStrip(components);
        mnuOpen = new ToolStripMenuItem();
        mnuSaveAs = new ToolStripMenuItem();
        toolStripSeparatorC1 = new ToolStripSeparator();
        mnuCtxSaveAll = new ToolStripMenuItem();
        toolStripTop.SuspendLayout();
        contextMenuEntry.SuspendLayout();
        SuspendLayout();
        // 
        // toolStripTop
        // 
        toolStripTop.AutoSize = false;
        toolStripTop.GripStyle = ToolStripGripStyle.Hidden;
        toolStripTop.Items.AddRange(new ToolStripItem[] { labelCount, btnSaveAll, btnSaveAs, btnOpen });
        toolStripTop.Location = new Point(0, 0);
        toolStripTop.Name = "toolStripTop";
        toolStripTop.Padding = new Padding(8, 0, 4, 0);
        toolStripTop.Size = new Size(240, 36);
        toolStripTop.TabIndex = 0;
        // 
        // labelCount
        // 
        labelCount.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        labelCount.Name = "labelCount";
        labelCount.Size = new Size(54, 33);
        labelCount.Text = "Anhänge";
        // 
        // btnSaveAll
        // 
        btnSaveAll.Alignment = ToolStripItemAlignment.Right;
        btnSaveAll.DisplayStyle = ToolStripItemDisplayStyle.Text;
        btnSaveAll.Enabled = false;
        btnSaveAll.Name = "btnSaveAll";
        btnSaveAll.Size = new Size(23, 33);
        btnSaveAll.Text = "Alle speichern…";
        btnSaveAll.ToolTipText = "Alle speichern…";
        btnSaveAll.Click += MnuSaveAll_Click;
        // 
        // btnSaveAs
        // 
        btnSaveAs.Alignment = ToolStripItemAlignment.Right;
        btnSaveAs.DisplayStyle = ToolStripItemDisplayStyle.Text;
        btnSaveAs.Enabled = false;
        btnSaveAs.Name = "btnSaveAs";
        btnSaveAs.Size = new Size(23, 33);
        btnSaveAs.Text = "Speichern unter…";
        btnSaveAs.ToolTipText = "Speichern unter…";
        btnSaveAs.Click += MnuSaveAs_Click;
        // 
        // btnOpen
        // 
        btnOpen.Alignment = ToolStripItemAlignment.Right;
        btnOpen.DisplayStyle = ToolStripItemDisplayStyle.Text;
        btnOpen.Enabled = false;
        btnOpen.Name = "btnOpen";
        btnOpen.Size = new Size(23, 33);
        btnOpen.Text = "Öffnen";
        btnOpen.ToolTipText = "Öffnen";
        btnOpen.Click += MnuOpen_Click;
        // 
        // listView
        // 
        listView.AccessibleName = "Anhänge";
        listView.AccessibleRole = AccessibleRole.List;
        listView.AutoScroll = true;
        listView.ContextMenuStrip = contextMenuEntry;
        listView.Dock = DockStyle.Fill;
        listView.Font = new Font("Segoe UI", 9.75F);
        listView.Location = new Point(0, 36);
        listView.Name = "listView";
        listView.Size = new Size(240, 264);
        listView.TabIndex = 1;
        listView.OpenRequested += ListView_OpenRequested;
        listView.SelectionChanged += ListView_SelectionChanged;
        // 
        // contextMenuEntry
        // 
        contextMenuEntry.Items.AddRange(new ToolStripItem[] { mnuOpen, mnuSaveAs, toolStripSeparatorC1, mnuCtxSaveAll });
        contextMenuEntry.Name = "contextMenuEntry";
        contextMenuEntry.Size = new Size(181, 98);
        contextMenuEntry.Opening += ContextMenuEntry_Opening;
        // 
        // mnuOpen
        // 
        mnuOpen.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        mnuOpen.Name = "mnuOpen";
        mnuOpen.ShortcutKeyDisplayString = "Eingabe";
        mnuOpen.Size = new Size(180, 22);
        mnuOpen.Text = "Ö&ffnen";
        mnuOpen.Click += MnuOpen_Click;
        // 
        // mnuSaveAs
        // 
        mnuSaveAs.Name = "mnuSaveAs";
        mnuSaveAs.Size = new Size(180, 22);
        mnuSaveAs.Text = "Speichern &unter…";
        mnuSaveAs.Click += MnuSaveAs_Click;
        // 
        // toolStripSeparatorC1
        // 
        toolStripSeparatorC1.Name = "toolStripSeparatorC1";
        toolStripSeparatorC1.Size = new Size(177, 6);
        // 
        // mnuCtxSaveAll
        // 
        mnuCtxSaveAll.Name = "mnuCtxSaveAll";
        mnuCtxSaveAll.Size = new Size(180, 22);
        mnuCtxSaveAll.Text = "Alle speichern…";
        mnuCtxSaveAll.Click += MnuSaveAll_Click;
        // 
        // AttachmentPanel
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(listView);
        Controls.Add(toolStripTop);
        Name = "AttachmentPanel";
        Size = new Size(240, 300);
        toolStripTop.ResumeLayout(false);
        toolStripTop.PerformLayout();
        contextMenuEntry.ResumeLayout(false);
        ResumeLayout(false);
    }

    #region Properties

    /// <summary>
    /// The context menu is created with this container, so Dispose also releases it.
    /// </summary>
    private System.ComponentModel.IContainer components = null!;
    private ToolStrip toolStripTop = null!;
    private ToolStripLabel labelCount = null!;
    private ToolStripButton btnSaveAll = null!;
    private ToolStripButton btnSaveAs = null!;
    private ToolStripButton btnOpen = null!;
    private AttachmentListView listView = null!;
    private ContextMenuStrip contextMenuEntry = null!;
    private ToolStripMenuItem mnuOpen = null!;
    private ToolStripMenuItem mnuSaveAs = null!;
    private ToolStripSeparator toolStripSeparatorC1 = null!;
    private ToolStripMenuItem mnuCtxSaveAll = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }
    #endregion
}
