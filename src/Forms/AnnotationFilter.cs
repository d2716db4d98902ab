using System.Drawing;
using PDFLight.Viewer;

namespace PDFLight.Forms
{
    /// <summary>AND filter over the annotation panel: sets of selected display names,
    /// type keys and colours (ARGB). An empty set means "no filtering on that field".</summary>
    public sealed class AnnotationFilter
    {
        public HashSet<string> Authors { get; } = new();
        public HashSet<int> Types { get; } = new();
        public HashSet<int> Colors { get; } = new();

        public bool IsEmpty => Authors.Count + Types.Count + Colors.Count == 0;

        public bool Matches(AnnotationEntry entry) =>
            (Authors.Count == 0 || Authors.Contains(entry.Author)) &&
            (Types.Count == 0 || Types.Contains(entry.Subtype)) &&
            (Colors.Count == 0 || (entry.Color is { } c && Colors.Contains(c.ToArgb())));
    }
}
