namespace PDFLight.Classes;

internal static class ShellUtil
{
    /// <summary>Extensions of programs, scripts, installers, shortcuts and other files that run code when opened.</summary>
    private static readonly HashSet<string> dangerous = new(StringComparer.OrdinalIgnoreCase)
    {
        ".exe", ".com", ".scr", ".pif", ".bat", ".cmd", ".ps1", ".psm1", ".psd1", ".vb", ".vbs", ".vbe", ".js", ".jse",
        ".wsf", ".wsh", ".ws", ".wsc", ".sct", ".hta", ".msi", ".msp", ".mst", ".msix", ".msixbundle", ".appx", ".appxbundle",
        ".application", ".appref-ms", ".gadget", ".lnk", ".url", ".scf", ".inf", ".reg", ".dll", ".ocx", ".sys", ".cpl", ".msc",
        ".jar", ".chm", ".hlp", ".shb", ".iso", ".img", ".vhd", ".vhdx", ".sh", ".bash", ".command", ".desktop", ".appimage",
        ".py", ".pyw", ".pl", ".rb", ".deb", ".rpm",
    };

    /// <summary>Whether the file name's extension marks a program, script, installer, shortcut or the like.</summary>
    public static bool IsDangerousFileType(string name)
    {
        // Windows drops trailing dots and spaces, so "a.exe. " runs as "a.exe".
        string trimmed = name.TrimEnd('.', ' ');
        int dot = trimmed.LastIndexOf('.');
        return dot >= 0 && trimmed.IndexOfAny(['/', '\\'], dot) < 0 && dangerous.Contains(trimmed[dot..]);
    }
}
