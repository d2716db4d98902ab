// GeminiStandIn: a local stand-in for Google's Gemini API (v1beta), for development and tests only.
// It answers the calls PDFLight's GeminiClient makes: the model list in pages, streamGenerateContent as
// server-sent events in several chunks, and errors in Google's shape (wrong key, unknown model). Its replies
// are computed from each request: sentences of the sent document (its [Page N] markers) with [[p.N]]
// citations, then a line "%%%" and three follow-up questions built from the document's frequent words.
//
// Start: mono GeminiStandIn.exe [--port 8089] [--key standin-key]   (the key also from GEMINI_STANDIN_KEY)
// Then:  PDFLIGHT_GEMINI_URL=http://127.0.0.1:8089/v1beta/ mono PDFLight.exe
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace GeminiStandIn;

public sealed class StandIn : IDisposable
{
    public const string DefaultKey = "standin-key";

    /// <summary>The model list as Google pages it; names without "generateContent", or that are not
    /// text models, are there to be left out by the client.</summary>
    private static readonly (string Name, string[] Methods)[][] ModelPages =
    [
        [("gemini-2.5-pro", ["generateContent", "countTokens"]), ("gemini-2.5-flash", ["generateContent", "countTokens"]),
         ("gemini-flash-latest", ["generateContent", "countTokens"]), ("embedding-001", ["embedContent"])],
        [("gemini-2.5-flash-lite", ["generateContent", "countTokens"]), ("gemini-flash-lite-latest", ["generateContent", "countTokens"]),
         ("gemini-2.5-flash-preview-tts", ["generateContent", "countTokens"]), ("gemma-3-27b-it", ["generateContent", "countTokens"])],
    ];

    private static readonly JsonSerializerOptions Json = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
    private static readonly Regex PageMarker = new(@"\[Page (\d+)\]");
    private readonly HttpListener listener = new();
    private readonly string key;

    private StandIn(int port, string key)
    {
        this.key = key;
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = AcceptAsync();
    }

    /// <summary>Starts answering on 127.0.0.1:<paramref name="port"/>; the API lives under any path prefix, e.g. /v1beta/.</summary>
    public static StandIn Start(int port, string key = DefaultKey) => new(port, key);

    public void Dispose() => listener.Close();

