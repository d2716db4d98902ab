/*
 * Builds a fixed-size modal form from a TaskDialogPage and returns the TaskDialogButton object
 * that was clicked, and gives TextBox a grey placeholder hint. ShowDialog first measures the texts
 * and button captions. It then places an optional icon and the wrapped labels, adds a
 * right-aligned button bar, and sizes the form to fit exactly. The click handlers and the
 * FormClosing handler share one captured result variable, and a null result at close returns
 * Cancel.
 */
using PDFLight.Classes;

namespace System.Windows.Forms;

// The task dialog of .NET, which net48 lacks: a small modal form with heading, text, icon and
// the page's buttons. Only the members the program calls.

internal enum TaskDialogIcon { None, Information, Warning, Error, Shield, ShieldWarningYellowBar }

internal enum TaskDialogStartupLocation { CenterScreen, CenterOwner }

internal sealed class TaskDialogButton(string text, bool allowCloseDialog = true)
{
    private bool Standard { get; init; }

    /// <summary>The caption; a standard button's in the UI language.</summary>
    public string Text => Standard ? Lng.T(text) : text;

    /// <summary>Whether a click closes the dialog.</summary>
    public bool AllowCloseDialog => allowCloseDialog;

    /// <summary>
    /// There is one shared instance each, so the button lists and the returned result are compared
    /// with these by reference, since the class overrides no equality.
    /// </summary>
    public static TaskDialogButton OK { get; } = new("OK") { Standard = true };

    public static TaskDialogButton Cancel { get; } = new("Abbrechen") { Standard = true };
}

internal sealed class TaskDialogPage
{
    public string? Caption { get; set; }
    /// <summary>The dialog is always as wide as its texts need (up to a limit); kept for the callers.</summary>
    public bool SizeToContent { get; set; }
    public string? Heading { get; set; }
    public string? Text { get; set; }
    public TaskDialogIcon Icon { get; set; }
    /// <summary>Whether Escape and the close box end the dialog (with <see cref="TaskDialogButton.Cancel"/>).</summary>
    public bool AllowCancel { get; set; }
    public List<TaskDialogButton> Buttons { get; } = [];
    public TaskDialogButton? DefaultButton { get; set; }
}

