/*
 * Builds a borderless popup of toggle chips from the given display names, type keys and colours,
 * pre-checking those already in the current filter, and turns the checked chips into a new
 * AnnotationFilter when Apply is pressed. Each chip's Tag carries its key (a string for names, an
 * int for types and ARGB colours), which ButtonApply_Click casts back when collecting. The popup
 * puts its top-right corner at the anchor inside the screen's working area, closes itself when it
 * loses activation or on Escape, and frees the swatch bitmaps once closed. Result stays a fresh
 * empty filter unless Apply or Show all replaces it, and only those two set DialogResult to OK.
 */
using System.Drawing;
using System.Windows.Forms;
using PDFLight.Classes;
using PDFLight.Viewer;

namespace PDFLight.Forms
{
    /// <summary>Chip-styled picker for the annotation panel filter: display name, type and
    /// colour sections with multi-select toggle chips (checked = shown), a "Show all" link
    /// clears the selection, and the AND-combined filter is built when applying.</summary>
    public class AnnotationFilterForm : Form
    {
        private readonly Point anchor;    // top-right anchor of the dialog
        private readonly bool dark;
        private readonly Color borderColor, chipBorder, chipChecked, chipHover, chipCheckedBorder;
        /// <summary>
        /// Set once a close is under way, so OnDeactivate never posts a second Close.
        /// </summary>
        private bool closing;

        private System.ComponentModel.IContainer? components;
        private TableLayoutPanel tableLayout = null!;
        private Label labelAuthor = null!;
        private FlowLayoutPanel flowAuthors = null!;
        private Label labelType = null!;
        private FlowLayoutPanel flowTypes = null!;
        private Label labelColor = null!;
        private FlowLayoutPanel flowColors = null!;
        private TableLayoutPanel tableButtons = null!;
        private LinkLabel linkShowAll = null!;
        private Button buttonApply = null!;

        /// <summary>The resulting filter; empty selection = show all.</summary>
        public AnnotationFilter Result { get; private set; } = new AnnotationFilter();

        public AnnotationFilterForm(IEnumerable<string> authors,
                                    IEnumerable<(int Key, string Name)> types,
                                    IEnumerable<int> colors, AnnotationFilter current, Point anchorPoint, bool dark)
        {
            // Must run first, because every later step reads the controls this creates.
            InitializeComponent();
            Lng.Apply(this);                    // titel, links, chip texts, labels → chosen language

            anchor = anchorPoint;
            this.dark = dark;
            BackColor = dark ? Color.FromArgb(44, 44, 44) : SystemColors.Window;
            ForeColor = dark ? ViewerStripRenderer.Foreground : SystemColors.ControlText;
            // Chip reads these colours, so they have to be set before the chip loops below run.
            borderColor   = dark ? Color.FromArgb(80, 80, 80) : Color.FromArgb(160, 160, 160);
            chipBorder    = dark ? Color.FromArgb(110, 110, 110) : Color.FromArgb(175, 175, 175);
            chipChecked   = dark ? Color.FromArgb(32, 72, 112) : Color.FromArgb(204, 228, 247);
            chipHover     = dark ? Color.FromArgb(62, 62, 62) : Color.FromArgb(229, 243, 255);
            chipCheckedBorder = dark ? Color.FromArgb(138, 180, 248) : Color.FromArgb(0, 120, 212);
            linkShowAll.LinkColor = linkShowAll.ActiveLinkColor =
                dark ? Color.FromArgb(138, 180, 248) : Color.FromArgb(0, 102, 204);
            if (dark)
            {
                buttonApply.FlatStyle = FlatStyle.Flat;
                buttonApply.BackColor = ViewerStripRenderer.Background;
                buttonApply.FlatAppearance.BorderColor = Color.FromArgb(110, 110, 110);
            }

            // An empty name gets a translated placeholder as its caption but keeps the empty
            // string as its Tag, so it still matches entries whose Author is empty.
            foreach (var name in authors)
                flowAuthors.Controls.Add(Chip(name.Length > 0 ? name : Lng.T("Ohne Autor"), name, current.Authors.Contains(name)));
            foreach (var (key, name) in types)
                flowTypes.Controls.Add(Chip(name, key, current.Types.Contains(key)));
            // Colour chips carry no text; the ARGB int is the key, and the swatch keeps its alpha
            // through Color.FromArgb.
            foreach (int color in colors)
                flowColors.Controls.Add(Chip(string.Empty, color, current.Colors.Contains(color),
                    Color.FromArgb(color)));
            // Only the colour section hides when empty; the name and type sections stay visible
            // even with no chips.
            labelColor.Visible = flowColors.Visible = flowColors.Controls.Count > 0;
        }

