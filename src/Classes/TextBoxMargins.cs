using System.Runtime.CompilerServices;

namespace PDFLight.Classes;

/// <summary>
/// The inner left margin of a text box (EM_SETMARGINS), held again whenever the box gets a new
/// handle, and its placeholder fitted to it. Mono has no Win32 messages: there the box keeps its
/// own margin and the placeholder its text.
/// </summary>
internal static class TextBoxMargins
{
    private const uint EM_SETMARGINS = 0x00D3;
    private const int EC_LEFTMARGIN = 0x0001;
    private static readonly ConditionalWeakTable<TextBox, StrongBox<int>> margins = new();

    /// <summary>The placeholder indented by a space, as the text is by the margin <see cref="Keep"/> sets.</summary>
    public static string Placeholder(string text) => NativeMethods.IsMono ? text : " " + text;

    /// <summary>Sets the inner left margin in logical pixels, now and after every handle creation.</summary>
    public static void Keep(TextBox box, int pixels)
    {
        if (!margins.TryGetValue(box, out var margin))
        {
            margins.Add(box, margin = new StrongBox<int>());
            box.HandleCreated += (_, _) => Send(box);
        }
        margin.Value = box.LogicalToDeviceUnits(pixels);
        Send(box);
    }

    private static void Send(TextBox box)
    {
        if (box.IsHandleCreated && margins.TryGetValue(box, out var margin))
            NativeMethods.SendMessage(box.Handle, EM_SETMARGINS, EC_LEFTMARGIN, margin.Value);
    }
}
