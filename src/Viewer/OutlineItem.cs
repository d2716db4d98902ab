namespace PDFLight.Viewer;

/// <summary>Lesezeichen (TOC-Eintrag) der PDF — Titel, Ziel und verschachtelte Kinder.</summary>
internal sealed class OutlineItem
{
    public OutlineItem(string title, LinkTarget target)
    {
        this.Title = title;
        this.Target = target;
        // Starts empty and is never null; nested entries are added to this list after
        // construction.
        this.Children = new List<OutlineItem>();
    }

    public string Title { get; }

    public LinkTarget Target { get; }

    public List<OutlineItem> Children { get; }
}
