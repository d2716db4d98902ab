namespace PDFLight.Viewer;

// SKELETON (to be replaced)
public sealed record RecentEntry(string Path, string Title, string Location, bool Favorite, bool Exists, DateTime? Opened, long Size, string Key, string ThumbnailKey);
