/*
 * A borderless popup that asks which pages to rotate (all, the current one, or a from–to range)
 * and by how much, and exposes the answer through SelectedPages and RotationDelta. Only OK or a
 * double-click on a rotation option sets DialogResult to OK. Losing focus, Cancel or Escape close
 * it without that. The constructor sets the spinner range from the page count and applies dark
 * colors.
 */
using System.ComponentModel;
using System.Drawing;
using PDFLight.Classes;
using PDFLight.Viewer;

namespace PDFLight.Forms;

public class RotationForm : Form
{
    private readonly Color borderColor;
    private readonly int currentPage;
    private readonly int pageCount;
    /// <summary>
    /// Set once closing starts, so OnDeactivate never queues a second Close.
    /// </summary>
    private bool closing;
    private IContainer? components;
    private Label labelPages = null!;
    private Panel panelPages = null!;
    private RadioButton radioAllPages = null!;
    private RadioButton radioCurrentPage = null!;
    private RadioButton radioRange = null!;
    private NumericUpDown numFrom = null!;
    private Label labelTo = null!;
    private NumericUpDown numTo = null!;
    private Label labelRotation = null!;
    private Panel panelRotation = null!;
    private RadioButton radioRight = null!;
    private RadioButton radioLeft = null!;
    private RadioButton radioTurn = null!;
    private Button buttonOK = null!;
    private Button buttonCancel = null!;

    public List<int> SelectedPages
    {
        get
        {
            if (radioAllPages.Checked) return Enumerable.Range(1, pageCount).ToList();
            if (radioCurrentPage.Checked) return [currentPage];
            // The count is To − From + 1, so 3 to 5 yields 3, 4, 5. The ValueChanged handlers keep
            // From ≤ To, so the list is never empty.
            return Enumerable.Range((int)numFrom.Value, (int)(numTo.Value - numFrom.Value) + 1).ToList();
        }
    }

    /// <summary>
    /// The default, Right, gives +90; Left gives −90; the half turn gives 180.
    /// </summary>
    public int RotationDelta => radioLeft.Checked ? -90 : radioTurn.Checked ? 180 : 90;

    public RotationForm(int currentPage, int pageCount, bool dark)
    {
        InitializeComponent();
        Lng.Apply(this);

        this.currentPage = currentPage;
        this.pageCount = pageCount;
        // The maxima are capped before any Value is set, so the assignments below stay in range.
        numFrom.Maximum = numTo.Maximum = pageCount;
        // Setting From fires NumFrom_ValueChanged, which lifts To (still 1 from the designer) to
        // currentPage before To moves to the last page. For page 4 of 10 this gives 4 to 10.
        numFrom.Value = currentPage;
        numTo.Value = pageCount;

        // double-click selects the rotation directly (and confirms)
        var setStyle = typeof(RadioButton).GetMethod("SetStyle",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // RadioButton raises no double-click events by default, so the non-public SetStyle is
        // called to enable them for the MouseDoubleClick handlers.
        foreach (var rb in new[] { radioRight, radioLeft, radioTurn })
            setStyle?.Invoke(rb, [ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, true]);

        BackColor = dark ? Color.FromArgb(44, 44, 44) : SystemColors.Window;
        ForeColor = dark ? ViewerStripRenderer.Foreground : SystemColors.ControlText;
        borderColor = dark ? Color.FromArgb(80, 80, 80) : Color.FromArgb(160, 160, 160);
        if (dark)
        {
            foreach (var n in new[] { numFrom, numTo })
            {
                n.BackColor = ViewerStripRenderer.FieldBackground;
                n.ForeColor = ViewerStripRenderer.Foreground;
                n.BorderStyle = BorderStyle.FixedSingle;
            }

            foreach (var b in new[] { buttonOK, buttonCancel })
            {
                b.FlatStyle = FlatStyle.Flat;
                b.BackColor = ViewerStripRenderer.Background;
                b.FlatAppearance.BorderColor = Color.FromArgb(110, 110, 110);
            }
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using var pen = new Pen(borderColor);
        // The width and height are reduced by one so the right and bottom edges fall inside the
        // client area, which gives the frameless form a visible outline.
        e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
    }

    protected override void OnDeactivate(EventArgs e)
    {
        base.OnDeactivate(e);
        // Close is queued with BeginInvoke to run after the deactivate handling finishes.
        if (closing || !IsHandleCreated) return;
        closing = true;
        BeginInvoke(new Action(Close));
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Covers closes from OK or Cancel, so the deactivation they cause does not close again.
        closing = true;
        base.OnFormClosing(e);
    }

    private void NumFrom_ValueChanged(object sender, EventArgs e)
    {
        // Each handler moves only the other spinner, whose own handler then finds the order valid
        // and stops.
        if (numFrom.Value > numTo.Value) numTo.Value = numFrom.Value;
    }

    private void NumTo_ValueChanged(object sender, EventArgs e)
    {
        if (numTo.Value < numFrom.Value) numFrom.Value = numTo.Value;
    }

    private void NumRange_Enter(object sender, EventArgs e)
    {
        radioRange.Checked = true;
        // Entering either spinner switches to range mode and selects its text, so typing replaces
        // it.
        if (sender is NumericUpDown n) n.Select(0, n.Text.Length);
    }

    private void RadioRotation_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        // Reuses the OK path with whichever option the double-click checked.
        ButtonOK_Click(sender, e);
    }

    private void ButtonOK_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.OK;
        Close();
    }

