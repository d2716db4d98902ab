namespace PDFLight.Controls;

/// <summary>
/// Customizes <see cref="ToolStripSeparator"/> to render a
/// solid horizontal line on a light background.
/// </summary>
internal class ExtendedToolStripSeparator
    : ToolStripSeparator
{
    #region Constructors (1)

    /// <summary>
    /// Initializes a new instance of the <see cref="ExtendedToolStripSeparator"/> class.
    /// </summary>
    public ExtendedToolStripSeparator()
    {
        this.Paint += new PaintEventHandler(
            this.ExtendedToolStripSeparator_Paint);
    }

    #endregion Constructors

    #region Methods (1)

    // Private Methods (1) 

    private void ExtendedToolStripSeparator_Paint(
        object? sender, PaintEventArgs e)
    {
        // Fills the whole item near-white, then draws a black line at half height. For example, a
        // height of 6 puts the line at y = 3. Width - 1 keeps its end inside the item. The brush
        // and pen are created and disposed on every paint.
        using (SolidBrush brush
            = new SolidBrush(Color.FromArgb(253, 253, 253)))
        {
            using (Pen pen = new Pen(Color.Black))
            {
                // Rendering background fill
                e.Graphics.FillRectangle(
                    brush, 0, 0, this.Width, this.Height);

                // Rendering horizontal separator
                e.Graphics.DrawLine(
                    pen, 0, this.Height / 2, this.Width - 1, this.Height / 2);
            }
        }
    }

    #endregion Methods
}
