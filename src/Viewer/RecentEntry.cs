namespace PDFLight.Viewer;

// SKELETON (to be replaced)
public sealed record RecentEntry(string Path, string Title, string Location, bool Favorite, bool Exists, DateTime? Opened, long Size, string Key, string ThumbnailKey);

internal static class RecentThumbnails
{
    public static (bool Done, Bitmap? Image) TryLoad(FileInfo file) => throw new NotImplementedException();
    public static Task<Bitmap?> CreateAsync(FileInfo file, Func<bool> isCurrent) => throw new NotImplementedException();
}
