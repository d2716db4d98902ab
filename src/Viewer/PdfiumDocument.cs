using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using PDFLight.Classes;
using static PDFLight.Viewer.Pdfium;

namespace PDFLight.Viewer;

/// <summary>
/// A PDF document opened through PDFium. PDFium is not thread-safe: every call runs on one background thread
/// (<see cref="RunAsync{T}"/>). The document is loaded from memory, so its file may be replaced while it is open.
/// </summary>
internal sealed partial class PdfiumDocument : IDisposable
{
    private static readonly BlockingCollection<Action> queue = [];
    private static Thread? thread;

    private readonly nint data, formInfo;
    private readonly Dictionary<int, nint> pages = [];
    private nint document, form;

    private PdfiumDocument(nint data, nint document)
    {
        this.data = data;
        this.document = document;
        PageCount = FPDF_GetPageCount(document);
        // A minimal FPDF_FORMFILLINFO: version 1, every callback left out (PDFium checks them for null).
        formInfo = Marshal.AllocHGlobal(512);
        for (int i = 0; i < 512; i += 8)
            Marshal.WriteInt64(formInfo, i, 0);
        Marshal.WriteInt32(formInfo, 1);
        form = FPDFDOC_InitFormFillEnvironment(document, formInfo);
        CanModify = (FPDF_GetDocPermissions(document) & 0x28) == 0x28; // bit 4: modify, bit 6: annotations and forms
    }

