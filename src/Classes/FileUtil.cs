using System.Globalization;

namespace PDFLight.Classes;

internal static class FileUtil
{
    private static readonly string[] units = ["B", "KB", "MB", "GB"];

    /// <summary>
    /// The size in B, KB, MB or GB with at most two decimals in the current culture. From 1000 on
    /// the next unit is taken (1000 B = "0,98 KB"), so no size is wider than "999,99 MB".
    /// </summary>
    public static string FormatSize(long bytes)
    {
        double value = bytes;
        int unit = 0;
        while (unit < units.Length - 1 && Math.Round(value, 2) >= 1000)
        {
            value /= 1024;
            unit++;
        }
        return value.ToString("#,##0.##", CultureInfo.CurrentCulture) + " " + units[unit];
    }

    /// <summary>The path, or "name (2).ext", "name (3).ext" … while a file or folder of that name exists.</summary>
    public static string UniquePath(string path)
    {
        string folder = Path.GetDirectoryName(path) ?? string.Empty, name = Path.GetFileNameWithoutExtension(path), extension = Path.GetExtension(path);
        string candidate = path;
        for (int n = 2; File.Exists(candidate) || Directory.Exists(candidate); n++)
            candidate = Path.Combine(folder, $"{name} ({n}){extension}");
        return candidate;
    }
}
