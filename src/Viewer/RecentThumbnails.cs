using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Text;

namespace PDFLight.Viewer;

/// <summary>
/// Thumbnails of page 1 for the recent files, cached as PNG in the local application-data folder under a key of
/// path, length and last write time (a changed file gets a new one). A file that gives none is cached as such.
/// </summary>
internal static class RecentThumbnails
{
    private const int Pixels = 96;

    private static string Folder =>
        System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PDFlight", "Thumbnails");

    private static string CachePath(FileInfo file, string extension)
    {
        using var sha = SHA1.Create();
        byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes($"{file.FullName}|{file.Length}|{file.LastWriteTimeUtc.Ticks}"));
        return System.IO.Path.Combine(Folder, string.Concat(hash.Select(b => b.ToString("x2"))) + extension);
    }

    /// <summary>The cached thumbnail: done with the image, done without one where the file gives none, else not done.</summary>
    public static (bool Done, Bitmap? Image) TryLoad(FileInfo file)
    {
        string png = CachePath(file, ".png");
        if (File.Exists(png))
        {
            using var stream = new MemoryStream(File.ReadAllBytes(png));
            using var image = Image.FromStream(stream);
            return (true, new Bitmap(image));
        }
        return (File.Exists(CachePath(file, ".none")), null);
    }

    /// <summary>Renders page 1 to about 96 pixels on its long side and caches it; null where the file gives none or is no longer wanted.</summary>
    public static async Task<Bitmap?> CreateAsync(FileInfo file, Func<bool> isCurrent)
    {
        // All of it on the PDFium thread (the calls there run at once), so the UI does not wait for it.
        (bool wanted, Bitmap? image) = await PdfiumDocument.RunAsync<(bool, Bitmap?)>(() =>
        {
            if (!isCurrent())
                return (false, null);
            try
            {
                using PdfiumDocument document = PdfiumDocument.OpenAsync(file.FullName).GetAwaiter().GetResult();
                if (document.PageCount == 0)
                    return (true, null);
                SizeF size = document.PageSize(0);
                float scale = Pixels / Math.Max(size.Width, size.Height);
                return (true, document.RenderPageAsync(0, Math.Max(1, (int)(size.Width * scale)), Math.Max(1, (int)(size.Height * scale))).GetAwaiter().GetResult());
            }
            catch (IOException) when (File.Exists(file.FullName))
            {
                return (true, null); // not a PDF, damaged or locked by a password
            }
        });
        if (!wanted)
            return null;
        Directory.CreateDirectory(Folder);
        if (image != null)
            image.Save(CachePath(file, ".png"), ImageFormat.Png);
        else
            File.WriteAllBytes(CachePath(file, ".none"), []);
        return image;
    }
}
