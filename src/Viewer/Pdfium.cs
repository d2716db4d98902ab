/*
 * Declares the PDFium entry points used for loading, rendering, saving, text, attachments, image
 * insertion and annotations, plus one helper for PDFium's UTF-16LE string getters. Every
 * declaration binds by name to the library in Lib, and handles are nint values. The helper calls a
 * getter twice, first to size the buffer and then to fill it.
 */
using System.Runtime.InteropServices;

namespace PDFLight.Viewer;

/// <summary>
/// The PDFium functions used (bblanchon.PDFium 158; Mono maps "pdfium" through App.config). Call them on the
/// PDFium thread only (<see cref="PdfiumDocument.RunAsync{T}"/>). C's <c>unsigned long</c> is 64 bits on Linux and
/// 32 on Windows: such parameters are <see cref="nuint"/>, such results <see cref="uint"/>. Text buffers are UTF-16LE bytes.
/// </summary>
internal static partial class Pdfium
{
    private const string Lib = "pdfium";
    /// <summary>
    /// FPDF_ANNOT is a render flag, FPDFBitmap_BGRA is a format for FPDFBitmap_CreateEx, and
    /// FPDF_NO_INCREMENTAL is a flag for FPDF_SaveAsCopy.
    /// </summary>
    public const int FPDF_ANNOT = 0x01, FPDFBitmap_BGRA = 4, FPDF_NO_INCREMENTAL = 2;

    /// <summary>FPDF_FILEWRITE: version 1 and the block writer.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FileWrite
    {
        public int Version;
        public WriteBlock Write;
    }

    /// <summary>
    /// Returns nonzero when the size bytes at data were taken, or zero to make the save fail.
    /// </summary>
    public delegate int WriteBlock(nint self, nint data, uint size);

    [DllImport(Lib)] public static extern void FPDF_InitLibrary();
    /// <summary>
    /// PDFium reads from the memory at data without copying it, so the block must stay valid and
    /// unmoved until FPDF_CloseDocument; a zero handle means failure, and FPDF_GetLastError gives
    /// the reason.
    /// </summary>
    [DllImport(Lib)] public static extern nint FPDF_LoadMemDocument64(nint data, nuint size, string? password);
    [DllImport(Lib)] public static extern uint FPDF_GetLastError();
    [DllImport(Lib)] public static extern void FPDF_CloseDocument(nint document);
    [DllImport(Lib)] public static extern int FPDF_GetPageCount(nint document);
    [DllImport(Lib)] public static extern uint FPDF_GetDocPermissions(nint document);
    /// <summary>
    /// Reads the page size in points without loading the page; a zero result means failure.
    /// </summary>
    [DllImport(Lib)] public static extern int FPDF_GetPageSizeByIndex(nint document, int index, out double width, out double height);
    [DllImport(Lib)] public static extern bool FPDF_SaveAsCopy(nint document, ref FileWrite write, nuint flags);

    [DllImport(Lib)] public static extern nint FPDF_LoadPage(nint document, int index);
    [DllImport(Lib)] public static extern void FPDF_ClosePage(nint page);
    [DllImport(Lib)] public static extern int FPDFPage_GetRotation(nint page);
    [DllImport(Lib)] public static extern void FPDFPage_SetRotation(nint page, int rotate);
    /// <summary>
    /// rotate counts quarter turns from 0 to 3, and the rectangle x, y, width, height is where the
    /// page sits on the device.
    /// </summary>
    [DllImport(Lib)] public static extern bool FPDF_DeviceToPage(nint page, int x, int y, int width, int height, int rotate, int deviceX, int deviceY, out double pageX, out double pageY);
    [DllImport(Lib)] public static extern bool FPDF_PageToDevice(nint page, int x, int y, int width, int height, int rotate, double pageX, double pageY, out int deviceX, out int deviceY);