    public static void Main(string[] args)
    {
        string? Arg(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        int port = int.Parse(Arg("--port") ?? "8089");
        string key = Arg("--key") ?? Environment.GetEnvironmentVariable("GEMINI_STANDIN_KEY") ?? DefaultKey;
        using var server = Start(port, key);
        Console.WriteLine($"Gemini stand-in on http://127.0.0.1:{port}/v1beta/ (key \"{key}\"); Ctrl+C ends it.");
        Thread.Sleep(Timeout.Infinite);
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or InvalidOperationException) { return; }
            _ = Task.Run(() => HandleAsync(context));
        }
    }

    private async Task HandleAsync(HttpListenerContext context)
    {
        var (request, response) = (context.Request, context.Response);
        try
        {
            string path = request.Url.AbsolutePath;
            Match call = Regex.Match(path, @"/models/([^/]+):streamGenerateContent$");
            if (request.Headers["x-goog-api-key"] != key)
                await ErrorAsync(response, 400, "API key not valid. Please pass a valid API key.", "INVALID_ARGUMENT", "API_KEY_INVALID");
            else if (request.HttpMethod == "GET" && path.EndsWith("/models", StringComparison.Ordinal))
            {
                int page = request.QueryString["pageToken"] is { } token && token.StartsWith("page", StringComparison.Ordinal) ? int.Parse(token.Substring(4)) : 0;
                var models = ModelPages[Math.Min(page, ModelPages.Length - 1)].Select(m => new { name = "models/" + m.Name, displayName = m.Name, supportedGenerationMethods = m.Methods });
                await WriteAsync(response, 200, new { models, nextPageToken = page + 1 < ModelPages.Length ? "page" + (page + 1) : null });
            }
            else if (request.HttpMethod == "POST" && call.Success)
            {
                string model = Uri.UnescapeDataString(call.Groups[1].Value);
                if (!ModelPages.SelectMany(p => p).Any(m => m.Name == model && m.Methods.Contains("generateContent")))
                    await ErrorAsync(response, 404, $"models/{model} is not found for API version v1beta, or is not supported for generateContent. Call ListModels to see the list of available models and their supported methods.", "NOT_FOUND");
                else
                {
                    string reply;
                    try
                    {
                        using var body = JsonDocument.Parse(request.InputStream);
                        reply = Reply(body.RootElement);
                    }
                    catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException)
                    {
                        await ErrorAsync(response, 400, "Invalid JSON payload received.", "INVALID_ARGUMENT");
                        return;
                    }
                    await StreamAsync(response, reply);
                }
            }
            else
                await ErrorAsync(response, 404, "Method not found.", "NOT_FOUND");
        }
        catch (Exception e) when (e is IOException or HttpListenerException or ObjectDisposedException) { } // the client went away
        finally
        {
            try { response.Close(); }
            catch (Exception e) when (e is IOException or HttpListenerException or ObjectDisposedException) { }
        }
    }

    private static Task ErrorAsync(HttpListenerResponse response, int code, string message, string status, string? reason = null)
        => WriteAsync(response, code, new
        {
            error = new
            {
                code, message, status,
                details = reason == null ? null : new[] { new Dictionary<string, string> { ["@type"] = "type.googleapis.com/google.rpc.ErrorInfo", ["reason"] = reason, ["domain"] = "googleapis.com" } },
            },
        });

    private static async Task WriteAsync(HttpListenerResponse response, int code, object body)
    {
        byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(body, Json);
        response.StatusCode = code;
        response.ContentType = "application/json; charset=UTF-8";
        response.ContentLength64 = bytes.Length;
        await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
    }

    /// <summary>Sends the reply line by line as server-sent events; the last one says STOP.</summary>
    private static async Task StreamAsync(HttpListenerResponse response, string reply)
    {
        response.ContentType = "text/event-stream";
        response.SendChunked = true;
        string[] lines = reply.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            bool last = i == lines.Length - 1;
            var chunk = new { candidates = new[] { new { content = new { parts = new[] { new { text = last ? lines[i] : lines[i] + "\n" } }, role = "model" }, finishReason = last ? "STOP" : null, index = 0 } } };
            byte[] bytes = Encoding.UTF8.GetBytes("data: " + JsonSerializer.Serialize(chunk, Json) + "\n\n");
            await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            await response.OutputStream.FlushAsync();
            await Task.Delay(60);
        }
    }

    /// <summary>The reply to one request: a summary of the document, or the answer to the last question.</summary>
    private static string Reply(JsonElement body)
    {
        static string Text(JsonElement content) => string.Concat(content.GetProperty("parts").EnumerateArray()
            .Select(p => p.TryGetProperty("text", out var t) ? t.GetString() : null));
        bool english = body.TryGetProperty("systemInstruction", out var system) && Text(system).Contains("in English");
        var users = body.GetProperty("contents").EnumerateArray()
            .Where(c => !c.TryGetProperty("role", out var role) || role.GetString() != "model").Select(Text).ToList();
        string document = users.FirstOrDefault(u => PageMarker.IsMatch(u)) ?? string.Empty;
        var sentences = Sentences(document);

        // A question: a later user turn, or a single turn whose words before the document are a question
        // (a "?" at the end, or too short to be one of the app's instructions).
        string ask = users.Count > 1 ? users[users.Count - 1] : PageMarker.Split(users[users.Count - 1])[0].Trim();
        var text = new StringBuilder();
        if (users.Count > 1 || ask.EndsWith("?", StringComparison.Ordinal) || Words(ask).Count() < 12)
        {
            // The sentences sharing the most words with the question, rarer words counting more.
            var asked = Words(ask).Select(w => w.ToLowerInvariant()).Where(w => w.Length > 2).ToHashSet();
            var inSentences = sentences.Select(s => Words(s.Text).Select(w => w.ToLowerInvariant()).ToHashSet()).ToList();
            var best = sentences.Select((s, i) => (s, score: inSentences[i].Where(asked.Contains).Sum(w => 1.0 / inSentences.Count(ws => ws.Contains(w)))))
                .Where(x => x.score > 0).OrderByDescending(x => x.score).ToList();
            best = best.Where(x => x.score >= best[0].score / 2).Take(3).ToList(); // the close runners-up only
            text.AppendLine(best.Count == 0 ? english ? "The document does not say." : "Dazu steht nichts im Dokument." : english ? "The document says:" : "Dazu steht im Dokument:");
            foreach (var (s, _) in best)
                text.AppendLine($"- {s.Text} [[p.{s.Page}]]");
        }
        else if (sentences.Count == 0)
            text.AppendLine(english ? "The text appears to be empty." : "Der Text scheint leer zu sein.");
        else
        {
            // Each page's first sentence and its longest other one.
            text.AppendLine(english ? "## Overview" : "## Überblick");
            foreach (var page in sentences.GroupBy(s => s.Page).Take(8))
                foreach (var s in page.Take(1).Concat(page.Skip(1).OrderByDescending(s => s.Text.Length).Take(1)))
                    text.AppendLine($"- {s.Text} [[p.{s.Page}]]");
        }

        // Follow-ups about the document's most frequent longer words not asked about yet, capitalised ones (names, nouns) first.
        text.Append("%%%");
        string[] templates = english
            ? ["What does the document say about “{0}”?", "Which pages deal with “{0}”?", "What role does “{0}” play?"]
            : ["Was sagt das Dokument über „{0}“?", "Auf welchen Seiten geht es um „{0}“?", "Welche Rolle spielt „{0}“?"];
        var askedBefore = users.Skip(1).SelectMany(Words).Select(w => w.ToLowerInvariant()).ToHashSet();
        var frequent = sentences.SelectMany(s => Words(s.Text)).Where(w => w.Length > 4).GroupBy(w => w.ToLowerInvariant()).Where(g => !askedBefore.Contains(g.Key))
            .OrderByDescending(g => g.Any(w => char.IsUpper(w[0]))).ThenByDescending(g => g.Count()).ThenByDescending(g => g.Key.Length)
            .Take(3).Select(g => g.First()).ToList();
        for (int i = 0; i < frequent.Count; i++)
            text.Append('\n').AppendFormat(templates[i], frequent[i]);
        return text.ToString();
    }

    /// <summary>The document's sentences of three words or more, each with its page.</summary>
    private static List<(int Page, string Text)> Sentences(string document)
    {
        var list = new List<(int Page, string Text)>();
        var marks = PageMarker.Matches(document).Cast<Match>().ToList();
        for (int i = 0; i < marks.Count; i++)
        {
            int start = marks[i].Index + marks[i].Length, end = i + 1 < marks.Count ? marks[i + 1].Index : document.Length;
            string text = Regex.Replace(document.Substring(start, end - start), @"\s+", " ").Trim();
            foreach (string sentence in Regex.Split(text, @"(?<=(?<!\b\d{1,2})[.!?])\s+"))
                if (Words(sentence).Count() >= 3)
                    list.Add((int.Parse(marks[i].Groups[1].Value), sentence));
        }
        return list;
    }

    private static IEnumerable<string> Words(string text)
        => Regex.Matches(text, @"\p{L}[\p{L}\p{N}-]*").Cast<Match>().Select(m => m.Value);
}