        /// <summary>A rounded toggle chip; the colour variant paints a filled swatch.</summary>
        private CheckBox Chip(string text, object key, bool selected, Color? swatch = null)
        {
            // Text chips are sized from the text measured in the form's Font plus 24 logical
            // units, so a 50-pixel caption at 100% scaling gives a 74 by 26 chip; swatch chips are
            // a fixed 32 wide.
            var chip = new CheckBox
            {
                Appearance = Appearance.Button,        // render as a toggle button
                FlatStyle = FlatStyle.Flat,
                Size = new Size(swatch.HasValue
                                    ? LogicalToDeviceUnits(32)
                                    : TextRenderer.MeasureText(text, Font).Width + LogicalToDeviceUnits(24),
                                LogicalToDeviceUnits(26)),
                Margin = new Padding(0, 0, LogicalToDeviceUnits(6), LogicalToDeviceUnits(6)),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = text, Tag = key, Cursor = Cursors.Hand,
                UseVisualStyleBackColor = false,       // keep the checked fill intact
                BackColor = BackColor, ForeColor = ForeColor,
                Checked = selected,
            };
            chip.FlatAppearance.CheckedBackColor = chipChecked;
            chip.FlatAppearance.MouseOverBackColor = chipHover;
            // Pressing shows the checked fill at once, before the toggle lands.
            chip.FlatAppearance.MouseDownBackColor = chipChecked;
            // The handler is attached only after the initializer sets Checked, so it never fires
            // for the initial state; this line sets the starting border instead.
            chip.FlatAppearance.BorderColor = selected ? chipCheckedBorder : chipBorder;
            if (swatch is { } color)
            {
                chip.Image = Swatch(color);
                chip.ImageAlign = ContentAlignment.MiddleCenter;
            }
            chip.CheckedChanged += Chip_CheckedChanged;
            return chip;
        }

        /// <summary>
        /// The caller owns the returned bitmap; OnFormClosed disposes it.
        /// </summary>
        private Bitmap Swatch(Color color)
        {
            int side = LogicalToDeviceUnits(16);
            var bmp = new Bitmap(side, side);
            using Graphics g = Graphics.FromImage(bmp);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using var fill = new SolidBrush(color);
            // Insetting by 1 and shrinking by 3 keeps the anti-aliased ring inside the bitmap; at
            // 100% the circle spans pixels 1 to 14 of 16.
            g.FillEllipse(fill, 1, 1, side - 3, side - 3);
            using var ring = new Pen(dark ? Color.FromArgb(150, 150, 150) : Color.FromArgb(160, 160, 160));
            g.DrawEllipse(ring, 1, 1, side - 3, side - 3);
            return bmp;
        }

        private void Chip_CheckedChanged(object? sender, EventArgs e)
        {
            if (sender is CheckBox chip)
                chip.FlatAppearance.BorderColor = chip.Checked ? chipCheckedBorder : chipBorder;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // With a 1920-wide area, anchor X 1000 and width 308, X becomes 692; with anchor X 200
            // it would be -108 and is clamped to 0. Math.Max keeps the upper bound at or above the
            // lower one when the form is larger than the area, since Math.Clamp throws if min
            // exceeds max.
            var area = Screen.FromPoint(anchor).WorkingArea;     // top-right anchor, kept onscreen
            Location = new Point(
                Math.Clamp(anchor.X - Width, area.Left, Math.Max(area.Left, area.Right - Width)),
                Math.Clamp(anchor.Y, area.Top, Math.Max(area.Top, area.Bottom - Height)));
        }