    /// <summary>Runs <paramref name="work"/> on the PDFium thread (at once when called there).</summary>
    public static Task<T> RunAsync<T>(Func<T> work)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        void Run()
        {
            try { done.SetResult(work()); }
            catch (Exception ex) { done.SetException(ex); }
        }
        if (Thread.CurrentThread == thread)
        {
            Run();
            return done.Task;
        }
        lock (queue)
        {
            if (thread == null)
            {
                thread = new Thread(() =>
                {
                    FPDF_InitLibrary();
                    foreach (Action next in queue.GetConsumingEnumerable())
                        next();
                }) { IsBackground = true, Name = "PDFium" };
                thread.Start();
            }
        }
        queue.Add(Run);
        return done.Task;
    }

    public static Task RunAsync(Action work) => RunAsync(() => { work(); return true; });

    /// <summary>Runs <paramref name="work"/> on the PDFium thread and waits for it (for the UI's synchronous calls).</summary>
    private static T Run<T>(Func<T> work) => RunAsync(work).GetAwaiter().GetResult();

    /// <summary>Opens a PDF; a file that cannot be opened throws an <see cref="IOException"/> whose message says why, for the user.</summary>
    public static Task<PdfiumDocument> OpenAsync(string path) => RunAsync(() =>
    {
        if (!File.Exists(path))
            throw new IOException(Lng.T("Die Datei wurde nicht gefunden."));
        byte[] bytes = File.ReadAllBytes(path);
        nint data = Marshal.AllocHGlobal(Math.Max(1, bytes.Length));
        Marshal.Copy(bytes, 0, data, bytes.Length);
        nint document = FPDF_LoadMemDocument64(data, (nuint)bytes.Length, null);
        if (document == 0)
        {
            uint error = FPDF_GetLastError();
            Marshal.FreeHGlobal(data);
            throw new IOException(error switch
            {
                2 => Lng.T("Die Datei wurde nicht gefunden."),
                4 => Lng.T("Das Dokument ist durch ein Kennwort geschützt."),
                5 => Lng.T("Das Dokument ist mit einem nicht unterstützten Verfahren verschlüsselt."),
                _ => Lng.T("Die Datei ist kein PDF-Dokument oder beschädigt."),
            });
        }
        return new PdfiumDocument(data, document) { Path = System.IO.Path.GetFullPath(path) };
    });

    public string Path { get; private set; } = "";
    public int PageCount { get; }
    /// <summary>Unsaved changes: set by every change, cleared by saving.</summary>
    public bool Modified { get; private set; }
    /// <summary>False where the document's permissions forbid changes.</summary>
    public bool CanModify { get; }

    internal nint DocumentHandle => document;
    internal nint FormHandle => form;
    internal void MarkModified() => Modified = true;

    /// <summary>The loaded page (kept until the document is closed); only on the PDFium thread.</summary>
    internal nint Page(int index)
    {
        if (pages.TryGetValue(index, out nint page))
            return page;
        page = FPDF_LoadPage(document, index);
        if (page == 0)
            throw new IOException(Lng.T("Die Seite kann nicht gelesen werden."));
        FORM_OnAfterLoadPage(page, form);
        return pages[index] = page;
    }

    /// <summary>The page's size in points as shown, after its rotation.</summary>
    public SizeF PageSize(int page) => Run(() =>
    {
        FPDF_GetPageSizeByIndex(document, page, out double width, out double height);
        return new SizeF((float)width, (float)height);
    });

    /// <summary>Renders the page with its annotations and form fields on white.</summary>
    public Task<Bitmap> RenderPageAsync(int page, int width, int height) => RunAsync(() =>
    {
        nint handle = Page(page);
        var image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        BitmapData bits = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, image.PixelFormat);
        nint bitmap = FPDFBitmap_CreateEx(width, height, FPDFBitmap_BGRA, bits.Scan0, bits.Stride);
        try
        {
            FPDFBitmap_FillRect(bitmap, 0, 0, width, height, 0xFFFFFFFF);
            FPDF_RenderPageBitmap(bitmap, handle, 0, 0, width, height, 0, FPDF_ANNOT);
            FPDF_FFLDraw(form, bitmap, handle, 0, 0, width, height, 0, FPDF_ANNOT);
        }
        finally
        {
            FPDFBitmap_Destroy(bitmap);
            image.UnlockBits(bits);
        }
        return image;
    });

    /// <summary>The text of every page.</summary>
    public Task<IReadOnlyList<string>> PageTextsAsync() => RunAsync<IReadOnlyList<string>>(() =>
        Enumerable.Range(0, PageCount).Select(i => WithText(i, text =>
        {
            int count = FPDFText_CountChars(text);
            if (count <= 0)
                return "";
            var buffer = new byte[(count + 1) * 2];
            int written = FPDFText_GetText(text, 0, count, buffer);
            return System.Text.Encoding.Unicode.GetString(buffer, 0, Math.Max(0, written - 1) * 2);
        })).ToList());

    /// <summary>Runs <paramref name="work"/> with the page's text (on the PDFium thread).</summary>
    internal T WithText<T>(int page, Func<nint, T> work)
    {
        nint text = FPDFText_LoadPage(Page(page));
        try { return work(text); }
        finally { FPDFText_ClosePage(text); }
    }

    /// <summary>Turns the pages (from 0) by <paramref name="delta"/> degrees (a multiple of 90, clockwise).</summary>
    public Task RotatePagesAsync(IEnumerable<int> pages, int delta) => RunAsync(() =>
    {
        foreach (int page in pages)
        {
            nint handle = Page(page);
            FPDFPage_SetRotation(handle, ((FPDFPage_GetRotation(handle) + delta / 90) % 4 + 4) % 4);
        }
        Modified = true;
    });

    /// <summary>Saves a copy into <paramref name="path"/> (the open file itself too); the file is replaced only once the copy is written.</summary>
    public Task SaveAsync(string path) => RunAsync(() =>
    {
        string target = System.IO.Path.GetFullPath(path);
        string temp = target + ".saving";
        bool saved;
        using (var stream = new FileStream(temp, FileMode.Create, FileAccess.Write))
        {
            var buffer = new byte[0];
            var write = new FileWrite
            {
                Version = 1,
                Write = (_, block, size) =>
                {
                    if (buffer.Length < size)
                        buffer = new byte[size];
                    Marshal.Copy(block, buffer, 0, (int)size);
                    stream.Write(buffer, 0, (int)size);
                    return 1;
                },
            };
            saved = FPDF_SaveAsCopy(document, ref write, FPDF_NO_INCREMENTAL);
            GC.KeepAlive(write.Write);
        }
        if (!saved)
        {
            File.Delete(temp);
            throw new IOException(Lng.T("PDFium konnte das Dokument nicht schreiben."));
        }
        if (File.Exists(target))
            File.Replace(temp, target, null);
        else
            File.Move(temp, target);
        Path = target;
        Modified = false;
    });

    /// <summary>The embedded files, with size and date where the PDF records them.</summary>
    public Task<IReadOnlyList<AttachmentEntry>> AttachmentsAsync() => RunAsync<IReadOnlyList<AttachmentEntry>>(() =>
    {
        var list = new List<AttachmentEntry>();
        for (int i = 0; i < FPDFDoc_GetAttachmentCount(document); i++)
        {
            nint attachment = FPDFDoc_GetAttachment(document, i);
            if (attachment == 0)
                continue;
            string name = Text((buffer, length) => FPDFAttachment_GetName(attachment, buffer, length));
            // PDFium reads /Params only as strings; /Size is a number, so its presence gives the data's length.
            long size = FPDFAttachment_HasKey(attachment, "Size") && FPDFAttachment_GetFile(attachment, null, 0, out nuint length) ? (long)length : -1;
            DateTime? modified = ParseDate(Text((buffer, length) => FPDFAttachment_GetStringValue(attachment, "ModDate", buffer, length)));
            list.Add(new AttachmentEntry(i, name, size, modified));
        }
        return list;
    });

    /// <summary>The bytes of the embedded file at <paramref name="index"/>.</summary>
    public Task<byte[]> AttachmentDataAsync(int index) => RunAsync(() =>
    {
        nint attachment = FPDFDoc_GetAttachment(document, index);
        if (attachment == 0 || !FPDFAttachment_GetFile(attachment, null, 0, out nuint length))
            throw new IOException(Lng.T("Der Anhang kann nicht gelesen werden."));
        var bytes = new byte[(long)length];
        FPDFAttachment_GetFile(attachment, bytes, length, out _);
        return bytes;
    });

    /// <summary>Writes <paramref name="image"/> (its transparency kept) into the page at <paramref name="boundsPt"/> (left, bottom, width, height in user space).</summary>
    public Task InsertImageAsync(int page, RectangleF boundsPt, Bitmap image) => RunAsync(() =>
    {
        nint handle = Page(page);
        using var copy = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(copy))
            g.DrawImage(image, 0, 0, image.Width, image.Height);
        BitmapData bits = copy.LockBits(new Rectangle(0, 0, copy.Width, copy.Height), ImageLockMode.ReadOnly, copy.PixelFormat);
        nint bitmap = FPDFBitmap_CreateEx(copy.Width, copy.Height, FPDFBitmap_BGRA, bits.Scan0, bits.Stride);
        try
        {
            nint obj = FPDFPageObj_NewImageObj(document);
            FPDFImageObj_SetBitmap(null, 0, obj, bitmap);
            // Turned against the page's rotation about the centre, so the image stands upright as the page is shown.
            double angle = FPDFPage_GetRotation(handle) * Math.PI / 2, cos = Math.Cos(angle), sin = Math.Sin(angle);
            double w = boundsPt.Width, h = boundsPt.Height, cx = boundsPt.X + w / 2, cy = boundsPt.Y + h / 2;
            FPDFImageObj_SetMatrix(obj, w * cos, w * sin, -h * sin, h * cos, cx - (w * cos - h * sin) / 2, cy - (w * sin + h * cos) / 2);
            FPDFPage_InsertObject(handle, obj);
            FPDFPage_GenerateContent(handle);
        }
        finally
        {
            FPDFBitmap_Destroy(bitmap);
            copy.UnlockBits(bits);
        }
        Modified = true;
    });

    /// <summary>A point of the page rendered at <paramref name="rendered"/> size in PDF user space.</summary>
    public PointF DeviceToPage(int page, Size rendered, Point device) => Run(() =>
    {
        FPDF_DeviceToPage(Page(page), 0, 0, rendered.Width, rendered.Height, 0, device.X, device.Y, out double x, out double y);
        return new PointF((float)x, (float)y);
    });

    /// <summary>A rectangle in user space (left, bottom, width, height) on the page rendered at <paramref name="rendered"/> size.</summary>
    public RectangleF PageToDevice(int page, Size rendered, RectangleF boundsPt) => Run(() =>
    {
        nint handle = Page(page);
        FPDF_PageToDevice(handle, 0, 0, rendered.Width, rendered.Height, 0, boundsPt.Left, boundsPt.Top, out int x1, out int y1);
        FPDF_PageToDevice(handle, 0, 0, rendered.Width, rendered.Height, 0, boundsPt.Right, boundsPt.Bottom, out int x2, out int y2);
        return RectangleF.FromLTRB(Math.Min(x1, x2), Math.Min(y1, y2), Math.Max(x1, x2), Math.Max(y1, y2));
    });

    /// <summary>A PDF date ("D:YYYYMMDDHHmmSSOHH'mm'", the parts after the year optional) in local time; null if there is none.</summary>
    internal static DateTime? ParseDate(string text)
    {
        Match m = Regex.Match(text, @"^(?:D:)?(\d{4})(\d\d)?(\d\d)?(\d\d)?(\d\d)?(\d\d)?([Zz+-])?(\d\d)?'?(\d\d)?");
        if (!m.Success)
            return null;
        int Part(int group, int fallback) => m.Groups[group].Success ? int.Parse(m.Groups[group].Value) : fallback;
        try
        {
            var time = new DateTime(Part(1, 0), Part(2, 1), Part(3, 1), Part(4, 0), Part(5, 0), Part(6, 0));
            if (!m.Groups[7].Success)
                return time;
            var offset = new TimeSpan(Part(8, 0), Part(9, 0), 0);
            return new DateTimeOffset(time, m.Groups[7].Value == "-" ? -offset : offset).LocalDateTime;
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    /// <summary>The PDF date of <paramref name="time"/> with its offset from UTC.</summary>
    internal static string FormatDate(DateTimeOffset time) =>
        time.ToString("'D:'yyyyMMddHHmmss") + (time.Offset < TimeSpan.Zero ? "-" : "+") + time.Offset.ToString("hh\\'mm\\'");

    public void Dispose()
    {
        if (document == 0)
            return;
        Run(() =>
        {
            foreach (nint page in pages.Values)
            {
                FORM_OnBeforeClosePage(page, form);
                FPDF_ClosePage(page);
            }
            pages.Clear();
            FPDFDOC_ExitFormFillEnvironment(form);
            FPDF_CloseDocument(document);
            Marshal.FreeHGlobal(formInfo);
            Marshal.FreeHGlobal(data);
            (document, form) = (0, 0);
            return true;
        });
    }
}
