/*
 * Paints tool strips and their drop-down menus flat, in a dark or light palette chosen by the
 * constructor flag, instead of letting the professional base renderer draw backgrounds, borders,
 * image margins, highlights, separators, arrows and check marks. Each colour comes from a private
 * palette property holding one dark and one light value. Button, drop-down button, split button
 * and menu item backgrounds all go through Highlight, so pressed, hovered and checked items follow
 * one rule. Text and arrows get their colour here and are then drawn by the base class.
 */
using System.Drawing.Drawing2D;

namespace PDFLight.Classes;

/// <summary>
/// The flat renderer of the viewer's tool strips and menus, light or dark. It paints the
/// backgrounds, highlights, separators, check marks and text colours itself, so it looks the
/// same on Mono, whose professional renderer draws gradients of its own.
/// </summary>
internal sealed class ViewerStripRenderer(bool dark) : ToolStripProfessionalRenderer
{
    /// <summary>Text on the dark theme's strips, menus and dialogs.</summary>
    public static Color Foreground { get; } = Color.FromArgb(235, 235, 235);

    /// <summary>Background of the dark theme's menus and buttons.</summary>
    public static Color Background { get; } = Color.FromArgb(43, 43, 43);

    /// <summary>Background of the dark theme's text fields.</summary>
    public static Color FieldBackground { get; } = Color.FromArgb(56, 56, 56);

    /// <summary>
    /// Palette properties are evaluated on each read, so they always follow this instance's dark
    /// flag; the light MenuBack follows the system window colour.
    /// </summary>
    private Color MenuBack => dark ? Background : SystemColors.Window;
    private Color Line => dark ? Color.FromArgb(85, 85, 85) : Color.FromArgb(210, 210, 210);
    private Color Hover => dark ? Color.FromArgb(65, 65, 65) : Color.FromArgb(229, 229, 229);
    private Color Pressed => dark ? Color.FromArgb(80, 80, 80) : Color.FromArgb(204, 204, 204);
    private Color Checked => dark ? Color.FromArgb(32, 72, 112) : Color.FromArgb(204, 228, 247);

    /// <summary>
    /// Only drop-downs get MenuBack as their BackColor; other strips keep theirs, and
    /// OnRenderToolStripBackground fills them with it.
    /// </summary>
    protected override void Initialize(ToolStrip toolStrip)
    {
        base.Initialize(toolStrip);
        if (toolStrip is ToolStripDropDown)
            toolStrip.BackColor = MenuBack;
    }

    /// <summary>
    /// Drop-downs are filled with MenuBack whatever their BackColor, any other strip with its own
    /// BackColor, so none of the base class's gradient shows.
    /// </summary>
    protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
    {
        using var brush = new SolidBrush(e.ToolStrip is ToolStripDropDown ? MenuBack : e.ToolStrip.BackColor);
        e.Graphics.FillRectangle(brush, e.AffectedBounds);
    }

    /// <summary>
    /// Only drop-downs get a frame; DrawRectangle's outline reaches one pixel past width and
    /// height, so Width - 1 and Height - 1 keep it inside the strip.
    /// </summary>
    protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
    {
        if (e.ToolStrip is not ToolStripDropDown)
            return;
        using var pen = new Pen(Line);
        e.Graphics.DrawRectangle(pen, 0, 0, e.ToolStrip.Width - 1, e.ToolStrip.Height - 1);
    }

    /// <summary>
    /// The column left of menu items, where images and check marks sit, is plain MenuBack rather
    /// than the base class's shaded margin.
    /// </summary>
    protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
    {
        using var brush = new SolidBrush(MenuBack);
        e.Graphics.FillRectangle(brush, e.AffectedBounds);
    }

