namespace PDFLight.Controls;

/// <summary>One turn of the summary chat: a heading and the reply as Markdown.</summary>
public sealed record SummaryTurnView(string Heading, string Markdown);