internal static class TaskDialog
{
    /// <summary>Shows the page modally over the owner's form and returns the button clicked (Cancel when closed otherwise).</summary>
    public static TaskDialogButton ShowDialog(nint owner, TaskDialogPage page, TaskDialogStartupLocation startupLocation = TaskDialogStartupLocation.CenterOwner)
    {
        Form? ownerForm = Control.FromHandle(owner) is { } control ? control as Form ?? control.FindForm() : null;
        // A page is cancellable when it allows cancel or lists the shared Cancel button; only then
        // do the close box and Escape end the dialog.
        bool cancellable = page.AllowCancel || page.Buttons.Contains(TaskDialogButton.Cancel);
        // A page with no buttons still gets one OK button, so buttons[0] below always exists.
        List<TaskDialogButton> pageButtons = page.Buttons.Count > 0 ? page.Buttons : [TaskDialogButton.OK];
        TaskDialogButton? result = null;

        Font font = SystemFonts.MessageBoxFont ?? Control.DefaultFont;
        using var headingFont = new Font(font.FontFamily, font.SizeInPoints * 1.3f, FontStyle.Bold, GraphicsUnit.Point);
        using var form = new DialogForm(cancellable)
        {
            Text = page.Caption ?? Application.ProductName,
            Font = font,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MinimizeBox = false,
            MaximizeBox = false,
            ControlBox = cancellable,
            ShowIcon = false,
            ShowInTaskbar = false,
            BackColor = SystemColors.Window,
            StartPosition = FormStartPosition.CenterScreen,
        };

        // Dpi passes values through unchanged, so these are 16, 10 and 32 pixels.
        int pad = Dpi.LogicalToDeviceUnits(16), gap = Dpi.LogicalToDeviceUnits(10), iconSize = Dpi.LogicalToDeviceUnits(32);
        // Each button is at least 88 pixels wide, or its caption's width plus 10 pixels on each
        // side: a caption of 100 pixels gives a 120-pixel button.
        var buttons = pageButtons.Select(b => new Button
        {
            Text = b.Text,
            UseVisualStyleBackColor = true,
            BackColor = SystemColors.Control,
            Size = new Size(Math.Max(Dpi.LogicalToDeviceUnits(88), TextRenderer.MeasureText(b.Text, font).Width + gap * 2), Dpi.LogicalToDeviceUnits(28)),
        }).ToList();
        // This is the widths plus the gaps between them, without a trailing gap: two 88-pixel
        // buttons give 98 + 98 - 10 = 186.
        int buttonsWidth = buttons.Sum(b => b.Width + gap) - gap;

        // Texts as wide as the longest line needs, between 240 and 440 logical pixels.
        var texts = new[] { (page.Heading, headingFont, Color.FromArgb(0, 51, 153)), (page.Text, font, SystemColors.WindowText) }
            .Where(t => !string.IsNullOrEmpty(t.Item1)).ToList();
        // With no heading or text the list is empty and DefaultIfEmpty yields 0, so the width
        // becomes 240; a line measuring 600 pixels is capped at 440 and wraps in its label.
        int textWidth = Math.Min(Dpi.LogicalToDeviceUnits(440), Math.Max(Dpi.LogicalToDeviceUnits(240),
            texts.Select(t => TextRenderer.MeasureText(t.Item1, t.Item2).Width + gap).DefaultIfEmpty(0).Max()));
        int x = pad, y = pad;
        using var iconImage = IconOf(page.Icon)?.ToBitmap();
        if (iconImage is not null)
        {
            form.Controls.Add(new PictureBox { Image = iconImage, SizeMode = PictureBoxSizeMode.StretchImage, Bounds = new Rectangle(pad, pad, iconSize, iconSize) });
            // The texts then start to the right of the icon: 16 + 32 + 10 + 2 = 60.
            x += iconSize + gap + 2;
        }
        foreach (var (text, textFont, color) in texts)
        {
            // This is the height of the text word-wrapped at textWidth, plus 2; each label gets
            // exactly that box, and y moves past it by one gap.
            int height = TextRenderer.MeasureText(text, textFont, new Size(textWidth, int.MaxValue), TextFormatFlags.WordBreak).Height + 2;
            form.Controls.Add(new Label { Text = text, Font = textFont, ForeColor = color, UseMnemonic = false, AutoSize = false, Bounds = new Rectangle(x, y, textWidth, height) });
            y += height + gap;
        }
        // y - gap drops the gap after the last label, and x > pad means an icon was placed, so its
        // bottom counts too. With an icon and no texts: max(6, 48) + 16 = 64.
        int contentBottom = Math.Max(y - gap, x > pad ? pad + iconSize : 0) + pad;
        int width = Math.Max(x + textWidth + pad, buttonsWidth + 2 * pad);

        var bar = new Panel { BackColor = SystemColors.Control, Bounds = new Rectangle(0, contentBottom, width, buttons[0].Height + 2 * gap) };
        int left = width - pad - buttonsWidth;
        for (int i = 0; i < buttons.Count; i++)
        {
            var (button, pageButton) = (buttons[i], pageButtons[i]);
            button.Location = new Point(left, gap);
            left += button.Width + gap;
            button.Click += (_, _) =>
            {
                // A button that may not close the dialog does nothing here: result stays as it was
                // and the form stays open.
                if (!pageButton.AllowCloseDialog)
                    return;
                result = pageButton;
                form.Close();
            };
            bar.Controls.Add(button);
        }
        form.Controls.Add(bar);
        form.ClientSize = new Size(width, bar.Bottom);

        // A null or missing DefaultButton makes IndexOf return -1, which Math.Max turns into the
        // first button.
        var defaultButton = buttons[Math.Max(0, pageButtons.IndexOf(page.DefaultButton!))];
        form.AcceptButton = defaultButton;
        form.Shown += (_, _) => defaultButton.Focus();
        // This blocks any close that no closing button set a result for on a page that cannot be
        // cancelled, such as Alt+F4.
        form.FormClosing += (_, e) => e.Cancel = result is null && !cancellable;
        // The dialog is centred only over a visible owner form; otherwise the CenterScreen set
        // above stays.
        if (ownerForm is { Visible: true } && startupLocation == TaskDialogStartupLocation.CenterOwner)
        {
            form.StartPosition = FormStartPosition.Manual;
            // With the owner at left 100 and 800 wide and the dialog 400 wide, left = 100 + (800 -
            // 400) / 2 = 300.
            form.Location = new Point(ownerForm.Left + (ownerForm.Width - form.Width) / 2, ownerForm.Top + (ownerForm.Height - form.Height) / 2);
        }
        form.ShowDialog(ownerForm);
        // Closing by Escape or the close box leaves result null, which returns the shared Cancel.
        return result ?? TaskDialogButton.Cancel;
    }

