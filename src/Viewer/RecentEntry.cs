namespace PDFLight.Viewer;

/// <summary>
/// One file on the start page: a favourite (under its name) or a recent file. <see cref="Key"/> is one per
/// entry, as one path may stand as a favourite and as a recent file; <see cref="ThumbnailKey"/> changes when
/// the file changes. <see cref="Size"/> is -1 where the file is missing.
/// </summary>
public sealed record RecentEntry(string Path, string Title, string Location, bool Favorite, bool Exists, DateTime? Opened, long Size, string Key, string ThumbnailKey);
