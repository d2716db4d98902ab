/*
 * A node in a tree of outline entries, holding a title, a target page, an expanded flag and its
 * child nodes.
 */
using System.Collections.Generic;

namespace PDFLight.Classes {
	public sealed class Bookmark {
		public int          Id { get; set; } = -1;
		public int          Page { get; set; }
		public List<Bookmark> Children { get; } = new();
		public bool         Open { get; set; }
		public string       Title { get; set; } = "";
		public int          OriginalPage { get; set; }
	}
}
