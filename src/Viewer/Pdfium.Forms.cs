/*
 * Declares the PDFium entry points for form fields, document JavaScript actions and widget
 * annotations, in the same partial class and library as the core declarations. Getters that fill a
 * byte[]? buffer with a nuint length and return a uint byte count have exactly the shape that
 * Pdfium.Text consumes.
 */
using System.Runtime.InteropServices;

namespace PDFLight.Viewer;

/// <summary>The PDFium functions of the form fields.</summary>
internal static partial class Pdfium
{
    public const int FPDF_ANNOT_WIDGET = 20, FPDF_ANNOT_AACTION_KEY_STROKE = 12;

    [DllImport(Lib)] public static extern int FPDF_GetFormType(nint document);
    [DllImport(Lib)] public static extern int FPDFDoc_GetJavaScriptActionCount(nint document);
    [DllImport(Lib)] public static extern nint FPDFDoc_GetJavaScriptAction(nint document, int index);
    [DllImport(Lib)] public static extern void FPDFDoc_CloseJavaScriptAction(nint action);
    [DllImport(Lib)] public static extern uint FPDFJavaScriptAction_GetScript(nint action, byte[]? buffer, nuint length);
    [DllImport(Lib)] public static extern int FPDFAnnot_GetFlags(nint annot);
    /// <summary>
    /// The bool results and arguments use the default four-byte Win32 BOOL marshalling, which
    /// matches PDFium's int-sized FPDF_BOOL.
    /// </summary>
    [DllImport(Lib)] public static extern bool FPDFAnnot_SetFlags(nint annot, int flags);
    /// <summary>
    /// The form argument is the handle from FPDFDOC_InitFormFillEnvironment, and the event selects
    /// which additional action's script is read.
    /// </summary>
    [DllImport(Lib)] public static extern uint FPDFAnnot_GetFormAdditionalActionJavaScript(nint form, nint annot, int @event, byte[]? buffer, nuint length);
    [DllImport(Lib)] public static extern uint FPDFAnnot_GetFormFieldName(nint form, nint annot, byte[]? buffer, nuint length);
    [DllImport(Lib)] public static extern uint FPDFAnnot_GetFormFieldAlternateName(nint form, nint annot, byte[]? buffer, nuint length);
    [DllImport(Lib)] public static extern uint FPDFAnnot_GetFormFieldValue(nint form, nint annot, byte[]? buffer, nuint length);
    [DllImport(Lib)] public static extern uint FPDFAnnot_GetFormFieldExportValue(nint form, nint annot, byte[]? buffer, nuint length);
    [DllImport(Lib)] public static extern int FPDFAnnot_GetFormFieldType(nint form, nint annot);
    [DllImport(Lib)] public static extern int FPDFAnnot_GetFormFieldFlags(nint form, nint annot);
    [DllImport(Lib)] public static extern bool FPDFAnnot_SetFormFieldFlags(nint form, nint annot, int flags);
    [DllImport(Lib)] public static extern int FPDFAnnot_GetOptionCount(nint form, nint annot);
    [DllImport(Lib)] public static extern uint FPDFAnnot_GetOptionLabel(nint form, nint annot, int index, byte[]? buffer, nuint length);
    [DllImport(Lib)] public static extern bool FPDFAnnot_IsChecked(nint form, nint annot);
    [DllImport(Lib)] public static extern bool FORM_SetFocusedAnnot(nint form, nint annot);
    [DllImport(Lib)] public static extern bool FORM_ForceToKillFocus(nint form);
    [DllImport(Lib)] public static extern bool FORM_SelectAllText(nint form, nint page);
    /// <summary>
    /// The text goes in as a null-terminated UTF-16 string and replaces the current selection in
    /// the focused field, such as one made by FORM_SelectAllText.
    /// </summary>
    [DllImport(Lib)] public static extern void FORM_ReplaceSelection(nint form, nint page, [MarshalAs(UnmanagedType.LPWStr)] string text);
    [DllImport(Lib)] public static extern bool FORM_SetIndexSelected(nint form, nint page, int index, bool selected);
    /// <summary>
    /// The positions are page coordinates, such as FPDF_DeviceToPage yields, and the modifier holds
    /// key-state flags.
    /// </summary>
    [DllImport(Lib)] public static extern bool FORM_OnLButtonDown(nint form, nint page, int modifier, double x, double y);
    [DllImport(Lib)] public static extern bool FORM_OnLButtonUp(nint form, nint page, int modifier, double x, double y);
}