    /// <summary>
    /// All four item kinds share Highlight, so a change to the highlight rule reaches each of them.
    /// </summary>
    protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e) => Highlight(e);
    protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e) => Highlight(e);
    protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e) => Highlight(e);
    protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e) => Highlight(e);

    /// <summary>The item's background: pressed, hovered or checked; nothing otherwise.</summary>
    private void Highlight(ToolStripItemRenderEventArgs e)
    {
        var item = e.Item;
        // An item counts as pressed while the mouse holds it, or when it is a drop-down item on a
        // non-menu strip whose menu is open; an item inside a menu whose submenu is open is not
        // pressed and shows Hover through Selected.
        bool pressed = item.Pressed || item is ToolStripDropDownItem { DropDown.Visible: true } && item.Owner is not ToolStripDropDown;
        bool isChecked = item is ToolStripButton { Checked: true };
        // Disabled items never get a background, even when checked, and enabled items in no state
        // get none, leaving the strip background already drawn.
        if (!item.Enabled || !(pressed || item.Selected || isChecked))
            return;
        // Bounds start at the item's own origin; inside menus they shrink by 2 pixels on each
        // side, so a 200-pixel-wide item is filled from x 2 to 198.
        var bounds = new Rectangle(Point.Empty, item.Size);
        if (item.Owner is ToolStripDropDown)
            bounds.Inflate(-2, 0);
        // Precedence is pressed, then selected, then checked: a checked button under the mouse
        // shows Hover, not Checked.
        using var brush = new SolidBrush(pressed ? Pressed : item.Selected ? Hover : Checked);
        e.Graphics.FillRectangle(brush, bounds);
    }

    protected override void OnRenderOverflowButtonBackground(ToolStripItemRenderEventArgs e)
    {
        Highlight(e);
        var bounds = new Rectangle(Point.Empty, e.Item.Size);
        // Color.Empty is fine here because DrawArrow goes through OnRenderArrow, which sets the
        // palette's arrow colour.
        DrawArrow(new ToolStripArrowRenderEventArgs(e.Graphics, e.Item, bounds, Color.Empty, ArrowDirection.Down));
    }

    protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
    {
        using var pen = new Pen(Line);
        var size = e.Item.Size;
        // One line through the middle, kept 4 pixels from both ends: a horizontal separator 100 by
        // 6 runs from (4, 3) to (96, 3).
        if (e.Vertical)
            e.Graphics.DrawLine(pen, size.Width / 2, 4, size.Width / 2, size.Height - 4);
        else
            e.Graphics.DrawLine(pen, 4, size.Height / 2, size.Width - 4, size.Height / 2);
    }

    protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
    {
        // Disabled text is grey in both palettes. On dark strips menu text always becomes
        // Foreground, while other text changes only if it still has the ControlText colour, so an
        // item given its own colour keeps it; ToArgb compares the colour values alone, as Color
        // equality also compares names.
        if (!e.Item.Enabled)
            e.TextColor = dark ? Color.FromArgb(130, 130, 130) : SystemColors.GrayText;
        else if (dark && (e.Item.Owner is ToolStripDropDown || e.TextColor.ToArgb() == SystemColors.ControlText.ToArgb()))
            e.TextColor = Foreground;
        base.OnRenderItemText(e);
    }

    protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
    {
        // Arrows take the palette's text colour, the overflow button's arrow included.
        e.ArrowColor = dark ? Foreground : SystemColors.ControlText;
        base.OnRenderArrow(e);
    }

    /// <summary>A tick drawn with lines on a highlighted square, in place of the check image.</summary>
    protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
    {
        // The check image is replaced: the image rectangle is filled with Checked, a tick is drawn
        // antialiased, and the earlier smoothing mode is restored so later drawing on this
        // Graphics is unaffected.
        var box = e.ImageRectangle;
        using (var brush = new SolidBrush(Checked))
            e.Graphics.FillRectangle(brush, box);
        var smoothing = e.Graphics.SmoothingMode;
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        // The tick scales with the box height: a 16 by 16 box gives centre (8, 8), s = 4 and
        // points (4, 8), (6.67, 10.67), (12, 5.33) relative to the box.
        float x = box.X + box.Width / 2f, y = box.Y + box.Height / 2f, s = box.Height / 4f;
        using (var pen = new Pen(dark ? Foreground : SystemColors.ControlText, 1.5f))
            e.Graphics.DrawLines(pen, [new PointF(x - s, y), new PointF(x - s / 3, y + s * 2 / 3), new PointF(x + s, y - s * 2 / 3)]);
        e.Graphics.SmoothingMode = smoothing;
    }
}
