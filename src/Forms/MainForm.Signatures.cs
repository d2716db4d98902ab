/*
 * Adds a signature drop-down to the tool strip, rebuilt from SignatureStore each time it opens,
 * with entries to place a stored signature, draw a new one or remove one. Choosing a signature
 * enters placing mode with a cross cursor; the next left click on the page ends the mode and
 * writes the signature as an image centred on the click, while Escape or closing the document ends
 * it without placing. Changes to the stored list go through StoreSignatures, which trims it to the
 * store's limit.
 */
using System.Drawing.Imaging;
using PDFLight.Classes;
using PDFLight.Viewer;

namespace PDFLight.Forms;

/// <summary>The signature menu: stored signatures to place, a new one, removing one; placing by a click on the page.</summary>
internal sealed partial class MainForm
{
    /// <summary>Width on the page of a signature without a natural width.</summary>
    private const float DefaultSignatureWidthPt = 150;

    /// <summary>
    /// Enabled only while the open document can be modified.
    /// </summary>
    private readonly ToolStripDropDownButton btnSignature = new() { Enabled = false };
    /// <summary>
    /// The signature waiting for a click; non-null means placing mode.
    /// </summary>
    private Signature? placing;

    partial void InitSignatures()
    {
        btnSignature.Text = Lng.T("Unterschrift");
        toolStrip.Items.Add(btnSignature);
        // Refilling on each opening shows the file's current signatures.
        btnSignature.DropDownOpening += (_, _) => FillSignatureMenu();
        // The first fill gives the button its items before it is ever opened.
        FillSignatureMenu();
        DocumentOpened += () =>
        {
            btnSignature.Enabled = document is { CanModify: true };
            return Task.CompletedTask;
        };
        DocumentClosed += () =>
        {
            btnSignature.Enabled = false;
            StopPlacing();
        };
        pageView.PageClick += async (_, e) =>
        {
            if (placing is not { } signature || document is not { } shown || e.Button != MouseButtons.Left)
                return;
            // Marked handled so handlers that check Handled, such as field editing, skip this
            // click.
            e.Handled = true;
            // Placing mode ends before the insert, so a failure does not leave the cross cursor
            // waiting for another click.
            StopPlacing();
            try
            {
                await PlaceSignatureAsync(shown, e.Page, e.PagePoint, signature);
            }
            catch (Exception ex)
            {
                TaskDlg.ErrTaskDlg(Handle, Lng.T("Die Unterschrift konnte nicht eingefügt werden."), ex);
                return;
            }
            // Refreshes only when the same document is still shown after the await.
            if (shown == document)
                await RefreshPageAsync();
        };
        KeyDown += (_, e) =>
        {
            // Escape is taken only while placing; otherwise it is left for others.
            if (e.KeyCode != Keys.Escape || placing == null)
                return;
            e.Handled = true;
            StopPlacing();
        };
    }

    /// <summary>The stored signatures newest first, a new one, and the submenu to remove one.</summary>
    private void FillSignatureMenu()
    {
        // The drop-down takes the tool strip's renderer so it matches the current theme.
        btnSignature.DropDown.Renderer = toolStrip.Renderer;
        // Old items and their preview bitmaps are disposed first, since each fill makes new ones.
        DisposeItems(btnSignature.DropDownItems);
        List<Signature> stored = SignatureStore.Load();
        // The store keeps the oldest first, so reversing puts the newest at the top.
        stored.Reverse();
        var remove = new ToolStripMenuItem(Lng.T("Entfernen")) { Enabled = stored.Count > 0 };
        foreach (Signature signature in stored)
        {
            btnSignature.DropDownItems.Add(SignatureItem(signature, () => StartPlacing(signature)));
            // Removal matches by Id, so every stored entry with that Id goes.
            remove.DropDownItems.Add(SignatureItem(signature, () => ChangeSignatures(list => list.RemoveAll(s => s.Id == signature.Id))));
        }
        if (stored.Count > 0)
            btnSignature.DropDownItems.Add(new ToolStripSeparator());
        btnSignature.DropDownItems.Add(Lng.T("Neue Unterschrift…"), null, (_, _) => NewSignature());
        btnSignature.DropDownItems.Add(remove);

        static void DisposeItems(ToolStripItemCollection items)
        {
            // A copy of the items is walked, so disposing them cannot disturb the loop; submenus
            // are emptied first.
            foreach (ToolStripItem item in items.Cast<ToolStripItem>().ToList())
            {
                if (item is ToolStripMenuItem menu)
                    DisposeItems(menu.DropDownItems);
                item.Image?.Dispose();
                item.Dispose();
            }
            items.Clear();
        }
    }