    /// <summary>
    /// With a nonzero scan0, PDFium draws into that caller-owned memory at stride bytes per row;
    /// with zero, it allocates its own.
    /// </summary>
    [DllImport(Lib)] public static extern nint FPDFBitmap_CreateEx(int width, int height, int format, nint scan0, int stride);
    /// <summary>
    /// color is ARGB in a nuint because FPDF_DWORD is C's unsigned long.
    /// </summary>
    [DllImport(Lib)] public static extern bool FPDFBitmap_FillRect(nint bitmap, int left, int top, int width, int height, nuint color);
    [DllImport(Lib)] public static extern void FPDFBitmap_Destroy(nint bitmap);
    [DllImport(Lib)] public static extern void FPDF_RenderPageBitmap(nint bitmap, nint page, int x, int y, int width, int height, int rotate, int flags);

    [DllImport(Lib)] public static extern nint FPDFDOC_InitFormFillEnvironment(nint document, nint formInfo);
    [DllImport(Lib)] public static extern void FPDFDOC_ExitFormFillEnvironment(nint form);
    /// <summary>
    /// Each loaded page is announced to the form environment after FPDF_LoadPage and withdrawn
    /// before FPDF_ClosePage.
    /// </summary>
    [DllImport(Lib)] public static extern void FORM_OnAfterLoadPage(nint page, nint form);
    [DllImport(Lib)] public static extern void FORM_OnBeforeClosePage(nint page, nint form);
    /// <summary>
    /// Draws the form fields over a bitmap the page was already rendered into, using the same
    /// geometry.
    /// </summary>
    [DllImport(Lib)] public static extern void FPDF_FFLDraw(nint form, nint bitmap, nint page, int x, int y, int width, int height, int rotate, int flags);

    [DllImport(Lib)] public static extern nint FPDFText_LoadPage(nint page);
    [DllImport(Lib)] public static extern void FPDFText_ClosePage(nint textPage);
    [DllImport(Lib)] public static extern int FPDFText_CountChars(nint textPage);
    /// <summary>
    /// Writes count characters plus a terminator as UTF-16LE, so buffer needs (count + 1) * 2
    /// bytes.
    /// </summary>
    [DllImport(Lib)] public static extern int FPDFText_GetText(nint textPage, int start, int count, byte[] buffer);
    /// <summary>
    /// length and the result count UTF-16 units, not bytes, so this does not fit Text's getter
    /// shape.
    /// </summary>
    [DllImport(Lib)] public static extern int FPDFText_GetBoundedText(nint textPage, double left, double top, double right, double bottom, byte[]? buffer, int length);

    [DllImport(Lib)] public static extern int FPDFDoc_GetAttachmentCount(nint document);
    [DllImport(Lib)] public static extern nint FPDFDoc_GetAttachment(nint document, int index);
    [DllImport(Lib)] public static extern uint FPDFAttachment_GetName(nint attachment, byte[]? buffer, nuint length);
    [DllImport(Lib)] public static extern bool FPDFAttachment_HasKey(nint attachment, string key);
    [DllImport(Lib)] public static extern uint FPDFAttachment_GetStringValue(nint attachment, string key, byte[]? buffer, nuint length);
    /// <summary>
    /// A null buffer with length 0 reports the file size in written.
    /// </summary>
    [DllImport(Lib)] public static extern bool FPDFAttachment_GetFile(nint attachment, byte[]? buffer, nuint length, out nuint written);

    [DllImport(Lib)] public static extern nint FPDFPageObj_NewImageObj(nint document);
    /// <summary>
    /// pages may be null with count 0.
    /// </summary>
    [DllImport(Lib)] public static extern bool FPDFImageObj_SetBitmap(nint[]? pages, int count, nint image, nint bitmap);
    [DllImport(Lib)] public static extern bool FPDFImageObj_SetMatrix(nint image, double a, double b, double c, double d, double e, double f);
    [DllImport(Lib)] public static extern void FPDFPage_InsertObject(nint page, nint pageObject);
    /// <summary>
    /// Objects inserted with FPDFPage_InsertObject reach the saved file only after the page content
    /// is regenerated.
    /// </summary>
    [DllImport(Lib)] public static extern bool FPDFPage_GenerateContent(nint page);

