using PDFLight.Classes;
using PDFLight.Controls;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace PDFLight.Viewer
{
    /// <summary>
    /// Die Übersicht der bekannten Dateien: in zwei Gruppen aufgeteilt (Favoriten zuerst, darunter
    /// die zuletzt geöffneten), jeder Eintrag mit Miniatur, Dateiname, Ordner, Datum und Größe.
    /// </summary>
    internal sealed class RecentFilesView : ScrollableControl
    {
        private const int RowPadding = 6, ColumnsHeight = 30, GroupHeight = 34;
        private const int CheckArea = 30, CheckSize = 14, ExpanderWidth = 18;
        private const int ThumbBox = 48, ThumbGap = 14, ColumnGap = 24;
        private const int SideMargin = 8;
        private const int MaxColumnWidth = 1000, MinColumnMargin = 24;
        private const TextFormatFlags TextFlags = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding,
            RightFlags = TextFlags | TextFormatFlags.Right;

        private readonly List<RecentEntry> entries = [];
        private readonly List<Row> rows = [];
        private readonly HashSet<string> checkedKeys = [];
        private RecentEntry? selected;
        private int hover = -1;
        private bool favoritesCollapsed;
        private bool recentCollapsed;
        private string filter = string.Empty;
        private Font? smallFont, headerFont;
        private readonly Dictionary<string, Bitmap?> thumbnails = [];
        private readonly Queue<RecentEntry> thumbnailQueue = [];
        private readonly HashSet<string> thumbnailQueued = [];
        private bool thumbnailPumpRunning;
        private volatile int thumbnailGeneration;

        public RecentFilesView()
        {
            DoubleBuffered = true;
            AutoScroll = true;
            SetStyle(ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
        }

        [Category("Darstellung"), DefaultValue(typeof(Color), "204, 228, 247")]
        [Description("Hintergrund des gewählten bzw. angehakten Eintrags.")]
        public Color SelectionBackColor
        {
            get;
            set
            {
                field = value;
                Invalidate();
            }
        } = Color.FromArgb(0xCC, 0xE4, 0xF7);

        [Category("Darstellung"), DefaultValue(typeof(Color), "229, 243, 255")]
        [Description("Hintergrund des Eintrags unter der Maus.")]
        public Color HoverBackColor
        {
            get;
            set
            {
                field = value;
                Invalidate();
            }
        } = Color.FromArgb(0xE5, 0xF3, 0xFF);

        [Category("Darstellung"), DefaultValue(typeof(Color), "GrayText")]
        [Description("Farbe für Ordner, Datum, Größe und Spaltenköpfe.")]
        public Color SecondaryForeColor
        {
            get;
            set
            {
                field = value;
                Invalidate();
            }
        } = SystemColors.GrayText;

        [Category("Darstellung"), DefaultValue(typeof(Color), "Gray")]
        [Description("Rahmen um die Miniaturen und die Kästchen.")]
        public Color ThumbnailBorderColor
        {
            get;
            set
            {
                field = value;
                Invalidate();
            }
        } = Color.Gray;

        [Category("Darstellung"), DefaultValue(typeof(Color), "0, 120, 212")]
        [Description("Füllung angehakter Kästchen.")]
        public Color AccentColor
        {
            get;
            set
            {
                field = value;
                Invalidate();
            }
        } = Color.FromArgb(0x00, 0x78, 0xD4);

        [Category("Darstellung"), DefaultValue(typeof(Color), "White")]
        [Description("Fläche nicht angehakter Kästchen.")]
        public Color CheckBackColor
        {
            get;
            set
            {
                field = value;
                Invalidate();
            }
        } = Color.White;

        [Category("Darstellung"), DefaultValue("")]
        [Description("Text, der ohne Einträge erscheint.")]
        public string EmptyText
        {
            get;
            set
            {
                field = value;
                Invalidate();
            }
        } = string.Empty;

        [Category("Darstellung"), DefaultValue("")]
        [Description("Text, wenn die Suche nichts findet.")]
        public string NoMatchText
        {
            get;
            set
            {
                field = value;
                Invalidate();
            }
        } = string.Empty;

        [Category("Darstellung"), DefaultValue("Favoriten")]
        [Description("Überschrift der Favoriten.")]
        public string FavoritesHeader
        {
            get;
            set
            {
                field = value;
                Rebuild();
            }
        } = "Favoriten";

        [Category("Darstellung"), DefaultValue("Zuletzt geöffnet")]
        [Description("Überschrift der zuletzt geöffneten Dateien.")]
        public string RecentHeader
        {
            get;
            set
            {
                field = value;
                Rebuild();
            }
        } = "Zuletzt geöffnet";

        [Category("Darstellung"), DefaultValue("Name")]
        [Description("Spaltenkopf der Namen.")]
        public string NameColumnHeader
        {
            get;
            set
            {
                field = value;
                Invalidate();
            }
        } = "Name";

        [Category("Darstellung"), DefaultValue("Geöffnet")]
        [Description("Spaltenkopf des Datums.")]
        public string OpenedColumnHeader
        {
            get;
            set
            {
                field = value;
                Invalidate();
            }
        } = "Geöffnet";

        [Category("Darstellung"), DefaultValue("Größe")]
        [Description("Spaltenkopf der Größe.")]
        public string SizeColumnHeader
        {
            get;
            set
            {
                field = value;
                Invalidate();
            }
        } = "Größe";

        [Category("Verhalten"), DefaultValue(false), Description("Gruppe „Favoriten“ zugeklappt.")]
        public bool FavoritesCollapsed
        {
            get => favoritesCollapsed;
            set
            {
                favoritesCollapsed = value;
                Rebuild();
            }
        }

        [Category("Verhalten"), DefaultValue(false), Description("Gruppe „Zuletzt geöffnet“ zugeklappt.")]
        public bool RecentCollapsed
        {
            get => recentCollapsed;
            set
            {
                recentCollapsed = value;
                Rebuild();
            }
        }

        [Browsable(false)]
        public RecentEntry? SelectedEntry => selected;

        [Browsable(false)]
        public IReadOnlyList<RecentEntry> CheckedEntries =>
            [.. entries.Where(e => checkedKeys.Contains(e.Key))];

        public event EventHandler<RecentEntry>? OpenRequested;

        public event EventHandler<RecentEntry>? RemoveRequested;

        public event EventHandler? LeaveUpRequested;

        public event EventHandler<char>? TypeAheadRequested;

        public event EventHandler? CheckedChanged;

        public event EventHandler? CollapsedChanged;

        public void SetEntries(IReadOnlyList<RecentEntry> value)
        {
            var old = selected?.Key;
            entries.Clear();
            entries.AddRange(value);
            var keys = entries.Select(e => e.ThumbnailKey).ToHashSet();
            foreach (var stale in thumbnails.Keys.Where(k => !keys.Contains(k)).ToList())
            {
                thumbnails[stale]?.Dispose();
                thumbnails.Remove(stale);
                thumbnailQueued.Remove(stale);
            }
            selected = old == null ? null : entries.FirstOrDefault(e => e.Key == old);
            var before = checkedKeys.Count;
            checkedKeys.IntersectWith(entries.Select(e => e.Key));
            Rebuild();
            if (checkedKeys.Count != before)
                CheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetFilter(string value)
        {
            filter = value.Trim();
            Rebuild();
            AutoScrollPosition = Point.Empty;
        }

        public void ClearChecked()
        {
            if (checkedKeys.Count == 0)
                return;
            checkedKeys.Clear();
            Invalidate();
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SelectFirst()
        {
            var first = rows.FirstOrDefault(r => r.Kind == RowKind.File)?.Entry;
            if (first != null)
                Select(first);
        }

        public void CancelThumbnails()
        {
            // Der Arbeiter ist länger im Hintergrund als seine Liste im Zugriff: beim Wiedereinsetzen
            // gehört das Ergebnis nicht mehr zu dieser.
            thumbnailGeneration++;
            thumbnailQueue.Clear();
            thumbnailQueued.Clear();
        }

        private List<RecentEntry> VisibleEntries() =>
            filter.Length == 0 ? entries
                : [.. entries.Where(e =>
                    e.Title.Contains(filter, StringComparison.CurrentCultureIgnoreCase)
                    || e.Location.Contains(filter, StringComparison.CurrentCultureIgnoreCase))];

        private void Rebuild()
        {
            rows.Clear();
            var visible = VisibleEntries();
            if (visible.Count > 0)
                rows.Add(new Row(RowKind.Columns, false));
            foreach (var favorite in (ReadOnlySpan<bool>)[true, false])
            {
                var group = visible.Where(e => e.Favorite == favorite).ToList();
                if (group.Count == 0)
                    continue;
                rows.Add(new Row(RowKind.Group, favorite, null, group.Count));
                if (!IsCollapsed(favorite))
                    rows.AddRange(group.Select(e => new Row(RowKind.File, favorite, e)));
            }
            if (selected != null && rows.All(r => r.Entry != selected))
                selected = null;
            hover = -1;
            AutoScrollMinSize = new Size(0, rows.Sum(RowHeight));
            Invalidate();
        }

        private bool IsCollapsed(bool favorite) => favorite ? favoritesCollapsed : recentCollapsed;

        private void ToggleGroup(bool favorite)
        {
            if (favorite)
                favoritesCollapsed = !favoritesCollapsed;
            else
                recentCollapsed = !recentCollapsed;
            Rebuild();
            CollapsedChanged?.Invoke(this, EventArgs.Empty);
        }

        private int Scale(int logical) => LogicalToDeviceUnits(logical);

        public int ColumnLeftFor(int width) =>
            Math.Max(Scale(MinColumnMargin), (width - Scale(MaxColumnWidth)) / 2);

        private int ColumnLeft => ColumnLeftFor(Width);
        private int ColumnWidth => Math.Max(Scale(100),
            Math.Min(Width - 2 * ColumnLeft, ClientSize.Width - ColumnLeft - Scale(4)));

        // Die Miniatur oder die zwei Textzeilen bestimmen die Höhe, je nachdem, was größer ist.
        private int EntryHeight => 2 * Scale(RowPadding)
            + Math.Max(Scale(ThumbBox), Font.Height + Scale(4) + (smallFont ?? Font).Height);

        private int RowHeight(Row row) => row.Kind switch
        {
            RowKind.Columns => Scale(ColumnsHeight),
            RowKind.Group => Scale(GroupHeight),
            _ => EntryHeight,
        };

        private Rectangle RowBounds(int index)
        {
            var y = AutoScrollPosition.Y;
            for (int i = 0; i < index; i++)
                y += RowHeight(rows[i]);
            return new Rectangle(ColumnLeft, y, ColumnWidth, RowHeight(rows[index]));
        }

        private int RowAt(Point point)
        {
            if (point.X < ColumnLeft || point.X >= ColumnLeft + ColumnWidth)
                return -1;
            var y = AutoScrollPosition.Y;
            for (int i = 0; i < rows.Count; i++)
            {
                var height = RowHeight(rows[i]);
                if (point.Y >= y && point.Y < y + height)
                    return i;
                y += height;
            }
            return -1;
        }

        /// <summary>Die Grundlinien eines Eintrags, die Kästchenspalte, die Spalten am Rand.</summary>
        private (Rectangle Check, int Left, int TextRight, Rectangle Date, Rectangle Size, bool Columns)
            RowLayout(Rectangle bounds)
        {
            Font small = smallFont ?? Font;
            var check = new Rectangle(bounds.X, bounds.Y, Scale(CheckArea), bounds.Height);
            var left = check.Right + Scale(ThumbBox) + Scale(ThumbGap);
            int right = bounds.Right - Scale(SideMargin);
            // Gemessen an der breitesten Größenangabe.
            var sizeWidth = TextWidth("999,99 MB", small);
            var dateWidth = Math.Max(
                TextWidth(new DateTime(2026, 12, 28).ToString("d", CultureInfo.CurrentCulture), small),
                TextWidth(OpenedColumnHeader, small));
            var size = new Rectangle(right - sizeWidth, bounds.Y, sizeWidth, bounds.Height);
            var date = new Rectangle(size.Left - Scale(ColumnGap) - dateWidth, bounds.Y,
                dateWidth, bounds.Height);
            bool wide = date.Left - left > Scale(200);
            return (check, left, wide ? date.Left - Scale(ColumnGap) : right, date, size, wide);
        }

        private void UpdateFonts()
        {
            smallFont?.Dispose();
            headerFont?.Dispose();
            smallFont = new Font(Font.FontFamily, Font.SizeInPoints * 0.93f);
            headerFont = new Font(Font.FontFamily, Font.SizeInPoints * 1.1f, FontStyle.Bold);
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Ohne vorherigen Schriftwechsel sind die abgeleiteten Schriften noch nicht angelegt.
            if (smallFont == null)
            {
                UpdateFonts();
                Rebuild();
            }
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            UpdateFonts();
            Rebuild();
        }

#if NET
        protected override void OnDpiChangedAfterParent(EventArgs e)
        {
            base.OnDpiChangedAfterParent(e);
            Rebuild();
        }
#endif

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Der Arbeiter sieht das Ende erst, wenn er mit der laufenden Miniatur fertig ist.
                CancelThumbnails();
                smallFont?.Dispose();
                headerFont?.Dispose();
                foreach (var thumb in thumbnails.Values)
                    thumb?.Dispose();
                thumbnails.Clear();
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            if (smallFont == null)
                UpdateFonts();
            if (rows.Count == 0)
            {
                var text = entries.Count == 0 ? EmptyText : NoMatchText;
                if (text.Length > 0)
                    TextRenderer.DrawText(g, text, Font, new Point(ColumnLeft + Scale(SideMargin), Scale(RowPadding)),
                        SecondaryForeColor, TextFlags);
                return;
            }
            var y = AutoScrollPosition.Y;
            for (int i = 0; i < rows.Count; i++)
            {
                var bounds = new Rectangle(ColumnLeft, y, ColumnWidth, RowHeight(rows[i]));
                y += bounds.Height;
                if (bounds.Bottom < e.ClipRectangle.Top)
                    continue;
                if (bounds.Top > e.ClipRectangle.Bottom)
                    break;
                switch (rows[i].Kind)
                {
                    case RowKind.Columns: PaintColumns(g, bounds); break;
                    case RowKind.Group: PaintGroup(g, rows[i], bounds, i == hover); break;
                    default: PaintEntry(g, rows[i].Entry!, bounds, i == hover); break;
                }
            }
        }

        /// <summary>Spaltenköpfe und zugleich das Sammel-Kästchen für alle sichtbaren Einträge.</summary>
        private void PaintColumns(Graphics g, Rectangle bounds)
        {
            Font small = smallFont!;
            var (check, left, textRight, date, size, columns) = RowLayout(bounds);
            var files = VisibleEntries();
            int checkedCount = files.Count(e => checkedKeys.Contains(e.Key));
            DrawCheckBox(g, check, checkedCount == 0 ? CheckState.Unchecked
                : checkedCount == files.Count ? CheckState.Checked : CheckState.Indeterminate);
            int textY = bounds.Y + (bounds.Height - small.Height) / 2;
            TextRenderer.DrawText(g, NameColumnHeader, small, new Point(left, textY),
                SecondaryForeColor, TextFlags);
            if (columns)
            {
                var rest = new Rectangle(bounds.X, textY, 0, small.Height);
                rest.X = date.Left;
                rest.Width = date.Width;
                TextRenderer.DrawText(g, OpenedColumnHeader, small, rest, SecondaryForeColor, RightFlags);
                rest.X = size.Left;
                rest.Width = size.Width;
                TextRenderer.DrawText(g, SizeColumnHeader, small, rest, SecondaryForeColor, RightFlags);
            }
            using var divider = new Pen(Color.FromArgb(60, SecondaryForeColor));
            g.DrawLine(divider, bounds.X, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);
        }

        private void PaintGroup(Graphics g, Row row, Rectangle bounds, bool hot)
        {
            Font font = headerFont!;
            int baseline = bounds.Bottom - font.Height - Scale(6);
            if (hot)
            {
                using var brush = new SolidBrush(HoverBackColor);
                g.FillRectangle(brush, bounds);
            }
            var group = GroupEntries(row.Favorite);
            int count = group.Count(e => checkedKeys.Contains(e.Key));
            DrawCheckBox(g, new Rectangle(bounds.X, baseline, Scale(CheckArea), font.Height),
                count == 0 ? CheckState.Unchecked
                : count == group.Count ? CheckState.Checked : CheckState.Indeterminate);
            var glyph = new Rectangle(bounds.X + Scale(CheckArea), baseline, Scale(ExpanderWidth), font.Height);
            ToolbarIcons.DrawExpander(g, glyph, !IsCollapsed(row.Favorite), ForeColor, DeviceDpi / 96f);
            var text = (row.Favorite ? FavoritesHeader : RecentHeader) + $" ({row.Count})";
            TextRenderer.DrawText(g, text, font, new Point(glyph.Right, baseline),
                ForeColor, TextFlags);
        }

        private void PaintEntry(Graphics g, RecentEntry entry, Rectangle bounds, bool hot)
        {
            bool checkedEntry = checkedKeys.Contains(entry.Key);
            var background = entry == selected || checkedEntry ? SelectionBackColor
                : hot ? HoverBackColor : Color.Empty;
            if (background != Color.Empty)
            {
                using var brush = new SolidBrush(background);
                g.FillRectangle(brush, bounds);
            }
            var (check, left, textRight, date, size, columns) = RowLayout(bounds);
            if (hot || checkedKeys.Count > 0)
                DrawCheckBox(g, check, checkedEntry ? CheckState.Checked : CheckState.Unchecked);
            var thumb = new Rectangle(check.Right, bounds.Y + (bounds.Height - Scale(ThumbBox)) / 2,
                Scale(ThumbBox), Scale(ThumbBox));
            PaintThumbnail(g, entry, thumb);
            Font font = Font, small = smallFont!;
            var color = entry.Exists ? ForeColor : SecondaryForeColor;
            var textWidth = Math.Max(Scale(20), textRight - left);
            int blockHeight = font.Height + Scale(4) + small.Height;
            int top = bounds.Y + (bounds.Height - blockHeight) / 2;
            TextRenderer.DrawText(g, Ellipsize(entry.Title, font, textWidth), font,
                new Point(left, top), color, TextFlags);
            TextRenderer.DrawText(g, Ellipsize(entry.Location, small, textWidth), small,
                new Point(left, top + font.Height + Scale(4)), SecondaryForeColor, TextFlags);
            if (!columns)
                return;
            // Rechtsbündig, auf derselben Linie wie der Spaltenkopf.
            int baseline = bounds.Y + (bounds.Height - small.Height) / 2;
            if (entry.Opened is { } opened)
                TextRenderer.DrawText(g, opened.ToString("d", CultureInfo.CurrentCulture), small,
                    new Rectangle(date.Left, baseline, date.Width, small.Height),
                    SecondaryForeColor, RightFlags);
            if (entry.Size >= 0)
                TextRenderer.DrawText(g, FileUtil.FormatSize(entry.Size), small,
                    new Rectangle(size.Left, baseline, size.Width, small.Height),
                    SecondaryForeColor, RightFlags);
        }

        private void DrawCheckBox(Graphics g, Rectangle area, CheckState state)
        {
            int size = Scale(CheckSize);
            var rect = new Rectangle(area.X + (area.Width - size) / 2,
                area.Y + (area.Height - size) / 2, size, size);
            SmoothingMode previous = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (var edge = RoundedRectangle(rect, Scale(3)))
            {
                using (var fill = new SolidBrush(state == CheckState.Unchecked ? CheckBackColor : AccentColor))
                    g.FillPath(fill, edge);
                using var line = new Pen(state == CheckState.Unchecked ? ThumbnailBorderColor : AccentColor);
                g.DrawPath(line, edge);
            }
            using var mark = new Pen(Color.White, Math.Max(1.5f, Scale(2)))
            {
                StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round,
            };
            if (state == CheckState.Checked)
                g.DrawLines(mark,
                    [new PointF(rect.X + size * 0.22f, rect.Y + size * 0.52f),
                     new PointF(rect.X + size * 0.42f, rect.Y + size * 0.72f),
                     new PointF(rect.X + size * 0.78f, rect.Y + size * 0.3f)]);
            else if (state == CheckState.Indeterminate)
                g.DrawLine(mark, rect.X + size * 0.25f, rect.Y + size / 2f,
                    rect.Right - size * 0.25f, rect.Y + size / 2f);
            g.SmoothingMode = previous;
        }

        private static GraphicsPath RoundedRectangle(Rectangle r, int radius)
        {
            int diameter = radius * 2;
            var path = new GraphicsPath();
            path.AddArc(r.X, r.Y, diameter, diameter, 180f, 90f);
            path.AddArc(r.Right - diameter, r.Y, diameter, diameter, 270f, 90f);
            path.AddArc(r.Right - diameter, r.Bottom - diameter, diameter, diameter, 0f, 90f);
            path.AddArc(r.X, r.Bottom - diameter, diameter, diameter, 90f, 90f);
            path.CloseFigure();
            return path;
        }

        private void PaintThumbnail(Graphics g, RecentEntry entry, Rectangle box)
        {
            if (entry.Exists && !thumbnails.ContainsKey(entry.ThumbnailKey))
                RequestThumbnail(entry);
            var image = thumbnails.GetValueOrDefault(entry.ThumbnailKey);
            if (image != null)
            {
                float scale = Math.Min((float)box.Width / image.Width, (float)box.Height / image.Height);
                var fitted = new Size(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
                var target = new Rectangle(box.X + (box.Width - fitted.Width) / 2,
                    box.Y + (box.Height - fitted.Height) / 2, fitted.Width, fitted.Height);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(image, target);
                g.PixelOffsetMode = PixelOffsetMode.Default;
                using var border = new Pen(ThumbnailBorderColor);
                g.DrawRectangle(border, target.X - 1, target.Y - 1, target.Width + 1, target.Height + 1);
            }
            else
            {
                int iconSize = Scale(32);
                var icon = ShellInfo.GetTypeIcon(".pdf", iconSize);
                if (icon != null)
                    g.DrawImage(icon, new Rectangle(box.X + (box.Width - iconSize) / 2,
                        box.Y + (box.Height - iconSize) / 2, iconSize, iconSize));
            }
        }

        private static int TextWidth(string text, Font font) =>
            TextRenderer.MeasureText(text, font, new Size(int.MaxValue, int.MaxValue), TextFlags).Width;

        private static string Ellipsize(string text, Font font, int width)
        {
            if (TextWidth(text, font) <= width)
                return text;
            int low = 0, high = text.Length - 1;
            while (low < high)
            {
                int middle = (low + high + 1) / 2;
                if (TextWidth(text[..middle] + "…", font) <= width)
                    low = middle;
                else
                    high = middle - 1;
            }
            return text[..low].TrimEnd() + "…";
        }

        private void RequestThumbnail(RecentEntry entry)
        {
            if (!thumbnailQueued.Add(entry.ThumbnailKey))
                return;
            thumbnailQueue.Enqueue(entry);
            if (!thumbnailPumpRunning)
                _ = PumpThumbnailsAsync();
        }

        private async Task PumpThumbnailsAsync()
        {
            thumbnailPumpRunning = true;
            try
            {
                while (thumbnailQueue.Count > 0)
                {
                    var entry = thumbnailQueue.Dequeue();
                    int generation = thumbnailGeneration;
                    var file = new FileInfo(entry.Path);
                    bool IsCurrent() => generation == thumbnailGeneration && !IsDisposed;
                    Bitmap? image = null;
                    bool done = false;
                    try
                    {
                        (done, image) = await Task.Run(() => RecentThumbnails.TryLoad(file));
                        if (!done && IsCurrent())
                        {
                            image = await RecentThumbnails.CreateAsync(file, IsCurrent);
                            done = IsCurrent();
                        }
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                    {
                        done = true;
                    }
                    if (!IsCurrent() || !done)
                    {
                        image?.Dispose();
                    }
                    else
                    {
                        if (thumbnails.Remove(entry.ThumbnailKey, out var old))
                            old?.Dispose();
                        thumbnails[entry.ThumbnailKey] = image;
                        Invalidate();
                    }
                }
            }
            finally
            {
                thumbnailPumpRunning = false;
            }
        }

        private void ToggleChecked(RecentEntry entry)
        {
            if (!checkedKeys.Remove(entry.Key))
                checkedKeys.Add(entry.Key);
            Invalidate();
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        private List<RecentEntry> GroupEntries(bool favorite) =>
            VisibleEntries().Where(e => e.Favorite == favorite).ToList();

        private void ToggleAll(List<RecentEntry>? files = null)
        {
            files ??= VisibleEntries();
            if (files.All(e => checkedKeys.Contains(e.Key)))
                checkedKeys.ExceptWith(files.Select(e => e.Key));
            else
                checkedKeys.UnionWith(files.Select(e => e.Key));
            Invalidate();
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int index = RowAt(e.Location);
            if (index >= 0 && rows[index].Kind == RowKind.Columns
                && !RowLayout(RowBounds(index)).Check.Contains(e.Location))
                index = -1;
            Cursor = index >= 0 && (rows[index].Kind != RowKind.File
                    || RowLayout(RowBounds(index)).Check.Contains(e.Location))
                ? Cursors.Hand : Cursors.Default;
            if (index == hover)
                return;
            hover = index;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            hover = -1;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            int index = RowAt(e.Location);
            if (index < 0 || rows[index].Entry is not { } entry)
                return;
            if (e.Button is MouseButtons.Left or MouseButtons.Right)
                Select(entry);
            if (e.Button == MouseButtons.Left && e.Clicks == 2 && !ModifierKeys.HasFlag(Keys.Control)
                && !RowLayout(RowBounds(index)).Check.Contains(e.Location))
                OpenRequested?.Invoke(this, entry);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left)
                return;
            int index = RowAt(e.Location);
            if (index < 0)
                return;
            var row = rows[index];
            bool onCheck = RowLayout(RowBounds(index)).Check.Contains(e.Location);
            switch (row.Kind)
            {
                case RowKind.Columns:
                    if (onCheck)
                        ToggleAll();
                    break;
                case RowKind.Group:
                    if (onCheck)
                        ToggleAll(GroupEntries(row.Favorite));
                    else
                        ToggleGroup(row.Favorite);
                    break;
                case RowKind.File:
                    if (onCheck || ModifierKeys.HasFlag(Keys.Control))
                        ToggleChecked(row.Entry!);
                    break;
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Invalidate();
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            Invalidate();
        }

        protected override bool IsInputKey(Keys keyData) =>
            keyData is Keys.Enter or Keys.Space or Keys.PageUp or Keys.PageDown or Keys.End
                or Keys.Home or Keys.Up or Keys.Down or Keys.Delete
            || base.IsInputKey(keyData);

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            var files = rows.Where(r => r.Kind == RowKind.File).Select(r => r.Entry!).ToList();
            if (files.Count == 0)
            {
                if (e.KeyData == Keys.Up)
                    LeaveUpRequested?.Invoke(this, EventArgs.Empty);
                return;
            }
            int index = selected == null ? -1 : files.IndexOf(selected);
            int page = Math.Max(1, ClientSize.Height / Math.Max(1, EntryHeight));
            switch (e.KeyData)
            {
                case Keys.Up:
                    if (index <= 0)
                        LeaveUpRequested?.Invoke(this, EventArgs.Empty);
                    else
                        Select(files[index - 1]);
                    break;
                case Keys.Down:
                    Select(files[Math.Min(files.Count - 1, index + 1)]);
                    break;
                case Keys.PageUp:
                    Select(files[Math.Max(0, index - page)]);
                    break;
                case Keys.PageDown:
                    Select(files[Math.Min(files.Count - 1, Math.Max(0, index) + page)]);
                    break;
                case Keys.Home:
                    Select(files[0]);
                    break;
                case Keys.End:
                    Select(files[^1]);
                    break;
                case Keys.Enter when selected != null:
                    OpenRequested?.Invoke(this, selected);
                    break;
                case Keys.Space when selected != null:
                    ToggleChecked(selected);
                    break;
                case Keys.Delete when selected != null:
                    RemoveRequested?.Invoke(this, selected);
                    break;
                default:
                    return;
            }
            e.Handled = e.SuppressKeyPress = true;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.Handled || char.IsControl(e.KeyChar) || e.KeyChar == ' ')
                return;
            TypeAheadRequested?.Invoke(this, e.KeyChar);
            e.Handled = true;
        }

        private void Select(RecentEntry entry)
        {
            selected = entry;
            int index = rows.FindIndex(r => r.Entry == entry);
            var bounds = RowBounds(index);
            // Die Überschriften über dem Eintrag sollen mit ins Bild.
            int first = index;
            while (first > 0 && rows[first - 1].Kind != RowKind.File)
                first--;
            int top = RowBounds(first).Top;
            if (top < 0)
                AutoScrollPosition = new Point(0, top - AutoScrollPosition.Y);
            else if (bounds.Bottom > ClientSize.Height)
                AutoScrollPosition = new Point(0, bounds.Bottom - AutoScrollPosition.Y - ClientSize.Height);
            Invalidate();
        }

        private sealed record Row(RowKind Kind, bool Favorite, RecentEntry? Entry = null, int Count = 0);

        private enum RowKind
        {
            Columns,
            Group,
            File,
        }
    }
}
