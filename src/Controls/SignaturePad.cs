using System.ComponentModel;
using System.Drawing.Drawing2D;
using PDFLight.Classes;

namespace PDFLight.Controls;

/// <summary>
/// A surface to sign on with the left mouse button, or to show an imported image signature.
/// </summary>
public class SignaturePad : Control
{
    private readonly List<List<PointF>> strokes = [];
    private List<PointF>? stroke;
    private Signature? image;

    public SignaturePad()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
            | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
    }

    /// <summary>Shown grey and centred while nothing is drawn.</summary>
    [DefaultValue("")]
    public string EmptyText
    {
        get;
        set { field = value; Invalidate(); }
    } = "";

    public bool HasContent => image != null || strokes.Count > 0;

    /// <summary>Raised after each stroke, after <see cref="Clear" /> and after <see cref="ShowImage" />.</summary>
    public event EventHandler? ContentChanged;

    /// <summary>Pen width in device pixels.</summary>
    internal static float PenWidth => 2.5f * DeviceDpi / 96f;

    public void Clear()
    {
        strokes.Clear();
        stroke = null;
        image = null;
        Changed();
    }

    /// <summary>Shows an imported image signature in place of any strokes.</summary>
    internal void ShowImage(Signature signature)
    {
        strokes.Clear();
        stroke = null;
        image = signature;
        Changed();
    }

    /// <summary>The image signature shown, else the strokes drawn; call only while <see cref="HasContent" />.</summary>
    internal Signature CreateSignature() =>
        image ?? Signature.FromStrokes(strokes, PenWidth, DeviceDpi) ?? throw new InvalidOperationException("The pad is empty.");

    private void Changed()
    {
        Invalidate();
        ContentChanged?.Invoke(this, EventArgs.Empty);
    }

    // Points outside the pad are held at its edge, so the ink never leaves the surface.
    private PointF Clamp(Point p) => new(Math.Clamp(p.X, 0, Math.Max(0, Width - 1)), Math.Clamp(p.Y, 0, Math.Max(0, Height - 1)));

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.Button != MouseButtons.Left) return;
        Focus();
        // Drawing replaces an image shown.
        image = null;
        stroke = [Clamp(e.Location)];
        strokes.Add(stroke);
        Invalidate();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (stroke == null) return;
        var point = Clamp(e.Location);
        if (point == stroke[^1]) return;
        stroke.Add(point);
        Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        if (stroke == null || e.Button != MouseButtons.Left) return;
        stroke = null;
        Changed();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        var g = e.Graphics;
        if (image != null)
        {
            var bounds = ClientRectangle;
            bounds.Inflate(-8, -8);
            image.Draw(g, bounds, ForeColor);
            return;
        }
        if (strokes.Count == 0)
        {
            TextRenderer.DrawText(g, EmptyText, Font, ClientRectangle, SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            return;
        }
        g.SmoothingMode = SmoothingMode.AntiAlias;
        using var pen = new Pen(ForeColor, PenWidth) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round };
        foreach (var points in strokes)
        {
            // A lone tap is drawn as a dot, the way Signature.Draw does.
            if (points.Count == 1) g.DrawLine(pen, points[0], new PointF(points[0].X + 0.1f, points[0].Y));
            else g.DrawCurve(pen, points.ToArray(), 0.5f);
        }
    }
}
