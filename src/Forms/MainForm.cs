/*
 * Runs the viewer's main window. While nothing is open it shows a start page of favourites and
 * recent files. Otherwise it shows a split view with the rendered page on the left and a tabbed
 * sidebar of annotation and attachment panels on the right. Opening, saving, closing, page moves
 * and rotation all work on the one PdfiumDocument held in document, and they finish by calling
 * UpdateCommands or RefreshPageAsync so that the title, buttons and page image match it.
 * Rendering, annotation loading and page clicks check after each await that the same document is
 * still open before they touch the view. Window bounds, recent files and favourites live in
 * AppSettings and are saved after each change, while PageView draws the bitmap it is handed and
 * turns mouse clicks into page coordinates for PageClick.
 */
using System.Diagnostics;
using PDFLight.Classes;
using PDFLight.Controls;
using PDFLight.Viewer;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace PDFLight.Forms;

/// <summary>What the command line asks for: the PDF to open, if any.</summary>
internal sealed record StartOptions(string? Path)
{
    /// <summary>
    /// Takes the first non-empty argument as the path, so empty arguments are skipped; with no such
    /// argument Path is null and OnShown opens nothing.
    /// </summary>
    public static StartOptions Parse(string[] args) => new(args.FirstOrDefault(a => a.Length > 0));
}

/// <summary>
/// The main window: the start page while no document is open, else the page view with the
/// sidebar (annotations, attachments, summary). It joins the panels to the document and the settings.
/// </summary>
internal sealed partial class MainForm : Form
{
    /// <summary>
    /// Upper bound on the entries AddRecent keeps in RecentFiles; favourites are a separate list
    /// and are not counted.
    /// </summary>
    private const int MaxRecentFiles = 30;

    private readonly AppSettings settings = AppSettings.Current;
    private readonly StartOptions options;
    /// <summary>
    /// Null while the start page shows; CloseDocument disposes it before OpenFileAsync assigns the
    /// next one.
    /// </summary>
    private PdfiumDocument? document;
    /// <summary>
    /// Full path of the open file, empty when none; SaveAsync replaces it with the path it saved
    /// to, so a later Save writes there.
    /// </summary>
    private string documentPath = string.Empty;
    /// <summary>
    /// Zero-based index of the shown page; the toolbar label and RotationForm get it plus one.
    /// </summary>
    private int currentPage;
    /// <summary>
    /// Incremented by each render request; a render whose number no longer matches when its bitmap
    /// arrives is thrown away.
    /// </summary>
    private int renderVersion;
    /// <summary>
    /// Set just before a confirmed Close, so the second OnFormClosing skips the prompt and goes on
    /// to save settings.
    /// </summary>
    private bool closeConfirmed;
    /// <summary>Opened from a start page's checked entries: the first window, whose message loop runs the program, closes it first.</summary>
    private bool fromStartPage;
    /// <summary>The annotations of the open document, as listed.</summary>
    private List<AnnotationEntry> annotations = [];
    /// <summary>
    /// Passed to the strip renderer, the panels and RotationForm; being a constant false, only the
    /// light colours in ApplyTheme are ever used.
    /// </summary>
    private const bool dark = false;

    private readonly ToolStrip toolStrip = new() { GripStyle = ToolStripGripStyle.Hidden };
    private readonly ToolStripButton btnOpen = new("Öffnen…");
    private readonly ToolStripButton btnSave = new("Speichern");
    private readonly ToolStripButton btnSaveAs = new("Speichern unter…");
    private readonly ToolStripButton btnClose = new("Schließen");
    private readonly ToolStripButton btnPrevious = new("◀") { ToolTipText = "Vorherige Seite" };
    private readonly ToolStripLabel labelPageCount = new();
    private readonly ToolStripButton btnNext = new("▶") { ToolTipText = "Nächste Seite" };
    private readonly ToolStripButton btnRotate = new("Drehen…") { ToolTipText = "Seiten drehen" };
    private readonly StartPage startPage = new() { Dock = DockStyle.Fill };
    private readonly SplitContainer split = new() { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel2, Visible = false };
    private readonly PageView pageView = new() { Dock = DockStyle.Fill };
    private readonly TabControl sidebar = new() { Dock = DockStyle.Fill };
    private readonly AnnotationPanel annotationPanel = new() { Dock = DockStyle.Fill };
    private readonly AttachmentPanel attachmentPanel = new() { Dock = DockStyle.Fill };
    /// <summary>
    /// Debounces resizing: every Resize of the page view restarts it, so the page is rendered once,
    /// 150 ms after the last size change, instead of for every step of a drag.
    /// </summary>
    private readonly System.Windows.Forms.Timer resizeTimer = new() { Interval = 150 };

    /// <summary>After a document was opened and its first page shown.</summary>
    private event Func<Task>? DocumentOpened;

    /// <summary>After the document was closed.</summary>
    private event Action? DocumentClosed;

    /// <summary>
    /// Partial methods: one that has no implementing declaration is dropped together with its
    /// calls, so each hook is optional for the constructor.
    /// </summary>
    partial void InitSummary();
    partial void InitSignatures();
    partial void InitForms();

