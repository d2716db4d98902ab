/*
 * Floats a clear button inside a text box's right edge and reserves a matching native right margin
 * so typed text stays clear of it. Attach adds one hidden button and runs Update, which must run
 * again after text, size or theme changes to show or hide the button, copy the background and
 * resend the margin. A click empties the box and focuses it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PDFLight.Classes;

/// <summary>Clear-Button für Suchfelder: schwebt rechts in der Textbox und
/// löst den per EM_SETMARGINS reservierten rechten Rand ein.</summary>
internal static class SearchClear
{
    /// <summary>
    /// Edit-control message; with EC_RIGHTMARGIN only the right margin changes, read from the high
    /// word of lParam.
    /// </summary>
    private const uint EM_SETMARGINS = 0x00D3;
    private const int EC_RIGHTMARGIN = 0x0002;

    /// <summary>Fügt den Button der Box bei (einmalig) und richtet ihn ein.</summary>
    public static void Attach(TextBox box)
    {
        box.Controls.Add(new ClearButton(box) { Visible = false });
        Update(box);
    }

    /// <summary>Sichtbarkeit/Position/Rand anpassen – an jede Text-, Größen- oder Themenänderung.</summary>
    public static void Update(TextBox box)
    {
        // Boxes without an attached button are left alone; only the first button found is used.
        if (box.Controls.OfType<ClearButton>().FirstOrDefault() is not { } b) return;
        b.Visible = box.TextLength > 0;
        b.BackColor = box.BackColor;
        b.Invalidate();
        // The margin message needs a window handle, so it is skipped until the handle exists.
        if (!box.IsHandleCreated) return;
        // Example at 96 DPI with width 200: the button's Left is 200 - 22 - 1 = 177, so the margin
        // is 23; a hidden button leaves 2.
        int right = b.Visible ? box.ClientSize.Width - b.Left : box.LogicalToDeviceUnits(2);
        NativeMethods.SendMessage(box.Handle, EM_SETMARGINS, EC_RIGHTMARGIN, right << 16);
    }

    private sealed class ClearButton : Control
    {
        private readonly TextBox box;
        private bool hot, pressed;

        public ClearButton(TextBox box)
        {
            this.box = box;
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
            Cursor = Cursors.Default;
            int pad = box.LogicalToDeviceUnits(1), size = box.LogicalToDeviceUnits(22);
            // Fills the height minus a 1-unit pad above and below, never less than 1 pixel.
            Bounds = new Rectangle(box.ClientSize.Width - size - pad, pad, size, Math.Max(1, box.ClientSize.Height - 2 * pad));
            Anchor = AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            AccessibleName = Lng.T("Suche leeren");
            AccessibleRole = AccessibleRole.PushButton;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Hover tint uses the text color at alpha 30, or 60 while pressed, so it fits any
            // theme.
            if (hot)
                using (var hoverBg = new SolidBrush(Color.FromArgb(pressed ? 60 : 30, box.ForeColor)))
                    e.Graphics.FillRectangle(hoverBg, ClientRectangle);
            var col = hot ? box.ForeColor : Color.FromArgb(200, box.ForeColor);
            int icon = LogicalToDeviceUnits(12);
            var rc = new Rectangle((Width - icon) / 2, (Height - icon) / 2, icon, icon);
            // Uses the icon font's glyph when available, otherwise draws a text cross.
            if (ToolbarIcons.FontAvailable) e.Graphics.DrawImage(ToolbarIcons.Get('\uE711', new Size(icon, icon), col), rc);
            else TextRenderer.DrawText(e.Graphics, "✕", Font!, ClientRectangle, col, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
        }

        protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); hot = true; Invalidate(); }
        /// <summary>
        /// Leaving also drops the pressed state.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hot = pressed = false; Invalidate(); }
        protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); pressed = e.Button == MouseButtons.Left; Invalidate(); }
        protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); pressed = false; Invalidate(); }
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            box.Clear();
            box.Focus();
        }
    }
}