    [DllImport(Lib)] public static extern int FPDFPage_GetAnnotCount(nint page);
    [DllImport(Lib)] public static extern nint FPDFPage_GetAnnot(nint page, int index);
    /// <summary>
    /// Releases the handle only; the annotation stays on the page, unlike with
    /// FPDFPage_RemoveAnnot.
    /// </summary>
    [DllImport(Lib)] public static extern void FPDFPage_CloseAnnot(nint annot);
    [DllImport(Lib)] public static extern bool FPDFPage_RemoveAnnot(nint page, int index);
    [DllImport(Lib)] public static extern int FPDFPage_GetAnnotIndex(nint page, nint annot);
    [DllImport(Lib)] public static extern nint FPDFAnnot_GetLinkedAnnot(nint annot, string key);
    [DllImport(Lib)] public static extern int FPDFAnnot_GetSubtype(nint annot);
    [DllImport(Lib)] public static extern bool FPDFAnnot_HasKey(nint annot, string key);
    [DllImport(Lib)] public static extern uint FPDFAnnot_GetStringValue(nint annot, string key, byte[]? buffer, nuint length);
    /// <summary>
    /// LPWStr marshals UTF-16 on Windows and on Mono alike, which matches PDFium's FPDF_WIDESTRING.
    /// </summary>
    [DllImport(Lib)] public static extern bool FPDFAnnot_SetStringValue(nint annot, string key, [MarshalAs(UnmanagedType.LPWStr)] string value);
    [DllImport(Lib)] public static extern bool FPDFAnnot_SetAP(nint annot, int appearanceMode, [MarshalAs(UnmanagedType.LPWStr)] string? value);
    [DllImport(Lib)] public static extern bool FPDFAnnot_GetColor(nint annot, int type, out uint r, out uint g, out uint b, out uint a);
    [DllImport(Lib)] public static extern int FPDFAnnot_GetObjectCount(nint annot);
    [DllImport(Lib)] public static extern nint FPDFAnnot_GetObject(nint annot, int index);
    [DllImport(Lib)] public static extern int FPDFPageObj_GetType(nint pageObject);
    [DllImport(Lib)] public static extern bool FPDFPath_GetDrawMode(nint path, out int fillMode, out bool stroke);
    [DllImport(Lib)] public static extern bool FPDFPageObj_GetFillColor(nint pageObject, out uint r, out uint g, out uint b, out uint a);
    [DllImport(Lib)] public static extern bool FPDFPageObj_GetStrokeColor(nint pageObject, out uint r, out uint g, out uint b, out uint a);
    /// <summary>
    /// rect needs 4 floats and quad needs 8, and [Out] copies what PDFium wrote back into the
    /// array.
    /// </summary>
    [DllImport(Lib)] public static extern bool FPDFAnnot_GetRect(nint annot, [Out] float[] rect);
    [DllImport(Lib)] public static extern nuint FPDFAnnot_CountAttachmentPoints(nint annot);
    [DllImport(Lib)] public static extern bool FPDFAnnot_GetAttachmentPoints(nint annot, nuint index, [Out] float[] quad);

    /// <summary>A UTF-16LE string that a PDFium getter writes: <paramref name="get"/>(buffer, length in bytes) gives the length it needs, terminator included.</summary>
    public static string Text(Func<byte[]?, nuint, uint> get)
    {
        // Asks with no buffer for the byte count, terminator included.
        uint length = get(null, 0);
        // A result of 0 means failure and 2 means only the terminator, so both give an empty
        // string.
        if (length <= 2)
            return "";
        var buffer = new byte[length];
        get(buffer, length);
        // Drops the two-byte terminator: "Ab" reports 6 bytes, of which 4 are decoded.
        return System.Text.Encoding.Unicode.GetString(buffer, 0, (int)length - 2);
    }
}