    /// <summary>
    /// Builds the toolbar and layout, wires the panels, runs the hooks, then themes and restores
    /// the window; ShowStartPage comes last, so the window opens on the start page with the
    /// document commands disabled.
    /// </summary>
    public MainForm(StartOptions options)
    {
        this.options = options;
        Text = Application.ProductName;
        Font = new Font("Segoe UI", 9F);
        KeyPreview = true;
        AllowDrop = true;
        MinimumSize = new Size(480, 360);

        toolStrip.Items.AddRange([btnOpen, btnSave, btnSaveAs, btnClose, new ToolStripSeparator(),
            btnPrevious, labelPageCount, btnNext, new ToolStripSeparator(), btnRotate]);
        btnOpen.Click += (_, _) => OpenDialog();
        // Save writes back to documentPath; UpdateCommands enables this button only while the
        // document is modified.
        btnSave.Click += async (_, _) => await SaveAsync(documentPath);
        btnSaveAs.Click += async (_, _) => await SaveAsAsync();
        // The document closes only when ConfirmCloseAsync returns true, which means nothing
        // changed, the changes were discarded, or they were saved successfully.
        btnClose.Click += async (_, _) => { if (await ConfirmCloseAsync()) CloseDocument(); };
        // Moves past either end are clamped in GoToPageAsync, so no bounds check is needed here.
        btnPrevious.Click += async (_, _) => await GoToPageAsync(currentPage - 1);
        btnNext.Click += async (_, _) => await GoToPageAsync(currentPage + 1);
        btnRotate.Click += async (_, _) => await RotateAsync();

        sidebar.TabPages.Add(Tab("Anmerkungen", annotationPanel));
        sidebar.TabPages.Add(Tab("Anhänge", attachmentPanel));
        split.Panel1.Controls.Add(pageView);
        split.Panel2.Controls.Add(sidebar);
        Controls.Add(split);
        Controls.Add(startPage);
        // Added last so it is docked first: WinForms docks from the back of the z-order, and the
        // Fill controls then take the space left below the toolbar.
        Controls.Add(toolStrip);
        Lng.Apply(toolStrip);

        // Stop then Start restarts the interval, so continuous resizing keeps pushing the render
        // back.
        pageView.Resize += (_, _) => { resizeTimer.Stop(); resizeTimer.Start(); };
        resizeTimer.Tick += async (_, _) => { resizeTimer.Stop(); await RefreshPageAsync(); };
        pageView.KeyDown += PageView_KeyDown;

        JoinStartPage();
        JoinAnnotations();
        JoinAttachments();
        InitSummary();
        InitSignatures();
        InitForms();
        ApplyTheme();
        RestoreWindow();
        ShowStartPage();
    }

    /// <summary>
    /// Wraps a panel in a tab page whose caption is passed through Lng.T.
    /// </summary>
    private TabPage Tab(string text, Control content)
    {
        var page = new TabPage(Lng.T(text));
        page.Controls.Add(content);
        return page;
    }

    /// <summary>Colours the start page and the panels (the light theme: nothing switches to the dark one).</summary>
    private void ApplyTheme()
    {
        Color back = SystemColors.Window, fore = SystemColors.WindowText, secondary = SystemColors.GrayText;
        Color selection = Color.FromArgb(204, 228, 247), hover = Color.FromArgb(229, 243, 255), icon = Color.FromArgb(64, 64, 64);
        Color accent = Color.FromArgb(0, 120, 212), link = Color.FromArgb(0, 102, 204);
        var renderer = new ViewerStripRenderer(dark);
        toolStrip.Renderer = renderer;
        startPage.ApplyTheme(dark, back, fore, secondary, selection, hover, back, fore, link, accent, renderer, icon);
        startPage.UpdateMenuIcons();
        annotationPanel.ApplyTheme(dark, back, fore, secondary, Color.FromArgb(240, 240, 240), selection, hover, icon, accent, renderer);
        attachmentPanel.ApplyTheme(back, fore, secondary, selection, hover, icon, renderer);
        summaryPanel.ApplyTheme(dark, back, fore, secondary, icon, link, Color.Firebrick, renderer, renderer);
        pageView.BackColor = Color.FromArgb(200, 200, 200);
    }

    // ------------------------------------------------------------------ window --

