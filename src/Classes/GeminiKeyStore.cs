using System.IO;
using System.Text;

namespace PDFLight.Classes;

/// <summary>
/// Der Google-AI-API-Schlüssel liegt verschlüsselt neben der settings.json.
/// In der settings.json selbst bleibt der Schlüssel absichtlich nicht, weil diese
/// Datei etwas anderes ist als der Windows-Schlüsselbund: man kann sie kopieren.
/// </summary>
internal static class GeminiKeyStore
{
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("PDFlight.Gemini");

    public static string FilePath
        => Path.Combine(Path.GetDirectoryName(AppSettings.SettingsPath)!, "gemini.dat");

    public static string Load()
    {
        try
        {
            if (!File.Exists(FilePath)) return string.Empty;
            var data = DataProtection.Unprotect(File.ReadAllBytes(FilePath), Entropy);
            return data != null ? Encoding.UTF8.GetString(data) : string.Empty;
        }
        catch (IOException) { return string.Empty; }
        catch (UnauthorizedAccessException) { return string.Empty; }
    }

    public static bool HasKey => Load().Length > 0;

    public static void Save(string key)
    {
        key = key.Trim();
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);

        if (key.Length == 0)
        {
            File.Delete(FilePath);
            return;
        }

        var data = DataProtection.Protect(Encoding.UTF8.GetBytes(key), Entropy)
            ?? throw new IOException("Der API-Schlüssel konnte nicht verschlüsselt werden.");

        // Erst nebenan schreiben, dann ersetzen: ein halb geschriebener Schlüssel
        // taugt nachher für keinen der beiden Fälle etwas.
        var tmp = FilePath + ".tmp";
        File.WriteAllBytes(tmp, data);
        File.Move(tmp, FilePath, overwrite: true);
    }
}