    /// <summary>The dialog's form: Escape closes it where the page may be cancelled.</summary>
    private sealed class DialogForm(bool cancellable) : Form
    {
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData != Keys.Escape || !cancellable)
                return base.ProcessDialogKey(keyData);
            // A close with result null passes the FormClosing check only because this page is
            // cancellable.
            Close();
            return true;
        }
    }

    private static Icon? IconOf(TaskDialogIcon icon) => icon switch
    {
        TaskDialogIcon.Information => SystemIcons.Information,
        TaskDialogIcon.Warning or TaskDialogIcon.ShieldWarningYellowBar => SystemIcons.Warning,
        TaskDialogIcon.Error => SystemIcons.Error,
        TaskDialogIcon.Shield => SystemIcons.Shield,
        _ => null,
    };
}

internal static class TextBoxExtensions
{
    extension(TextBox box)
    {
        /// <summary>A grey hint shown while the box is empty and has no focus.</summary>
        public string PlaceholderText
        {
            get => box.Controls.OfType<PlaceholderLabel>().FirstOrDefault()?.Text ?? string.Empty;
            set
            {
                if (box.Controls.OfType<PlaceholderLabel>().FirstOrDefault() is not { } label)
                    box.Controls.Add(label = new PlaceholderLabel(box));
                label.Text = value;
                label.Sync();
            }
        }
    }

    /// <summary>The hint: a label over the box's client area; a click on it focuses the box.</summary>
    private sealed class PlaceholderLabel : Label
    {
        private readonly TextBox box;

        public PlaceholderLabel(TextBox box)
        {
            this.box = box;
            AutoSize = false;
            AutoEllipsis = true;
            UseMnemonic = false;
            Cursor = Cursors.IBeam;
            // Any of these seven events of the box runs Sync, so changes to text, focus, colour,
            // font and size all update the hint.
            foreach (var handler in new Action<EventHandler>[] { h => box.TextChanged += h, h => box.GotFocus += h, h => box.LostFocus += h,
                h => box.BackColorChanged += h, h => box.ForeColorChanged += h, h => box.FontChanged += h, h => box.ClientSizeChanged += h })
                handler((_, _) => Sync());
            Click += (_, _) => box.Focus();
        }

        public void Sync()
        {
            // The hint is shown only when it is non-empty, the box is empty and the box has no
            // focus.
            Visible = Text.Length > 0 && box.TextLength == 0 && !box.Focused;
            Font = box.Font;
            BackColor = box.BackColor;
            // Half way between the text and the background: grey on light and dark boxes alike.
            Color fore = box.ForeColor, back = box.BackColor;
            // Black text on white gives (0 + 255) / 2 = 127 per channel, a mid grey.
            ForeColor = Color.FromArgb((fore.R + back.R) / 2, (fore.G + back.G) / 2, (fore.B + back.B) / 2);
            // The hint is inset by one pixel, and Math.Max keeps the size from going negative when
            // the box is very small.
            Bounds = new Rectangle(1, 1, Math.Max(0, box.ClientSize.Width - 1), Math.Max(0, box.ClientSize.Height - 1));
        }
    }
}