        /// <summary>Flat 1px border framing the whole popup.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using Pen border = new Pen(borderColor);
            // The minus 1 is needed because DrawRectangle also paints the pixel at x + width,
            // which would fall outside the client area.
            e.Graphics.DrawRectangle(border, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            // BeginInvoke needs a window handle, hence the IsHandleCreated check.
            if (!closing && IsHandleCreated)
            {
                closing = true;              // post the close: closing inside Deactivate is fragile
                BeginInvoke(new Action(Close));
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Marks every close path, including Apply, Show all and Escape, so a Deactivate that
            // arrives while closing does not post another Close.
            closing = true;
            base.OnFormClosing(e);
        }

        /// <summary>Releases the per-chip swatch bitmaps.</summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Only the colour chips have images, so only flowColors is walked.
            foreach (CheckBox chip in flowColors.Controls.OfType<CheckBox>())
                chip.Image?.Dispose();
            base.OnFormClosed(e);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape closes without touching Result or DialogResult, so the caller still sees an
            // empty filter and no OK.
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void ButtonApply_Click(object? sender, EventArgs e)
        {
            var filter = new AnnotationFilter();
            // The casts match the key types Chip stored in Tag. A new filter is built, so the
            // current filter passed to the constructor is never modified.
            foreach (var chip in flowAuthors.Controls.OfType<CheckBox>().Where(c => c.Checked))
                filter.Authors.Add((string)chip.Tag!);
            foreach (var chip in flowTypes.Controls.OfType<CheckBox>().Where(c => c.Checked))
                filter.Types.Add((int)chip.Tag!);
            foreach (var chip in flowColors.Controls.OfType<CheckBox>().Where(c => c.Checked))
                filter.Colors.Add((int)chip.Tag!);
            Result = filter;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void LinkShowAll_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
        {
            Result = new AnnotationFilter();      // empty = show all
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stacks the seven rows in one auto-sized column; the German captions set here are what
        /// Lng.Apply later switches to the chosen language.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayout = new TableLayoutPanel();
            labelAuthor = new Label();
            flowAuthors = new FlowLayoutPanel();
            labelType = new Label();
            flowTypes = new FlowLayoutPanel();
            labelColor = new Label();
            flowColors = new FlowLayoutPanel();
            tableButtons = new TableLayoutPanel();
            linkShowAll = new LinkLabel();
            buttonApply = new Button();
            tableLayout.SuspendLayout();
            tableButtons.SuspendLayout();
            SuspendLayout();
            //
            // tableLayout
            //
            tableLayout.AutoSize = true;
            tableLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayout.ColumnCount = 1;
            tableLayout.ColumnStyles.Add(new ColumnStyle());
            tableLayout.Controls.Add(labelAuthor, 0, 0);
            tableLayout.Controls.Add(flowAuthors, 0, 1);
            tableLayout.Controls.Add(labelType, 0, 2);
            tableLayout.Controls.Add(flowTypes, 0, 3);
            tableLayout.Controls.Add(labelColor, 0, 4);
            tableLayout.Controls.Add(flowColors, 0, 5);
            tableLayout.Controls.Add(tableButtons, 0, 6);
            tableLayout.Location = new Point(14, 12);
            tableLayout.Name = "tableLayout";
            tableLayout.RowCount = 7;
            tableLayout.RowStyles.Add(new RowStyle());
            tableLayout.RowStyles.Add(new RowStyle());
            tableLayout.RowStyles.Add(new RowStyle());
            tableLayout.RowStyles.Add(new RowStyle());
            tableLayout.RowStyles.Add(new RowStyle());
            tableLayout.RowStyles.Add(new RowStyle());
            tableLayout.RowStyles.Add(new RowStyle());
            tableLayout.Size = new Size(280, 190);
            tableLayout.TabIndex = 0;
            //
            // labelAuthor
            //
            labelAuthor.AutoSize = true;
            labelAuthor.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            labelAuthor.Margin = new Padding(0, 0, 0, 6);
            labelAuthor.Name = "labelAuthor";
            labelAuthor.Size = new Size(40, 15);
            labelAuthor.TabIndex = 0;
            labelAuthor.Text = "Autor";
            //
            // flowAuthors
            //
            flowAuthors.AutoSize = true;
            flowAuthors.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowAuthors.Margin = new Padding(0, 0, 0, 10);
            flowAuthors.MaximumSize = new Size(340, 0);
            flowAuthors.MinimumSize = new Size(280, 0);
            flowAuthors.Name = "flowAuthors";
            flowAuthors.Size = new Size(280, 0);
            flowAuthors.TabIndex = 1;
            //
            // labelType
            //
            labelType.AutoSize = true;
            labelType.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            labelType.Margin = new Padding(0, 0, 0, 6);
            labelType.Name = "labelType";
            labelType.Size = new Size(26, 15);
            labelType.TabIndex = 2;
            labelType.Text = "Art";
            //
            // flowTypes
            //
            flowTypes.AutoSize = true;
            flowTypes.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowTypes.Margin = new Padding(0, 0, 0, 10);
            flowTypes.MaximumSize = new Size(340, 0);
            flowTypes.MinimumSize = new Size(280, 0);
            flowTypes.Name = "flowTypes";
            flowTypes.Size = new Size(280, 0);
            flowTypes.TabIndex = 3;
            //
            // labelColor
            //
            labelColor.AutoSize = true;
            labelColor.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            labelColor.Margin = new Padding(0, 0, 0, 6);
            labelColor.Name = "labelColor";
            labelColor.Size = new Size(38, 15);
            labelColor.TabIndex = 4;
            labelColor.Text = "Farbe";
            //
            // flowColors
            //
            flowColors.AutoSize = true;
            flowColors.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowColors.Margin = new Padding(0, 0, 0, 10);
            flowColors.MaximumSize = new Size(340, 0);
            flowColors.MinimumSize = new Size(280, 0);
            flowColors.Name = "flowColors";
            flowColors.Size = new Size(280, 0);
            flowColors.TabIndex = 5;
            //
            // tableButtons
            //
            tableButtons.AutoSize = true;
            tableButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableButtons.ColumnCount = 2;
            tableButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableButtons.ColumnStyles.Add(new ColumnStyle());
            tableButtons.Controls.Add(linkShowAll, 0, 0);
            tableButtons.Controls.Add(buttonApply, 1, 0);
            tableButtons.Dock = DockStyle.Fill;
            tableButtons.Margin = new Padding(0, 4, 0, 0);
            tableButtons.Name = "tableButtons";
            tableButtons.RowCount = 1;
            tableButtons.RowStyles.Add(new RowStyle());
            tableButtons.Size = new Size(280, 31);
            tableButtons.TabIndex = 6;
            //
            // linkShowAll
            //
            linkShowAll.Anchor = AnchorStyles.Left;
            linkShowAll.AutoSize = true;
            linkShowAll.LinkBehavior = LinkBehavior.HoverUnderline;
            linkShowAll.Margin = new Padding(0);
            linkShowAll.Name = "linkShowAll";
            linkShowAll.Size = new Size(76, 15);
            linkShowAll.TabIndex = 0;
            linkShowAll.TabStop = true;
            linkShowAll.Text = "Alle anzeigen";
            linkShowAll.LinkClicked += LinkShowAll_LinkClicked;
            //
            // buttonApply
            //
            buttonApply.AutoSize = true;
            buttonApply.Margin = new Padding(0);
            buttonApply.MinimumSize = new Size(96, 27);
            buttonApply.Name = "buttonApply";
            buttonApply.Size = new Size(96, 27);
            buttonApply.TabIndex = 1;
            buttonApply.Text = "Anwenden";
            buttonApply.UseVisualStyleBackColor = true;
            buttonApply.Click += ButtonApply_Click;
            //
            // AnnotationFilterForm
            //
            AcceptButton = buttonApply;
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ClientSize = new Size(308, 214);
            Controls.Add(tableLayout);
            Font = new Font("Segoe UI", 9f);
            FormBorderStyle = FormBorderStyle.None;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AnnotationFilterForm";
            Padding = new Padding(14, 12, 14, 12);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Anmerkungen filtern";
            tableLayout.ResumeLayout(false);
            tableLayout.PerformLayout();
            tableButtons.ResumeLayout(false);
            tableButtons.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