    private void RestoreWindow()
    {
        // With no saved size (zero or negative), the default placement and size stay unchanged.
        if (settings.WindowWidth <= 0 || settings.WindowHeight <= 0)
            return;
        var bounds = new Rectangle(settings.WindowX, settings.WindowY, settings.WindowWidth, settings.WindowHeight);
        // The saved position is used only if some screen's working area still overlaps it; a
        // window saved on a monitor that is gone keeps only its size and lets Windows place it.
        if (Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(bounds)))
        {
            StartPosition = FormStartPosition.Manual;
            Bounds = bounds;
        }
        else
        {
            Size = bounds.Size;
        }
        // Maximizing after Bounds is set keeps the saved rectangle as the size to restore to.
        if (settings.WindowMaximized)
            WindowState = FormWindowState.Maximized;
    }

    /// <summary>
    /// The command-line file is opened only once the form is visible, so the prompt and any error
    /// dialog have a shown owner.
    /// </summary>
    protected override async void OnShown(EventArgs e)
    {
        base.OnShown(e);
        if (options.Path is { } path)
            await OpenFileAsync(path);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // The base call runs first, so a cancel set by another FormClosing handler is respected
        // before anything here is done.
        base.OnFormClosing(e);
        if (e.Cancel)
            return;
        // Only a window not opened from the start page collects the others, namely every open
        // MainForm flagged fromStartPage, so closing the first window closes them too.
        List<MainForm> others = fromStartPage ? [] : Application.OpenForms.OfType<MainForm>().Where(f => f.fromStartPage).ToList();
        // Prompting is needed when this document has unsaved changes or other windows must close
        // first, unless this close was already confirmed.
        if ((document is { Modified: true } || others.Count > 0) && !closeConfirmed)
        {
            // Asking may save, which takes the PDFium thread: the close comes again once answered,
            // after the windows opened from the start page, each asking for its own changes.
            e.Cancel = true;
            // BeginInvoke runs the prompts after this event returns. Each window is confirmed,
            // flagged and closed in turn, this one last. A Cancel stops the loop: with start-page
            // windows A and B, cancelling B's prompt leaves B and this window open while A is
            // closed.
            BeginInvoke(new Action(async () =>
            {
                foreach (MainForm window in others.Append(this))
                {
                    if (!await window.ConfirmCloseAsync())
                        return;
                    window.closeConfirmed = true;
                    window.Close();
                }
            }));
            return;
        }
        // RestoreBounds gives the normal-state rectangle while the window is maximized or
        // minimized, so the size saved is always the one to return to.
        Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
        settings.WindowMaximized = WindowState == FormWindowState.Maximized;
        (settings.WindowX, settings.WindowY, settings.WindowWidth, settings.WindowHeight) = (bounds.X, bounds.Y, bounds.Width, bounds.Height);
        SaveSettings();
        // Runs only after any prompt was answered, so changes the user discarded are dropped here
        // with the document.
        CloseDocument();
    }

    private void SaveSettings()
    {
        // Only IO and access errors are shown in a dialog; any other exception propagates.
        try { settings.Save(); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            TaskDlg.ErrTaskDlg(Handle, Lng.T("Die Einstellungen konnten nicht gespeichert werden."), ex);
        }
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // ProcessCmdKey sees shortcuts before the focused control does; a guard that fails lets
        // the key fall through to the base handling.
        switch (keyData)
        {
            case Keys.Control | Keys.O: OpenDialog(); return true;
            // The save task is not awaited; SaveAsync reports its own errors in a dialog.
            case Keys.Control | Keys.S when document != null: _ = SaveAsync(documentPath); return true;
            case Keys.Control | Keys.Shift | Keys.S when document != null: _ = SaveAsAsync(); return true;
            // PerformClick reuses the button's handler, so Ctrl+W goes through the same
            // unsaved-changes prompt.
            case Keys.Control | Keys.W when document != null: btnClose.PerformClick(); return true;
        }
        return base.ProcessCmdKey(ref msg, keyData);
    }

    protected override void OnDragEnter(DragEventArgs e)
    {
        base.OnDragEnter(e);
        // Shows the copy cursor only when the drop holds at least one .pdf path; otherwise
        // dropping is refused.
        e.Effect = DroppedPdf(e) != null ? DragDropEffects.Copy : DragDropEffects.None;
    }

    protected override async void OnDragDrop(DragEventArgs e)
    {
        base.OnDragDrop(e);
        if (DroppedPdf(e) is { } path)
            await OpenFileAsync(path);
    }

    /// <summary>
    /// Picks the first dropped path ending in .pdf, ignoring case: ["a.txt", "B.PDF"] yields
    /// "B.PDF", while non-file data or no PDF yields null.
    /// </summary>
    private static string? DroppedPdf(DragEventArgs e)
        => (e.Data?.GetData(DataFormats.FileDrop) as string[])?.FirstOrDefault(p => p.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase));

    // ---------------------------------------------------------------- document --

    private void OpenDialog()
    {
        using var dialog = new OpenFileDialog
        {
            Title = Lng.T("Dokument öffnen"),
            Filter = Lng.T("PDF-Dokumente (*.pdf)|*.pdf|Alle Dateien (*.*)|*.*"),
        };
        // Starts the dialog in the open file's folder; with nothing open the dialog's own default
        // is used.
        if (documentPath.Length > 0)
            dialog.InitialDirectory = Path.GetDirectoryName(documentPath);
        if (dialog.ShowDialog(this) == DialogResult.OK)
            _ = OpenFileAsync(dialog.FileName);
    }

    /// <summary>Opens the file in this window; a file that cannot be opened leaves the window as it was.</summary>
    internal async Task OpenFileAsync(string path)
    {
        // The prompt comes first: cancelling it, or a failed save, leaves the current document
        // open and returns.
        if (!await ConfirmCloseAsync())
            return;
        PdfiumDocument opened;
        try
        {
            // Opened into a local variable, so the old document is closed and replaced only after
            // this succeeds.
            opened = await PdfiumDocument.OpenAsync(path);
        }
        catch (Exception ex)
        {
            TaskDlg.ErrTaskDlg(Handle, string.Format(Lng.T("„{0}“ kann nicht geöffnet werden."), Path.GetFileName(path)), ex);
            return;
        }
        CloseDocument();
        document = opened;
        // Stored as a full path, so relative command-line paths and dialog paths map to the same
        // recent-file key.
        documentPath = Path.GetFullPath(path);
        currentPage = 0;
        AddRecent(documentPath);
        startPage.Deactivate();
        startPage.Visible = false;
        split.Visible = true;
        // Gives the sidebar about 300 pixels: a split 1200 wide puts the splitter at 900, while
        // one 310 wide gives 10, which is raised to Panel1MinSize.
        split.SplitterDistance = Math.Max(split.Panel1MinSize, split.Width - 300);
        UpdateCommands();
        pageView.Focus();
        // The page is rendered before annotations and attachments are read, so it appears first;
        // the annotation list is then emptied and flagged stillLoading until
        // ReloadAnnotationsAsync fills it.
        await RefreshPageAsync();
        annotationPanel.SetEntries([], stillLoading: true);
        annotationPanel.Editable = opened.CanModify;
        attachmentPanel.SetEntries(await opened.AttachmentsAsync());
        await ReloadAnnotationsAsync();
        // Invoking a multicast Func<Task> directly would run every handler but return only the
        // last task; walking the invocation list lets each handler be awaited in turn.
        if (DocumentOpened != null)
            foreach (Func<Task> handler in DocumentOpened.GetInvocationList().Cast<Func<Task>>())
                await handler();
    }

    /// <summary>Asks whether unsaved changes are saved first; false when the user cancels.</summary>
    private async Task<bool> ConfirmCloseAsync()
    {
        // No prompt when nothing is open or nothing has changed.
        if (document is not { Modified: true })
            return true;
        var save = new TaskDialogButton(Lng.T("Speichern"));
        var discard = new TaskDialogButton(Lng.T("Nicht speichern"));
        var page = new TaskDialogPage
        {
            Caption = Application.ProductName,
            Heading = string.Format(Lng.T("Änderungen an „{0}“ speichern?"), Path.GetFileName(documentPath)),
            Icon = TaskDialogIcon.Warning,
            AllowCancel = true,
            Buttons = { save, discard, TaskDialogButton.Cancel },
            DefaultButton = save,
        };
        TaskDialogButton answer = TaskDialog.ShowDialog(Handle, page, TaskDialogStartupLocation.CenterOwner);
        if (answer == discard)
            return true;
        // Cancel, or closing the dialog, gives false; Save gives true only if the save succeeded,
        // so a failed save keeps the document open.
        return answer == save && await SaveAsync(documentPath);
    }

    private void CloseDocument()
    {
        if (document == null)
            return;
        // Disposes first, then clears the view; SetPage with a null image also disposes the page
        // bitmap the view held.
        document.Dispose();
        document = null;
        documentPath = string.Empty;
        pageView.SetPage(null, 0, null);
        annotationPanel.Clear();
        attachmentPanel.Clear();
        // Subscribers run after the panels are cleared and before the start page is shown again.
        DocumentClosed?.Invoke();
        ShowStartPage();
    }

    private void ShowStartPage()
    {
        split.Visible = false;
        startPage.Visible = true;
        RefreshStartPage();
        UpdateCommands();
    }

    /// <summary>
    /// The path may differ from documentPath for Save As; on success the window switches to the new
    /// file and moves it to the top of the recent list.
    /// </summary>
    private async Task<bool> SaveAsync(string path)
    {
        if (document == null)
            return false;
        try
        {
            await document.SaveAsync(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            TaskDlg.ErrTaskDlg(Handle, Lng.T("Das Dokument konnte nicht gespeichert werden."), ex);
            return false;
        }
        documentPath = Path.GetFullPath(path);
        AddRecent(documentPath);
        UpdateCommands();
        return true;
    }

    private async Task SaveAsAsync()
    {
        if (document == null)
            return;
        // Proposes the current file name and folder, so accepting the dialog as it is overwrites
        // the open file.
        using var dialog = new SaveFileDialog
        {
            Title = Lng.T("Speichern unter"),
            Filter = Lng.T("PDF-Dokumente (*.pdf)|*.pdf"),
            FileName = Path.GetFileName(documentPath),
            InitialDirectory = Path.GetDirectoryName(documentPath),
        };
        if (dialog.ShowDialog(this) == DialogResult.OK)
            await SaveAsync(dialog.FileName);
    }

    /// <summary>Title, page number and the commands that need a document, after any change.</summary>
    private void UpdateCommands()
    {
        bool open = document != null;
        // A modified document puts an asterisk first, for example "*report.pdf – " followed by the
        // product name.
        Text = open
            ? (document!.Modified ? "*" : "") + Path.GetFileName(documentPath) + " – " + Application.ProductName
            : Application.ProductName;
        // Enables every document command first; the lines below then narrow the ones with extra
        // conditions.
        foreach (ToolStripItem item in new ToolStripItem[] { btnSave, btnSaveAs, btnClose, btnPrevious, labelPageCount, btnNext, btnRotate })
            item.Enabled = open;
        btnSave.Enabled = open && document!.Modified;
        btnRotate.Enabled = open && document!.CanModify;
        btnPrevious.Enabled = open && currentPage > 0;
        // With 3 pages, currentPage 2 disables Next because 2 < 2 is false; when nothing is open,
        // && stops before document is read.
        btnNext.Enabled = open && currentPage < document!.PageCount - 1;
        labelPageCount.Text = open ? $"{currentPage + 1} / {document!.PageCount}" : string.Empty;
    }

    // -------------------------------------------------------------------- pages --

    internal async Task GoToPageAsync(int page)
    {
        if (document == null)
            return;
        // Clamps into range: with 5 pages, -1 becomes 0 and int.MaxValue becomes 4; a document
        // with no pages gives 0.
        int target = Math.Max(0, Math.Min(document.PageCount - 1, page));
        // Skips rendering when the page is already shown; a null Image, as after a close, forces a
        // render.
        if (target == currentPage && pageView.Image != null)
            return;
        currentPage = target;
        // Each page change starts scrolled to the top-left.
        pageView.AutoScrollPosition = Point.Empty;
        await RefreshPageAsync();
    }

    /// <summary>Renders the current page anew at the view's width, after a change or a resize.</summary>
    private async Task RefreshPageAsync()
    {
        // UpdateCommands runs first, so the page label and buttons change before the render
        // finishes.
        UpdateCommands();
        if (document == null)
            return;
        // Example: a resize starts render 7, then a page click starts render 8; when render 7's
        // bitmap arrives the numbers differ and it is discarded.
        int version = ++renderVersion;
        // Captured so a document that was closed or replaced while rendering is detected
        // afterwards.
        PdfiumDocument shown = document;
        SizeF size = shown.PageSize(currentPage);
        // The page fills the view's width minus both margins and a scrollbar: a client width of
        // 900 with a 17-pixel scrollbar gives 900 - 24 - 17 = 859, and never less than 100.
        int width = Math.Max(100, pageView.ClientSize.Width - 2 * PageView.Margin - SystemInformation.VerticalScrollBarWidth);
        // Keeps the page's aspect ratio: a 612 × 792 page at width 859 gives 859 × 792 / 612 =
        // 1111.6, truncated to 1111.
        int height = Math.Max(1, (int)(width * size.Height / size.Width));
        Bitmap image = await shown.RenderPageAsync(currentPage, width, height);
        // A stale bitmap is not handed to the view, so it must be disposed here.
        if (version != renderVersion || shown != document)
        {
            image.Dispose();
            return;
        }
        // The view takes ownership of the bitmap and disposes it when the next one arrives.
        pageView.SetPage(shown, currentPage, image);
    }

    private async void PageView_KeyDown(object? sender, KeyEventArgs e)
    {
        // Up and Down scroll by 40 pixels instead of changing pages.
        if (e.KeyCode is Keys.Up or Keys.Down)
        {
            e.Handled = true;
            Point scroll = pageView.AutoScrollPosition;
            // AutoScrollPosition reads back negative offsets but is set with positive ones, hence
            // the negation; scrolled 100 down, Down sets Y to 140.
            pageView.AutoScrollPosition = new Point(-scroll.X, -scroll.Y + (e.KeyCode == Keys.Down ? 40 : -40));
            pageView.Invalidate();
            return;
        }
        // Ctrl+End asks for int.MaxValue, which GoToPageAsync clamps to the last page; Home and
        // End without Ctrl map to null.
        int? target = e.KeyCode switch
        {
            Keys.PageDown or Keys.Right => currentPage + 1,
            Keys.PageUp or Keys.Left => currentPage - 1,
            Keys.Home when e.Control => 0,
            Keys.End when e.Control => int.MaxValue,
            _ => null,
        };
        // Keys with no page target are left unhandled for other handlers.
        if (target is not { } page)
            return;
        e.Handled = true;
        await GoToPageAsync(page);
    }

    private async Task RotateAsync()
    {
        if (document == null)
            return;
        // RotationForm works with one-based page numbers.
        using var form = new RotationForm(currentPage + 1, document.PageCount, dark);
        Rectangle button = btnRotate.Bounds;
        // Opens the dialog just below the Rotate button.
        form.Location = toolStrip.PointToScreen(new Point(button.Left, button.Bottom));
        if (form.ShowDialog(this) != DialogResult.OK)
            return;
        // The selected pages are one-based, so p - 1 turns them into the indexes RotatePagesAsync
        // expects.
        await document.RotatePagesAsync(form.SelectedPages.Select(p => p - 1), form.RotationDelta);
        await RefreshPageAsync();
    }

    // -------------------------------------------------------------- annotations --

    private void JoinAnnotations()
    {
        // Activating an entry in the list shows its page; GoToPageAsync clamps the number.
        annotationPanel.EntryActivated += async (_, entry) => await GoToPageAsync(entry.Page);
        // A click on an annotation of the page, where no signature is placed and no form field takes it, selects its entry.
        pageView.PageClick += async (_, e) =>
        {
            // Among annotations whose bounds contain the point, the last one in list order wins.
            // The check after the await drops the click if another document was opened in the
            // meantime.
            if (e.Button != MouseButtons.Left || placing != null || document is not { } shown
                || annotations.LastOrDefault(a => a.Page == e.Page && a.Bounds.Contains(e.PagePoint)) is not { } hit
                || await FieldAtAsync(shown, e) != null || shown != document)
                return;
            // The sidebar switches to the annotations tab only when SelectAnnotation finds the
            // entry.
            if (annotationPanel.SelectAnnotation(hit.Page, hit.Number) != null)
                sidebar.SelectedTab = (TabPage)annotationPanel.Parent;
        };
        annotationPanel.EditRequested += async (_, entry) =>
        {
            // Ask returns null on Cancel, which leaves the annotation unchanged; an empty text
            // returned by OK is still written.
            if (document == null || InputForm.Ask(this, Lng.T("Anmerkung bearbeiten"), Lng.T("Text:"), entry.Contents, multiline: true) is not { } text)
                return;
            await AnnotationAccess.SetContentsAsync(document, entry, text);
            await AnnotationsChangedAsync();
        };
        annotationPanel.DeleteRequested += async (_, entry) =>
        {
            if (document == null)
                return;
            await AnnotationAccess.DeleteAsync(document, entry);
            await AnnotationsChangedAsync();
        };
        annotationPanel.DeleteAllRequested += async (_, _) =>
        {
            // The count shown is annotationPanel.TotalCount, taken before anything is deleted.
            if (document == null || !Confirm(Lng.T("Alle Anmerkungen löschen?"),
                    string.Format(Lng.T("{0} Anmerkungen werden aus dem Dokument entfernt."), annotationPanel.TotalCount)))
                return;
            await AnnotationAccess.DeleteAllAsync(document);
            await AnnotationsChangedAsync();
        };
    }

    /// <summary>
    /// The list is reloaded keeping its position, then the page is rendered again so the image
    /// shows the change.
    /// </summary>
    private async Task AnnotationsChangedAsync()
    {
        await ReloadAnnotationsAsync(keepPosition: true);
        await RefreshPageAsync();
    }

    private async Task ReloadAnnotationsAsync(bool keepPosition = false)
    {
        if (document is not { } shown)
            return;
        List<AnnotationEntry> entries = await AnnotationAccess.ReadAsync(shown);
        // The entries are applied only if the document they were read from is still open, and
        // annotations is updated in the same step, so page clicks test against what the panel
        // lists.
        if (shown == document)
            annotationPanel.SetEntries(annotations = entries, false, keepPosition);
    }

    private bool Confirm(string heading, string text)
    {
        var yes = new TaskDialogButton(Lng.T("Ja"));
        var page = new TaskDialogPage
        {
            Caption = Application.ProductName,
            Heading = heading,
            Text = text,
            Icon = TaskDialogIcon.Warning,
            AllowCancel = true,
            Buttons = { yes, TaskDialogButton.Cancel },
            DefaultButton = yes,
        };
        // True only for Yes; Cancel or closing the dialog gives false.
        return TaskDialog.ShowDialog(Handle, page, TaskDialogStartupLocation.CenterOwner) == yes;
    }

    // -------------------------------------------------------------- attachments --

    private void JoinAttachments()
    {
        attachmentPanel.OpenRequested += async (_, entry) =>
        {
            // The loader is a delegate, so the attachment bytes are read only when AttachmentFiles
            // calls it, from the document captured here.
            if (document is { } shown)
                await AttachmentFiles.OpenAsync(this, entry.Name, () => shown.AttachmentDataAsync(entry.Index));
        };
        attachmentPanel.SaveRequested += async (_, entry) =>
        {
            if (document is { } shown)
                await AttachmentFiles.SaveAsAsync(this, entry.Name, () => shown.AttachmentDataAsync(entry.Index));
        };
        attachmentPanel.SaveAllRequested += async (_, _) =>
        {
            if (document is not { } shown)
                return;
            // Pairs each listed attachment's name with a loader, so files are read one at a time
            // while they are saved.
            List<(string Name, Func<Task<byte[]>> Load)> files = attachmentPanel.Entries
                .Select(entry => (entry.Name, (Func<Task<byte[]>>)(() => shown.AttachmentDataAsync(entry.Index)))).ToList();
            // The open file's folder is the default target; a null result shows no message,
            // otherwise the message reads like "2 von 3" with the folder below.
            if (await AttachmentFiles.SaveAllAsync(this, files, Path.GetDirectoryName(documentPath)!) is { } saved)
                TaskDlg.MsgTaskDlg(Handle, string.Format(Lng.T("{0} von {1} Anhängen gespeichert."), saved.Count, files.Count),
                    saved.Folder, TaskDialogIcon.Information);
        };
    }

    // --------------------------------------------------------------- start page --

    private void JoinStartPage()
    {
        // Restores the collapsed state of both lists; CollapsedChanged below writes it back.
        startPage.FavoritesCollapsed = settings.FavoritesCollapsed;
        startPage.RecentCollapsed = settings.RecentCollapsed;
        startPage.OpenRequested += async (_, entry) =>
        {
            // A missing file is not opened; the user is offered to remove its entry instead.
            if (entry.Exists)
            {
                await OpenFileAsync(entry.Path);
                return;
            }
            if (Confirm(string.Format(Lng.T("„{0}“ wurde nicht gefunden."), entry.Title), Lng.T("Aus der Liste entfernen?")))
                RemoveEntries([entry]);
        };
        startPage.OpenDialogRequested += (_, _) => OpenDialog();
        startPage.ShowInFolderRequested += (_, entry) =>
        {
            // Starts entry.Location through the shell; the listed exceptions are shown as an error
            // instead of ending the handler.
            try { Process.Start(new ProcessStartInfo(entry.Location) { UseShellExecute = true }); }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or FileNotFoundException)
            {
                TaskDlg.ErrTaskDlg(Handle, Lng.T("Der Ordner konnte nicht angezeigt werden."), ex);
            }
        };
        startPage.AddFavoriteRequested += (_, entry) =>
        {
            if (InputForm.Ask(this, Lng.T("Zu den Favoriten hinzufügen"), Lng.T("Name:"), entry.Title, multiline: false) is not { } name)
                return;
            // The name is trimmed, and a blank name falls back to the entry's title, so "  "
            // becomes entry.Title.
            settings.Favorites.Add(new Favorite { Path = entry.Path, Name = name.Trim().Length > 0 ? name.Trim() : entry.Title });
            SaveSettings();
            RefreshStartPage();
        };
        startPage.RemoveFavoriteRequested += (_, entry) => RemoveEntries([entry]);
        startPage.RemoveRecentRequested += (_, entry) => RemoveEntries([entry]);
        // Removing the checked entries drops only recent files; checked favourites stay.
        startPage.RemoveCheckedRequested += (_, entries) => RemoveEntries(entries.Where(e => !e.Favorite).ToList());
        startPage.ClearRequested += (_, _) =>
        {
            if (!Confirm(Lng.T("Liste leeren?"), Lng.T("Die zuletzt geöffneten Dateien werden aus der Liste entfernt. Die Favoriten bleiben.")))
                return;
            // Only the history is cleared; Favorites is a separate list and is kept.
            settings.RecentFiles.Clear();
            SaveSettings();
            RefreshStartPage();
        };
        startPage.OpenCheckedRequested += (_, entries) =>
        {
            // Opens one modeless window per existing path; fromStartPage lets the first window
            // close these windows before itself.
            foreach (string path in StartPage.ExistingPaths(entries))
                new MainForm(new StartOptions(path)) { fromStartPage = true }.Show();
            startPage.ClearChecked();
        };
        // Only files that still exist are merged, in the order ExistingPaths returns them.
        startPage.MergeRequested += async (_, entries) => await MergeAsync(StartPage.ExistingPaths(entries));
        startPage.CollapsedChanged += (_, _) =>
        {
            settings.FavoritesCollapsed = startPage.FavoritesCollapsed;
            settings.RecentCollapsed = startPage.RecentCollapsed;
            SaveSettings();
        };
        // Drags over the start page reach the form's handlers, so dropping a PDF there opens it as
        // it would on the form.
        startPage.DragEnter += (_, e) => OnDragEnter(e);
        startPage.DragDrop += (_, e) => OnDragDrop(e);
    }

    /// <summary>The favourites, then the recent files newest first, as the start page lists them.</summary>
    internal static List<RecentEntry> RecentEntries(AppSettings settings)
    {
        var entries = new List<RecentEntry>();
        if (settings.FavoritesEnabled)
            entries.AddRange(settings.Favorites.Select(f => Entry(f.Path, f.Name, true, settings.RecentFiles.TryGetValue(f.Path, out DateTime opened) ? opened : null)));
        if (settings.HistoryEnabled)
            entries.AddRange(settings.RecentFiles.OrderByDescending(r => r.Value).Select(r => Entry(r.Key, Path.GetFileName(r.Key), false, r.Value)));
        return entries;

        static RecentEntry Entry(string path, string title, bool favorite, DateTime? opened)
        {
            var file = new FileInfo(path);
            bool exists = file.Exists;
            // For a favourite "a.pdf" of 1000 bytes this gives "f|a.pdf" and "a.pdf|1000|"
            // followed by the write ticks; a missing file gets length -1 and "a.pdf|-".
            return new RecentEntry(path, title, file.DirectoryName ?? string.Empty, favorite, exists, opened,
                exists ? file.Length : -1, (favorite ? "f|" : "r|") + path,
                path + "|" + (exists ? file.Length + "|" + file.LastWriteTimeUtc.Ticks : "-"));
        }
    }

    private void RefreshStartPage()
        => startPage.SetEntries(RecentEntries(settings), settings.FavoritesEnabled, settings.HistoryEnabled);

    /// <summary>Puts the file on top of the recent files, which keep at most <see cref="MaxRecentFiles"/>.</summary>
    internal static void AddRecent(AppSettings settings, string path)
    {
        // With history disabled, nothing is recorded.
        if (!settings.HistoryEnabled)
            return;
        // Reopening a listed file only updates its timestamp, which moves it to the top.
        settings.RecentFiles[path] = DateTime.Now;
        // With 31 entries, Skip(30) leaves only the oldest, which is removed; ToList copies the
        // keys before the dictionary is changed.
        foreach (string old in settings.RecentFiles.OrderByDescending(r => r.Value).Skip(MaxRecentFiles).Select(r => r.Key).ToList())
            settings.RecentFiles.Remove(old);
    }

    private void AddRecent(string path)
    {
        AddRecent(settings, path);
        SaveSettings();
    }

    private void RemoveEntries(IReadOnlyList<RecentEntry> entries)
    {
        foreach (RecentEntry entry in entries)
        {
            // A favourite is removed only when both path and name match, so the same file saved
            // under another name stays.
            if (entry.Favorite)
                settings.Favorites.RemoveAll(f => f.Path == entry.Path && f.Name == entry.Title);
            else
                settings.RecentFiles.Remove(entry.Path);
        }
        SaveSettings();
        RefreshStartPage();
    }

    /// <summary>Merges the files' pages, in their order, into a new PDF and opens it.</summary>
    private async Task MergeAsync(IReadOnlyList<string> paths)
    {
        // Uses the first path's folder, so the list needs at least one path.
        using var dialog = new SaveFileDialog
        {
            Title = Lng.T("Zusammengeführtes Dokument speichern"),
            Filter = Lng.T("PDF-Dokumente (*.pdf)|*.pdf"),
            FileName = Lng.T("Zusammengeführt") + ".pdf",
            InitialDirectory = Path.GetDirectoryName(paths[0]),
        };
        if (dialog.ShowDialog(this) != DialogResult.OK)
            return;
        try
        {
            // Merging runs on a pool thread, so the window keeps handling messages while the files
            // are read and written.
            await Task.Run(() => Merge(paths, dialog.FileName));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or PdfReaderException)
        {
            TaskDlg.ErrTaskDlg(Handle, Lng.T("Die Dateien konnten nicht zusammengeführt werden."), ex);
            return;
        }
        // The checked entries are cleared only after a successful merge, so after an error the
        // user can retry.
        startPage.ClearChecked();
        await OpenFileAsync(dialog.FileName);
    }

    internal static void Merge(IReadOnlyList<string> paths, string target)
    {
        // Each input is opened in Import mode, which PDFsharp requires for copying its pages into
        // another document; its pages are appended in order, path by path.
        using var output = new PdfDocument();
        foreach (string path in paths)
        {
            using PdfDocument input = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            foreach (PdfPage page in input.Pages)
                output.AddPage(page);
        }
        // Writes the new file to target; an existing file at that path is overwritten.
        output.Save(target);
    }

    // ------------------------------------------------------------------ dialogs --

    /// <summary>A small dialog that asks for one text.</summary>
    private sealed class InputForm : Form
    {
        private readonly TextBox box;

        private InputForm(string title, string label, string value, bool multiline)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // A multiline box gets a taller dialog (200 instead of 110) and a taller text box (120
            // instead of 23).
            ClientSize = new Size(360, multiline ? 200 : 110);
            var caption = new Label { Text = label, Location = new Point(12, 10), AutoSize = true };
            box = new TextBox
            {
                Text = value, Multiline = multiline, AcceptsReturn = multiline,
                ScrollBars = multiline ? ScrollBars.Vertical : ScrollBars.None,
                Bounds = new Rectangle(12, 30, 336, multiline ? 120 : 23),
            };
            // Both buttons sit 36 pixels above the bottom, so they follow the height chosen above.
            var ok = new Button { Text = Lng.T("OK"), DialogResult = DialogResult.OK, Bounds = new Rectangle(192, ClientSize.Height - 36, 75, 25) };
            var cancel = new Button { Text = Lng.T("Abbrechen"), DialogResult = DialogResult.Cancel, Bounds = new Rectangle(273, ClientSize.Height - 36, 75, 25) };
            Controls.AddRange([caption, box, ok, cancel]);
            // Without an AcceptButton, Enter adds a new line in a multiline box; Escape cancels in
            // both modes.
            AcceptButton = multiline ? null : ok;
            CancelButton = cancel;
        }

        public static string? Ask(IWin32Window owner, string title, string label, string value, bool multiline)
        {
            using var form = new InputForm(title, label, value, multiline);
            // Returns the text only on OK; Cancel or closing the dialog returns null.
            return form.ShowDialog(owner) == DialogResult.OK ? form.box.Text : null;
        }
    }
}

