namespace PDFLight.Classes;

/// <summary>
/// The DPI members that controls on .NET have and Mono's lack. Mono draws at 96 dpi, so a
/// logical pixel is a device pixel. Imported with <c>using static</c> for the unqualified calls
/// inside the controls.
/// </summary>
internal static class Dpi
{
    public const int DeviceDpi = 96;

    public static int LogicalToDeviceUnits(int value) => value;

    public static Size LogicalToDeviceUnits(Size value) => value;
}

/// <summary>The same members called on another control, as in <c>box.LogicalToDeviceUnits(2)</c>.</summary>
internal static class DpiExtensions
{
    public static int LogicalToDeviceUnits(this Control control, int value) => Dpi.LogicalToDeviceUnits(value);
}