    /// <summary>A menu item that shows the signature in black ink on white.</summary>
    private static ToolStripMenuItem SignatureItem(Signature signature, Action click)
    {
        // A 160 by 48 white preview with a 4-pixel border: the signature is fitted into 152 by 40.
        var image = new Bitmap(160, 48);
        using (Graphics g = Graphics.FromImage(image))
        {
            g.Clear(Color.White);
            signature.Draw(g, new RectangleF(4, 4, image.Width - 8, image.Height - 8), Color.Black);
        }
        // Image only, unscaled, so the preview shows at its drawn size.
        return new ToolStripMenuItem(null, image, (_, _) => click())
        {
            DisplayStyle = ToolStripItemDisplayStyle.Image,
            ImageScaling = ToolStripItemImageScaling.None,
        };
    }

    private void NewSignature()
    {
        using var form = new SignatureForm();
        // Only OK stores the new signature and starts placing it.
        if (form.ShowDialog(this) != DialogResult.OK)
            return;
        ChangeSignatures(list => list.Add(form.Signature));
        // Placing starts even when storing failed, as ChangeSignatures only reports that.
        StartPlacing(form.Signature);
    }

    /// <summary>Changes the stored signatures and tells the user when that fails.</summary>
    private void ChangeSignatures(Action<List<Signature>> change)
    {
        try
        {
            // False means the file was in use; read and write errors arrive as exceptions and are
            // shown with their details.
            if (!StoreSignatures(change))
                TaskDlg.MsgTaskDlg(Handle, Lng.T("Die Unterschriften konnten nicht geändert werden."),
                    Lng.T("Die Datei der Unterschriften wird gerade verwendet. Bitte später noch einmal versuchen."), TaskDialogIcon.Warning);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            TaskDlg.ErrTaskDlg(Handle, Lng.T("Die Unterschriften konnten nicht gespeichert werden."), ex);
        }
    }

    /// <summary>
    /// Changes the signatures on file and keeps at most <see cref="SignatureStore.Limit" />, the oldest dropped first;
    /// false when the file is in use.
    /// </summary>
    internal static bool StoreSignatures(Action<List<Signature>> change)
    {
        // Nothing changes when the file cannot be taken for change.
        if (!SignatureStore.TryLoadForChange(out List<Signature> list))
            return false;
        change(list);
        // The oldest are at the front: with 12 entries and a limit of 10, the first 2 are removed.
        if (list.Count > SignatureStore.Limit)
            list.RemoveRange(0, list.Count - SignatureStore.Limit);
        SignatureStore.Save(list);
        return true;
    }

    private void StartPlacing(Signature signature)
    {
        placing = signature;
        // The cross cursor marks placing mode; StopPlacing restores the default.
        pageView.Cursor = Cursors.Cross;
        // Focus moves to the page view so the next click and keys go there.
        pageView.Focus();
    }

    private void StopPlacing()
    {
        placing = null;
        pageView.Cursor = Cursors.Default;
    }

    /// <summary>
    /// Writes the signature into the page at its natural width, keeping its aspect, centred on <paramref name="center" />
    /// (PDF user space).
    /// </summary>
    internal static async Task PlaceSignatureAsync(PdfiumDocument document, int page, PointF center, Signature signature)
    {
        // Height follows the aspect: without a natural width, 150 points wide at aspect 0.4 gives
        // 60 points high.
        float width = signature.WidthPt ?? DefaultSignatureWidthPt, height = width * signature.Aspect;
        using Bitmap image = signature.LoadImage() ?? DrawStrokes(signature, width);
        // Centred on the click in PDF user space: centre (300, 200) and 150 by 60 give a rectangle
        // from (225, 170).
        await document.InsertImageAsync(page, new RectangleF(center.X - width / 2, center.Y - height / 2, width, height), image);

        // Black ink at 3 pixels per point on a transparent background.
        static Bitmap DrawStrokes(Signature signature, float width)
        {
            // Three pixels per point and at least 1 by 1: 150 points at aspect 0.4 give 450 by 180
            // pixels; the alpha channel keeps the background transparent.
            var bitmap = new Bitmap(Math.Max(1, (int)Math.Ceiling(width * 3)), Math.Max(1, (int)Math.Ceiling(width * 3 * signature.Aspect)),
                PixelFormat.Format32bppArgb);
            using Graphics g = Graphics.FromImage(bitmap);
            signature.Draw(g, new RectangleF(0, 0, bitmap.Width, bitmap.Height), Color.Black);
            return bitmap;
        }
    }
}