    private void ButtonCancel_Click(object sender, EventArgs e)
    {
        // DialogResult is not set to OK here.
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    #region 'Vom Forms-Designer generierter Code'

    private void InitializeComponent()
    {
        labelPages = new Label();
        panelPages = new Panel();
        radioAllPages = new RadioButton();
        radioCurrentPage = new RadioButton();
        radioRange = new RadioButton();
        numFrom = new NumericUpDown();
        labelTo = new Label();
        numTo = new NumericUpDown();
        labelRotation = new Label();
        panelRotation = new Panel();
        radioRight = new RadioButton();
        radioLeft = new RadioButton();
        radioTurn = new RadioButton();
        buttonOK = new Button();
        buttonCancel = new Button();
        panelPages.SuspendLayout();
        numFrom.BeginInit();
        numTo.BeginInit();
        panelRotation.SuspendLayout();
        SuspendLayout();

        labelPages.AutoSize = true;
        labelPages.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        labelPages.Location = new Point(12, 10);
        labelPages.Name = "labelPages";
        labelPages.Size = new Size(41, 15);
        labelPages.TabIndex = 0;
        labelPages.Text = "Seiten";

        panelPages.Controls.Add(radioAllPages);
        panelPages.Controls.Add(radioCurrentPage);
        panelPages.Controls.Add(radioRange);
        panelPages.Controls.Add(numFrom);
        panelPages.Controls.Add(labelTo);
        panelPages.Controls.Add(numTo);
        panelPages.Location = new Point(12, 28);
        panelPages.Name = "panelPages";
        panelPages.Size = new Size(210, 81);
        panelPages.TabIndex = 1;

        radioAllPages.AutoSize = true;
        radioAllPages.Location = new Point(2, 4);
        radioAllPages.Name = "radioAllPages";
        radioAllPages.Size = new Size(83, 19);
        radioAllPages.TabIndex = 0;
        radioAllPages.Text = "Alle Seiten";
        radioAllPages.UseVisualStyleBackColor = true;

        radioCurrentPage.AutoSize = true;
        radioCurrentPage.Checked = true;
        radioCurrentPage.Location = new Point(2, 29);
        radioCurrentPage.Name = "radioCurrentPage";
        radioCurrentPage.Size = new Size(101, 19);
        radioCurrentPage.TabIndex = 1;
        radioCurrentPage.TabStop = true;
        radioCurrentPage.Text = "Aktuelle Seite";
        radioCurrentPage.UseVisualStyleBackColor = true;

        radioRange.AutoSize = true;
        radioRange.Location = new Point(2, 56);
        radioRange.Name = "radioRange";
        radioRange.Size = new Size(46, 19);
        radioRange.TabIndex = 2;
        radioRange.Text = "Von";
        radioRange.UseVisualStyleBackColor = true;

        numFrom.Location = new Point(62, 54);
        numFrom.Maximum = new decimal(new[] { 100000, 0, 0, 0 });
        numFrom.Minimum = new decimal(new[] { 1, 0, 0, 0 });
        numFrom.Name = "numFrom";
        numFrom.Size = new Size(58, 23);
        numFrom.TabIndex = 3;
        numFrom.Value = new decimal(new[] { 1, 0, 0, 0 });
        numFrom.ValueChanged += NumFrom_ValueChanged;
        numFrom.Enter += NumRange_Enter;

        labelTo.AutoSize = true;
        labelTo.Location = new Point(124, 57);
        labelTo.Name = "labelTo";
        labelTo.Size = new Size(20, 15);
        labelTo.TabIndex = 4;
        labelTo.Text = "bis";

        numTo.Location = new Point(150, 54);
        numTo.Maximum = new decimal(new[] { 100000, 0, 0, 0 });
        numTo.Minimum = new decimal(new[] { 1, 0, 0, 0 });
        numTo.Name = "numTo";
        numTo.Size = new Size(58, 23);
        numTo.TabIndex = 5;
        numTo.Value = new decimal(new[] { 1, 0, 0, 0 });
        numTo.ValueChanged += NumTo_ValueChanged;
        numTo.Enter += NumRange_Enter;

        labelRotation.AutoSize = true;
        labelRotation.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        labelRotation.Location = new Point(12, 119);
        labelRotation.Name = "labelRotation";
        labelRotation.Size = new Size(54, 15);
        labelRotation.TabIndex = 2;
        labelRotation.Text = "Drehung";

        panelRotation.Controls.Add(radioRight);
        panelRotation.Controls.Add(radioLeft);
        panelRotation.Controls.Add(radioTurn);
        panelRotation.Location = new Point(12, 137);
        panelRotation.Name = "panelRotation";
        panelRotation.Size = new Size(210, 78);
        panelRotation.TabIndex = 3;

        radioRight.AutoSize = true;
        radioRight.Checked = true;
        radioRight.Location = new Point(2, 4);
        radioRight.Name = "radioRight";
        radioRight.Size = new Size(77, 19);
        radioRight.TabIndex = 0;
        radioRight.TabStop = true;
        radioRight.Text = "90° &rechts";
        radioRight.UseVisualStyleBackColor = true;
        radioRight.MouseDoubleClick += RadioRotation_MouseDoubleClick;

        radioLeft.AutoSize = true;
        radioLeft.Location = new Point(2, 29);
        radioLeft.Name = "radioLeft";
        radioLeft.Size = new Size(69, 19);
        radioLeft.TabIndex = 1;
        radioLeft.Text = "90° &links";
        radioLeft.UseVisualStyleBackColor = true;
        radioLeft.MouseDoubleClick += RadioRotation_MouseDoubleClick;

        radioTurn.AutoSize = true;
        radioTurn.Location = new Point(2, 54);
        radioTurn.Name = "radioTurn";
        radioTurn.Size = new Size(48, 19);
        radioTurn.TabIndex = 2;
        radioTurn.Text = "&180°";
        radioTurn.UseVisualStyleBackColor = true;
        radioTurn.MouseDoubleClick += RadioRotation_MouseDoubleClick;

        buttonOK.Location = new Point(12, 225);
        buttonOK.Name = "buttonOK";
        buttonOK.Size = new Size(102, 27);
        buttonOK.TabIndex = 4;
        buttonOK.Text = "OK";
        buttonOK.UseVisualStyleBackColor = true;
        buttonOK.Click += ButtonOK_Click;

        buttonCancel.Location = new Point(120, 225);
        buttonCancel.Name = "buttonCancel";
        buttonCancel.Size = new Size(102, 27);
        buttonCancel.TabIndex = 5;
        buttonCancel.Text = "Abbrechen";
        buttonCancel.UseVisualStyleBackColor = true;
        buttonCancel.Click += ButtonCancel_Click;

        AcceptButton = buttonOK;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = buttonCancel;
        ClientSize = new Size(234, 264);
        Controls.Add(buttonCancel);
        Controls.Add(buttonOK);
        Controls.Add(panelRotation);
        Controls.Add(labelRotation);
        Controls.Add(panelPages);
        Controls.Add(labelPages);
        Font = new Font("Segoe UI", 9f);
        FormBorderStyle = FormBorderStyle.None;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "RotationForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        Text = "Seiten drehen";
        panelPages.ResumeLayout(false);
        panelPages.PerformLayout();
        numFrom.EndInit();
        numTo.EndInit();
        panelRotation.ResumeLayout(false);
        panelRotation.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
