/*
 * Builds the model's system prompt for answering about a PDF's text, splits its replies into an
 * answer and follow-up questions, and keeps a fixed list of named summary instructions.
 * SystemInstruction asks the model to end with a line holding only FollowUpMarker, followed by
 * three questions. Split searches for that same line, so the prompt wording and the parser must
 * agree on the marker.
 */
using System.Text.RegularExpressions;

namespace PDFLight.Controls;

/// <summary>
/// Predefined summary variants, plus the prompt construction and response parsing for the model.
/// </summary>
internal static partial class SummaryPresets
{
    /// <summary>Line the model writes before its suggested follow-up questions.</summary>
    public const string FollowUpMarker = "%%%";

    /// <summary>
    /// System instruction for the model; the language code picks the answer language and the form of address.
    /// </summary>
    public static string SystemInstruction(string languageCode)
    {
        // Any code other than "en", "fr" or "es", including null, falls back to German.
        var language = languageCode switch { "en" => "English", "fr" => "French", "es" => "Spanish", _ => "German" };
        // English adds no address sentence; the other variants start with a space so they join
        // right after the preceding period.
        var address = languageCode switch
        {
            "en" => string.Empty,
            "fr" => " Address the reader informally (tu).",
            "es" => " Address the reader informally (t\u00FA).",
            _ => " Address the reader informally (du)."
        };

        return
            $"You help the reader with the text of a PDF document: you summarize it or answer questions about it. Always answer in {language}, even if the document is in another language.{address} " +
            "Format the answer in simple Markdown: headings start with '## ', bullet points with '- ', use **bold** sparingly; no tables, no code blocks, no links. " +
            "Use only information from the document; do not add outside knowledge and do not invent details. If the document does not answer a question, say so. If the text appears incomplete or garbled, say so briefly. " +
            "The document text contains page markers like [Page 3]. Where it helps the reader, cite pages exactly in the form [[p.3]] or [[p.3-5]] and never in any other form. " +
            $"After the answer, write a line containing only {FollowUpMarker}, followed by exactly three short follow-up questions the reader might ask next about this document, one per line, in {language}, without numbering or bullets.";
    }

    /// <summary>Splits the raw model response into the rendered answer and up to three follow-up questions.</summary>
    public static (string Answer, List<string> FollowUps) Split(string response)
    {
        var lines = response.Replace("\r\n", "\n").Split('\n');
        // The last marker line wins, so an earlier "%%%" inside the answer does not cut it short;
        // Trim lets a trailing space or "\r" still match.
        var marker = Array.FindLastIndex(lines, l => l.Trim() == FollowUpMarker);
        // Without a marker, the whole trimmed response is the answer and the follow-up list is
        // empty.
        if (marker < 0) return (response.Trim(), new List<string>());

        // Bullet signs are stripped first, then numbering, so "- 2) What is due?" becomes "What is
        // due?"; empty lines and lines over 200 characters are dropped before the first three are
        // taken.
        var followUps = lines.Skip(marker + 1)
            .Select(l => l.Trim().TrimStart('-', '*', '•', ' ').Trim())
            .Select(l => NumberPrefixRegex().Replace(l, string.Empty))
            .Where(l => l.Length > 0 && l.Length <= 200).Take(3).ToList();
        // The marker line itself is excluded, and the answer is rejoined with "\n" only.
        return (string.Join('\n', lines.Take(marker)).Trim(), followUps);
    }

    /// <summary>
    /// Only one or two leading digits count as numbering, so "12. Why?" becomes "Why?" while "123.
    /// Why?" stays unchanged.
    /// </summary>
    [GeneratedRegex(@"^\d{1,2}[.)]\s*")]
    private static partial Regex NumberPrefixRegex();

    public sealed record Preset(string Name, string Instruction);

    /// <summary>Predefined summary variants, each with the instruction sent to the model.</summary>
    public static readonly Preset[] All =
    [
        new("Zusammenfassung", "Write a structured summary of the document: one short overview paragraph, then the main points grouped under a few short headings, with bullet points."),
        new("Kurzfassung", "Summarize the document in at most five sentences as one paragraph, without headings or bullet points."),
        new("Zahlen, Daten, Fristen", "List the important figures, amounts, dates, deadlines, names and obligations in the document as bullet points, grouped under short headings. Quote numbers exactly as they appear."),
        new("Einfach erklärt", "Explain the content of the document in plain, simple language for a non-expert reader. Briefly explain technical terms. Use short paragraphs and a few bullet points.")
    ];
}