/// <summary>The arguments of a click on the page: the page point in PDF user space and where the control was hit.</summary>
internal sealed class PageClickEventArgs(int page, PointF pagePoint, Point controlPoint, MouseButtons button) : EventArgs
{
    public int Page { get; } = page;
    public PointF PagePoint { get; } = pagePoint;
    public Point ControlPoint { get; } = controlPoint;
    public MouseButtons Button { get; } = button;
    public bool Handled { get; set; }
}

/// <summary>Shows the current page, rendered to the view's width, in a scrollable area.</summary>
internal sealed class PageView : ScrollableControl
{
    /// <summary>
    /// Hides Control.Margin: the fixed gap in pixels around the page image, used both for layout
    /// here and for the render width in MainForm.
    /// </summary>
    public new const int Margin = 12;

    private PdfiumDocument? document;
    private int page;

    public PageView()
    {
        // Double buffering avoids flicker while scrolling repaints the image.
        DoubleBuffered = true;
        AutoScroll = true;
        // Selectable lets the view take focus for keys; ResizeRedraw repaints on every resize,
        // since the image is centred on the width.
        SetStyle(ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
    }

    public Bitmap? Image { get; private set; }

    public event EventHandler<PageClickEventArgs>? PageClick;

    /// <summary>
    /// Disposes the previous bitmap and takes ownership of the new one; passing null clears the
    /// view and the scroll area.
    /// </summary>
    public void SetPage(PdfiumDocument? shown, int index, Bitmap? image)
    {
        Image?.Dispose();
        (document, page, Image) = (shown, index, image);
        // The scroll area is the image plus the margin on each side, so an 859 × 1111 image gives
        // 883 × 1135.
        AutoScrollMinSize = image == null ? Size.Empty : new Size(image.Width + 2 * Margin, image.Height + 2 * Margin);
        Invalidate();
    }

    /// <summary>Where the page image lies in client coordinates.</summary>
    private Rectangle ImageBounds => Image == null ? Rectangle.Empty
        : new Rectangle(Math.Max(Margin, (ClientSize.Width - Image.Width) / 2) + AutoScrollPosition.X, Margin + AutoScrollPosition.Y, Image.Width, Image.Height);

    /// <summary>A rectangle in PDF user space (left, bottom, width, height) in client coordinates.</summary>
    public Rectangle ToControl(RectangleF pageRect)
    {
        // Without a document or image there is nothing to map, so the result is an empty
        // rectangle.
        if (document == null || Image == null)
            return Rectangle.Empty;
        // PageToDevice gives coordinates relative to the image; adding the image's position
        // converts them to client coordinates.
        RectangleF device = document.PageToDevice(page, Image.Size, pageRect);
        Rectangle image = ImageBounds;
        return Rectangle.Round(new RectangleF(device.X + image.X, device.Y + image.Y, device.Width, device.Height));
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (Image == null)
            return;
        Rectangle bounds = ImageBounds;
        // A translucent shadow offset by 2 pixels down and right, drawn before the image so only
        // its edge shows.
        using (var shadow = new SolidBrush(Color.FromArgb(60, 0, 0, 0)))
            e.Graphics.FillRectangle(shadow, bounds.X + 2, bounds.Y + 2, bounds.Width, bounds.Height);
        // Drawn at its pixel size, since it was rendered at the width it is shown at.
        e.Graphics.DrawImageUnscaled(Image, bounds.Location);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // A click gives the view focus, so the arrow and page keys reach it afterwards.
        Focus();
        Rectangle bounds = ImageBounds;
        // Clicks outside the page image raise no PageClick.
        if (document == null || Image == null || !bounds.Contains(e.Location))
            return;
        // The click is made relative to the image's top-left corner before it is turned into page
        // coordinates.
        PointF point = document.DeviceToPage(page, Image.Size, new Point(e.X - bounds.X, e.Y - bounds.Y));
        PageClick?.Invoke(this, new PageClickEventArgs(page, point, e.Location, e.Button));
    }

    /// <summary>
    /// These keys would otherwise move focus between controls and never reach KeyDown.
    /// </summary>
    protected override bool IsInputKey(Keys keyData)
        => keyData is Keys.Left or Keys.Right or Keys.Up or Keys.Down or Keys.PageUp or Keys.PageDown || base.IsInputKey(keyData);

    /// <summary>
    /// The image position depends on AutoScrollPosition, so the view repaints after each wheel
    /// scroll.
    /// </summary>
    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        Invalidate();
    }

    /// <summary>
    /// The same repaint after a scrollbar scroll keeps the image in step with the new offset.
    /// </summary>
    protected override void OnScroll(ScrollEventArgs se)
    {
        base.OnScroll(se);
        Invalidate();
    }
}
