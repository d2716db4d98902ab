namespace PDFLight.Viewer;

// SKELETON (to be replaced)
internal sealed partial class PdfiumDocument : IDisposable
{
    public static Task<T> RunAsync<T>(Func<T> work) => throw new NotImplementedException();
    public static Task RunAsync(Action work) => throw new NotImplementedException();
    public static Task<PdfiumDocument> OpenAsync(string path) => throw new NotImplementedException();
    public string Path { get; private set; } = "";
    public int PageCount => throw new NotImplementedException();
    public SizeF PageSize(int page) => throw new NotImplementedException();
    public Task<Bitmap> RenderPageAsync(int page, int width, int height) => throw new NotImplementedException();
    public Task<IReadOnlyList<string>> PageTextsAsync() => throw new NotImplementedException();
    public Task RotatePagesAsync(IEnumerable<int> pages, int delta) => throw new NotImplementedException();
    public bool Modified { get; private set; }
    public bool CanModify => throw new NotImplementedException();
    public Task SaveAsync(string path) => throw new NotImplementedException();
    public Task<IReadOnlyList<AttachmentEntry>> AttachmentsAsync() => throw new NotImplementedException();
    public Task<byte[]> AttachmentDataAsync(int index) => throw new NotImplementedException();
    public Task InsertImageAsync(int page, RectangleF boundsPt, Bitmap image) => throw new NotImplementedException();
    public PointF DeviceToPage(int page, Size rendered, Point device) => throw new NotImplementedException();
    public RectangleF PageToDevice(int page, Size rendered, RectangleF boundsPt) => throw new NotImplementedException();
    public void Dispose() { }
}
