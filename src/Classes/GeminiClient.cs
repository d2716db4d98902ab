using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

#nullable enable
namespace PDFLight.Classes;

/// <summary>
/// Talks to Google's Gemini API – for the text and OCR correction.
///
/// The user chooses the model; this class only has to keep it alive: it lists the
/// models the user's API key can use and falls back to a live one when the chosen
/// one has been retired.
/// </summary>
internal static partial class GeminiClient
{
    /// <summary>
    /// The model this app falls back to when neither its settings nor Google's
    /// model list provide anything better. Listed in <see cref="RetiredDefaults"/> as well.
    /// </summary>
    public const string DefaultModel = "gemini-flash-latest";

    public const string TermsUrl = "https://ai.google.dev/gemini-api/terms";
    public const string KeyUrl = "https://aistudio.google.com/app/apikey";

    /// <summary>Google's address, or the one the environment variable PDFLIGHT_GEMINI_URL names.</summary>
    private static readonly string BaseUrl = Environment.GetEnvironmentVariable("PDFLIGHT_GEMINI_URL") is { Length: > 0 } url
        ? url.TrimEnd('/') + "/" : "https://generativelanguage.googleapis.com/v1beta/";

    /// <summary>
    /// The model a freshly entered key should have, according to Google's model list.
    /// Fails the same way the key check does.
    /// </summary>
    public static async Task<string?> PreferredModelAsync(string key, CancellationToken cancel)
        => ChoosePreferred(await CheckKeyAsync(key, cancel));

    internal static string? ChoosePreferred(IReadOnlyList<string> models)
        => models.FirstOrDefault(m => IsLite(m) && m.EndsWith("-latest", StringComparison.Ordinal))
           ?? models.FirstOrDefault(m => IsLite(m) && !IsPreview(m))
           ?? models.FirstOrDefault(m => m == DefaultModel)
           ?? models.FirstOrDefault(m => m.Contains("flash", StringComparison.OrdinalIgnoreCase) && !IsPreview(m))
           ?? DefaultModel;

    private static bool IsLite(string model)
        => model.Contains("flash-lite", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Versions whose qualifier marks them as still in testing: Google retires
    /// these early and often, so they are a last resort behind the regular
    /// releases – never a default.
    /// </summary>
    private static bool IsPreview(string model)
        => model.Contains("preview", StringComparison.OrdinalIgnoreCase)
           || model.Contains("exp", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Checks the key with Google's model list and reports which models it can use.
    /// A rejected key or a rejected request throws with Google's own wording, so it
    /// can be shown in a message box instead of failing silently.
    /// </summary>
    public static async Task<List<string>> CheckKeyAsync(string key, CancellationToken cancel = default)
    {
        var models = new List<string>();
        string? pageToken = null;
        for (int p = 0; p < 5; p++)
        {
            var url = BaseUrl + "models?pageSize=1000"
                              + (pageToken != null ? "&pageToken=" + Uri.EscapeDataString(pageToken) : string.Empty);
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            AddKey(request, key);
            using var doc = await SendAsync(request, cancel);
            var root = doc.RootElement;
            if (root.TryGetProperty("models", out var list) && list.ValueKind == JsonValueKind.Array)
            {
                foreach (var m in list.EnumerateArray())
                {
                    if (m.ValueKind != JsonValueKind.Object || !m.TryGetProperty("name", out var nameEl))
                        continue;
                    var name = nameEl.GetString();
                    if (name == null)
                        continue;
                    var methods = m.TryGetProperty("supportedGenerationMethods", out var ms) && ms.ValueKind == JsonValueKind.Array
                        ? ms.EnumerateArray().Select(e => e.GetString()).ToList()
                        : new List<string?>();
                    name = name.StartsWith("models/", StringComparison.Ordinal) ? name["models/".Length..] : name;
                    if (methods.Contains("generateContent") && IsTextModel(name))
                        models.Add(name);
                }
            }
            pageToken = root.TryGetProperty("nextPageToken", out var t) ? t.GetString() : null;
            if (string.IsNullOrEmpty(pageToken))
                break;
        }
        // "-latest" aliases come first, then the other names, newest first.
        return models.Distinct().OrderBy(n => !n.EndsWith("-latest", StringComparison.Ordinal) ? 1 : 0).ThenByDescending(n => n, StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// A model this app can live with when the one that was in use has been retired.
    /// A plain "-lite" flash version is preferred – the preview variants go away
    /// early and often. Null when the key does not offer any of them; the caller
    /// then falls back to <see cref="DefaultModel"/>.
    /// </summary>
    public static async Task<string?> FallbackModelAsync(string key, string? failed, CancellationToken cancel)
        => ChooseFallback(await CheckKeyAsync(key, cancel), failed);

    internal static string? ChooseFallback(IEnumerable<string> available, string? failed)
    {
        var usable = available.Where(m => !string.Equals(m, failed, StringComparison.OrdinalIgnoreCase)).ToList();
        return usable.FirstOrDefault(m => IsLite(m) && m.EndsWith("-latest", StringComparison.Ordinal))
               ?? usable.FirstOrDefault(m => IsLite(m) && !IsPreview(m))
               ?? usable.FirstOrDefault(m => m.Contains("flash", StringComparison.OrdinalIgnoreCase) && !IsPreview(m));
    }

    private static void AddKey(HttpRequestMessage request, string key)
    {
        key = key.Trim();
        if (key.Length == 0 || key.Any(c => c < '!' || c > '~'))
            throw new GeminiException(Lng.T("Der API-Schlüssel ist ungültig."), null, GeminiFailure.Other);
        request.Headers.Add("x-goog-api-key", key);
    }

    private static bool IsTextModel(string name)
    {
        if (!name.StartsWith("gemini", StringComparison.OrdinalIgnoreCase))
            return false;
        // Variants that do not take a text prompt and answer with text
        return !NonTextModelMarkers.Any(part => name.Contains(part, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Key words marking variants that do not do what this app asks of a model –
    /// an answer instead of a cleaned-up text, no prompt in at all. Names
    /// containing one are left out of the list and never used as a fallback.
    /// </summary>
    internal static readonly string[] NonTextModelMarkers =
    {
        "tts", "image", "live", "embedding", "audio", "transcribe",
        "omni", "banana", "robotics", "computer-use", "aqa"
    };

    /// <summary>
    /// Models that earlier versions of the app used as defaults, among them
    /// <see cref="DefaultModel"/>.
    /// </summary>
    public static readonly string[] RetiredDefaults = { "gemini-2.5-flash", "gemini-2.5-pro", DefaultModel };

    /// <summary>The client for plain requests such as the model list.</summary>
    /// <remarks>
    /// Plain requests get this timeout. Streaming calls use their own
    /// shorter timeout: on unstable connections the default of 3 mins makes it appear
    /// the app has frozen. <see cref="FirstChunkTimeout"/> and <see cref="NextChunkTimeout"/>
    /// </remarks>
    private static readonly Lazy<HttpClient> http = new(() => new HttpClient { Timeout = TimeSpan.FromMinutes(3) });

    /// <summary>
    /// How long to give Google to produce the first text once the request has
    /// been accepted. Thinking models spend part of that time thinking, which
    /// is why this should not be under 30 seconds. Mutable for the test which expects the call to fail due to delayed first chunk.
    /// </summary>
    internal static TimeSpan FirstChunkTimeout { get; set; } = TimeSpan.FromMinutes(2);

    /// <summary>How long the stream may pause between two chunks once it has produced text. Mutable for the test which expects the call to fail due to delayed later chunk.</summary>
    internal static TimeSpan NextChunkTimeout { get; set; } = TimeSpan.FromMinutes(1);

    /// <summary>Progress is reported at most once per this interval.</summary>
    private static readonly TimeSpan ProgressInterval = TimeSpan.FromMilliseconds(400);

    /// <summary>
    /// A separate client for the streaming request, kept apart from <see cref="http"/>.
    /// It has no timeout of its own: the bounds are measured in the stream itself.
    /// </summary>
    private static readonly Lazy<HttpClient> streamHttp = new(() => new HttpClient(TestHandler ?? new HttpClientHandler()) { Timeout = System.Threading.Timeout.InfiniteTimeSpan });

    /// <summary>For tests: the stream client then uses the given message handler instead of the network. Read once, when the stream client is first created.</summary>
    internal static HttpMessageHandler? TestHandler { get; set; }

    /// <summary>
    /// Asks the model for a reply, emitting progress every time it has produced new text, at most once per <see cref="ProgressInterval"/>.
    /// </summary>
    public static async Task<string> GenerateAsync(string key, string model, string systemInstruction,
        IReadOnlyList<(bool isUser, string text)> contents, Action<string>? progress, CancellationToken cancel)
    {
        var name = string.IsNullOrWhiteSpace(model) ? DefaultModel : model.Trim();
        if (name.StartsWith("models/", StringComparison.Ordinal))
            name = name["models/".Length..];

        // Every request is streamed so progress can be shown while the answer arrives.
        // An overloaded model is tried again twice; a model that does not take the thinking setting is asked again without it.
        bool lowThinking = !IsLite(name);
        byte[] body = BuildBody(lowThinking);

        for (int attempt = 0; ; attempt++)
        {
            using var request = new HttpRequestMessage(
                HttpMethod.Post,
                BaseUrl + "models/" + Uri.EscapeDataString(name) + ":streamGenerateContent?alt=sse");
            AddKey(request, key);
            request.Content = new ByteArrayContent(body);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                return await StreamAsync(request, progress, cancel);
            }
            catch (GeminiException e) when (e.Kind == GeminiFailure.Overloaded && attempt < 2)
            {
                await Task.Delay(attempt == 0 ? 2_000 : 5_000, cancel);
            }
            catch (GeminiException e) when (e.Kind == GeminiFailure.InvalidRequest && lowThinking)
            {
                body = BuildBody(lowThinking: false);
                lowThinking = false;
            }
        }

        // Creates the JSON body to send to Google
        byte[] BuildBody(bool lowThinking)
        {
            using var buffer = new MemoryStream();
            using (var json = new Utf8JsonWriter(buffer))
            {
                json.WriteStartObject();
                json.WriteStartObject("systemInstruction");
                WriteTextParts(json, systemInstruction);
                json.WriteEndObject();

                json.WriteStartArray("contents");
                foreach (var (isUser, text) in contents)
                {
                    json.WriteStartObject();
                    json.WriteString("role", isUser ? "user" : "model");
                    WriteTextParts(json, text);
                    json.WriteEndObject();
                }
                json.WriteEndArray();

                // Models which are not "thinking models" do not accept these settings – hence the fallback in GenerateAsync.
                if (lowThinking)
                {
                    json.WriteStartObject("generationConfig");
                    json.WriteStartObject("thinkingConfig");
                    json.WriteString("thinkingLevel", "low");
                    json.WriteEndObject();
                    json.WriteEndObject();
                }

                json.WriteEndObject();
            }
            return buffer.ToArray();
        }
    }

    /// <summary>Writes a "parts" array holding a single text part.</summary>
    internal static void WriteTextParts(Utf8JsonWriter json, string text)
    {
        json.WriteStartArray("parts");
        json.WriteStartObject();
        json.WriteString("text", text);
        json.WriteEndObject();
        json.WriteEndArray();
    }

    /// <summary>
    /// Sends the request and reads Google's answer piece by piece: the stream is
    /// delivered as server-sent events, each carrying the next piece of the reply.
    /// </summary>
    private static async Task<string> StreamAsync(
        HttpRequestMessage request, Action<string>? progress, CancellationToken cancel)
    {
        // Two independent bounds: up to FirstChunkTimeout for the answer to begin and up to
        // NextChunkTimeout between each subsequent piece, so a stalled stream does not make the app appear frozen.
        using var idle = CancellationTokenSource.CreateLinkedTokenSource(cancel);
        idle.CancelAfter(FirstChunkTimeout);
        HttpResponseMessage response;
        try
        {
            response = await streamHttp.Value.SendAsync(
                request, HttpCompletionOption.ResponseHeadersRead, idle.Token);
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            throw;
        }
        catch (OperationCanceledException e)
        {
            throw ToTimeoutException(e);
        }
        catch (HttpRequestException e)
        {
            throw new GeminiException(Lng.T("Keine Verbindung zu Google – bist du mit dem Internet verbunden?"), e, GeminiFailure.Other);
        }

        using (response)
        {
            if (!response.IsSuccessStatusCode)
            {
                // The error of a streamed request comes back as one plain JSON object
                byte[] bytes;
                try { bytes = await response.Content.ReadAsByteArrayAsync(idle.Token); }
                catch (OperationCanceledException) when (!cancel.IsCancellationRequested) { bytes = Array.Empty<byte>(); }
                JsonDocument? document = null;
                try { document = JsonDocument.Parse(bytes); } catch (JsonException) { }
                var error = ReadError(document);
                document?.Dispose();
                throw new GeminiException(ErrorText(response.StatusCode, error), null,
                    Classify(response.StatusCode, error));
            }

            var result = new StringBuilder();
            string? finish = null;
            // Progress reports are about text shown to the user, hence they are throttled. Google sends chunks quicker than they need to be shown.
            var reported = Stopwatch.StartNew();
            bool reportedOnce = false;
            try
            {
                using Stream stream = await response.Content.ReadAsStreamAsync(idle.Token);
                using var reader = new StreamReader(stream, Encoding.UTF8);
                while (await reader.ReadLineAsync(idle.Token) is { } line)
                {
                    if (!line.StartsWith("data:", StringComparison.Ordinal))
                        continue;
                    JsonDocument doc;
                    try { doc = JsonDocument.Parse(line.AsMemory(5)); }
                    catch (JsonException) { continue; } // an event without data to show
                    using (doc)
                    {
                        var root = doc.RootElement;
                        // A failed request arrives as an event of its own, after the answer already started
                        if (root.TryGetProperty("error", out var err) && err.ValueKind == JsonValueKind.Object)
                        {
                            var code = err.TryGetProperty("code", out var c) && c.TryGetInt32(out var n) ? (HttpStatusCode)n : HttpStatusCode.InternalServerError;
                            var error = ReadError(doc);
                            throw new GeminiException(ErrorText(code, error), null, Classify(code, error));
                        }
                        // The prompt itself was blocked
                        if (root.TryGetProperty("promptFeedback", out var feedback) && feedback.TryGetProperty("blockReason", out var blockReason))
                            throw new GeminiException(string.Format(Lng.T("Google hat die Anfrage abgelehnt ({0})."), blockReason.GetString()), null, GeminiFailure.Other);

                        int before = result.Length;
                        finish = AppendText(root, result) ?? finish;
                        // Only report when there is new text, and no more often than once per ProgressInterval
                        if (result.Length > before && progress != null
                            && (!reportedOnce || reported.Elapsed >= ProgressInterval))
                        {
                            progress(result.ToString());
                            reportedOnce = true;
                            reported.Restart();
                        }
                    }
                    // Patience now depends on whether anything has been produced at all
                    idle.CancelAfter(result.Length > 0 ? NextChunkTimeout : FirstChunkTimeout);
                }
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested)
            {
                throw;
            }
            catch (OperationCanceledException e)
            {
                throw ToTimeoutException(e);
            }
            catch (IOException e)
            {
                throw new GeminiException(Lng.T("Keine Verbindung zu Google – bist du mit dem Internet verbunden?"), e, GeminiFailure.Other);
            }

            if (result.Length == 0)
            {
                var why = finish == null || finish == "STOP"
                    ? Lng.T("Google hat keine Antwort geliefert.")
                    : string.Format(Lng.T("Google hat keine Antwort geliefert ({0})."), finish);
                throw new GeminiException(why, null, GeminiFailure.Other);
            }
            return result.ToString();
        }
    }

    /// <summary>The failure reported when Google did not answer in time.</summary>
    internal static GeminiException ToTimeoutException(Exception inner)
        => new GeminiException(Lng.T("Google hat nicht rechtzeitig geantwortet."), inner, GeminiFailure.Timeout);

    /// <summary>Adds the model's text for one event to the reply and remembers how the answer ended.</summary>
    private static string? AppendText(JsonElement root, StringBuilder result)
    {
        if (!root.TryGetProperty("candidates", out var candidates) || candidates.ValueKind != JsonValueKind.Array || candidates.GetArrayLength() == 0)
            return null;
        var first = candidates[0];
        if (first.TryGetProperty("content", out var content) && content.ValueKind == JsonValueKind.Object
            && content.TryGetProperty("parts", out var parts) && parts.ValueKind == JsonValueKind.Array)
        {
            foreach (var part in parts.EnumerateArray())
            {
                // "thought" parts are the model talking to itself in a thinking model – not part of the answer
                if (part.TryGetProperty("thought", out var thought) && thought.ValueKind == JsonValueKind.True)
                    continue;
                if (part.TryGetProperty("text", out var text) && text.ValueKind == JsonValueKind.String)
                    result.Append(text.GetString());
            }
        }
        return first.TryGetProperty("finishReason", out var finishReason) && finishReason.ValueKind == JsonValueKind.String ? finishReason.GetString() : null;
    }

    private static async Task<JsonDocument> SendAsync(HttpRequestMessage request, CancellationToken cancel)
    {
        HttpResponseMessage response;
        try
        {
            response = await http.Value.SendAsync(request, cancel);
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            throw;
        }
        catch (TaskCanceledException e)
        {
            throw new GeminiException(Lng.T("Google hat nicht rechtzeitig geantwortet."), e, GeminiFailure.Other);
        }
        catch (HttpRequestException e)
        {
            throw new GeminiException(Lng.T("Keine Verbindung zu Google – bist du mit dem Internet verbunden?"), e, GeminiFailure.Other);
        }
        using (response)
        {
            byte[] bytes = await response.Content.ReadAsByteArrayAsync(cancel);
            JsonDocument? document = null;
            try { document = JsonDocument.Parse(bytes); }
            catch (JsonException) { }
            if (response.IsSuccessStatusCode && document != null)
                return document;
            var error = ReadError(document);
            document?.Dispose();
            throw new GeminiException(ErrorText(response.StatusCode, error), null,
                Classify(response.StatusCode, error));
        }
    }

    /// <summary>One failed request as Google describes it.</summary>
    internal sealed record ErrorInfo(
        string? Status,
        string? Reason,
        string? Message,
        string? QuotaId,
        string? QuotaMetric,
        string? QuotaValue,
        string? Model,
        double? RetrySeconds);

    /// <summary>
    /// The interesting parts of a failed request. Google sends them twice over –
    /// structured in <c>error.details</c> and again in plain language in
    /// <c>error.message</c>; where both say the same thing, they are taken from
    /// the structured part alone.
    /// </summary>
    internal static ErrorInfo ReadError(JsonDocument? document)
    {
        if (document == null || !document.RootElement.TryGetProperty("error", out var error) || error.ValueKind != JsonValueKind.Object)
            return new ErrorInfo(null, null, null, null, null, null, null, null);

        string? reason = null, quotaId = null, quotaMetric = null, quotaValue = null, model = null;
        double? retrySeconds = null;
        if (error.TryGetProperty("details", out var details) && details.ValueKind == JsonValueKind.Array)
        {
            foreach (var detail in details.EnumerateArray())
            {
                if (detail.ValueKind != JsonValueKind.Object)
                    continue;
                reason ??= GetStringProperty(detail, "reason");
                if (detail.TryGetProperty("violations", out var violations) && violations.ValueKind == JsonValueKind.Array && violations.GetArrayLength() > 0
                    && violations[0].ValueKind == JsonValueKind.Object)
                {
                    var v = violations[0];
                    (quotaId, quotaMetric, quotaValue) = (GetStringProperty(v, "quotaId"), GetStringProperty(v, "quotaMetric"), GetStringProperty(v, "quotaValue"));
                    if (v.TryGetProperty("quotaDimensions", out var dims) && dims.ValueKind == JsonValueKind.Object)
                        model = GetStringProperty(dims, "model");
                }
                var retry = GetStringProperty(detail, "retryDelay");
                if (retry != null && double.TryParse(retry.TrimEnd('s'), NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                    retrySeconds = seconds;
            }
        }

        // The plain-language message fills in what the details left out.
        if (GetStringProperty(error, "message") is { } message)
        {
            var quotaMatch = MessageQuotaRegex().Match(message);
            if (quotaMatch != null && quotaMatch.Success)
            {
                quotaMetric ??= quotaMatch.Groups["metric"].Value;
                quotaValue ??= quotaMatch.Groups["limit"].Value;
                if (quotaMatch.Groups["model"].Success && model == null)
                    model = quotaMatch.Groups["model"].Value;
            }
            if (retrySeconds == null)
            {
                var retryMatch = MessageRetryRegex().Match(message);
                if (retryMatch != null && retryMatch.Success && double.TryParse(
                        retryMatch.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                    retrySeconds = seconds;
            }
        }

        return new ErrorInfo(GetStringProperty(error, "status"), reason, GetStringProperty(error, "message"),
            quotaId, quotaMetric, quotaValue, model, retrySeconds);
    }

    /// <summary>The named property as a string, or null when it is missing or not a string.</summary>
    internal static string? GetStringProperty(JsonElement element, string name)
        => element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    /// <summary>
    /// When a daily quota starts over, in local time: the next midnight Pacific
    /// time – Google's daily quota runs on the Pacific Time clock.
    /// Null when the system has no Pacific time zone.
    /// </summary>
    internal static DateTime? DailyQuotaReset(DateTimeOffset now)
    {
        try
        {
            var pacific = TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time");
            var moment = TimeZoneInfo.ConvertTime(now, pacific);
            var reset = new DateTime(moment.Year, moment.Month, moment.Day, 0, 0, 0, DateTimeKind.Unspecified).AddDays(1);
            reset =  TimeZoneInfo.ConvertTimeToUtc(reset, pacific);
            return reset.ToLocalTime();
        }
        catch (Exception e) when (e is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            return null;
        }
    }

    /// <summary>What to say when a free quota has run out, built from Google's own notes about it.</summary>
    private static string QuotaText(ErrorInfo error)
    {
        var quotaId = (error.QuotaId ?? string.Empty) + " " + (error.QuotaMetric ?? string.Empty);
        var model = error.Model ?? string.Empty;
        long? limit = long.TryParse(error.QuotaValue,
            NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : null;
        string? wait = error.RetrySeconds is { } seconds
            ? string.Format(Lng.T("Versuche es in {0} Sekunden noch einmal."), Math.Max(1, (int)Math.Ceiling(seconds))) : null;

        if (limit == 0 && model.Length > 0)
            return string.Format(Lng.T("Für {0} gibt es kein kostenloses Kontingent."), model);
        if (quotaId.Contains("PerDay", StringComparison.OrdinalIgnoreCase))
        {
            var text = limit is { } daily
                ? (model.Length > 0
                    ? string.Format(Lng.T("Das kostenlose Tageskontingent für {0} ist aufgebraucht ({1} Anfragen am Tag)."), model, daily)
                    : Lng.T("Das kostenlose Tageskontingent ist aufgebraucht."))
                : Lng.T("Das kostenlose Tageskontingent ist aufgebraucht.");
            // The daily quota starts over at Pacific midnight – Google's daily quota runs on the Pacific Time clock.
            if (DailyQuotaReset(DateTimeOffset.Now) is { } reset)
            {
                var when = reset.ToString("t", CultureInfo.CurrentCulture);
                text += " " + (reset.Date == DateTime.Today
                    ? string.Format(Lng.T("Google gibt es heute um {0} Uhr wieder frei."), when)
                    : string.Format(Lng.T("Google gibt es morgen um {0} Uhr wieder frei."), when));
            }
            return text;
        }
        if (quotaId.Contains("Token", StringComparison.OrdinalIgnoreCase))
        {
            var text = limit is { } tokens
                ? string.Format(Lng.T("Das kostenlose Minutenkontingent ({0} Token) reicht für diesen Text gerade nicht."), tokens.ToString("N0", CultureInfo.CurrentCulture))
                : Lng.T("Das kostenlose Minutenkontingent reicht für diesen Text gerade nicht.");
            return text + " " + (wait ?? Lng.T("Versuche es in einer Minute noch einmal."));
        }
        if (quotaId.Contains("PerMinute", StringComparison.OrdinalIgnoreCase))
            return Lng.T("Zu viele Anfragen in kurzer Zeit.") + " " + (wait ?? Lng.T("Versuche es in einer Minute noch einmal."));
        // Which counter this is is not known – naming one would be a guess.
        var generic = limit is { } count
            ? (model.Length > 0 ? string.Format(Lng.T("Das kostenlose Kontingent für {0} ist erschöpft (Grenze: {1})."), model, count)
                : Lng.T("Das kostenlose Kontingent ist erschöpft."))
            : Lng.T("Das kostenlose Kontingent ist erschöpft.");
        return generic + " " + (wait ?? Lng.T("Versuche es später noch einmal.")) + GoogleWording(error);
    }

    /// <summary>
    /// Google's own plain-language note about the failure, if it sent one,
    /// with whitespace collapsed and cut to 600 characters.
    /// </summary>
    private static string GoogleWording(ErrorInfo error)
    {
        if (string.IsNullOrWhiteSpace(error.Message))
            return string.Empty;
        var text = WhitespaceRegex().Replace(error.Message, " ").Trim();
        return "\n\n" + Lng.T("Google meldet:") + " " + (text.Length > 600 ? text[..600] + "…" : text);
    }

    /// <summary>How to react to a failed request: Google itself names the error, which survives a change of the wording on their end.</summary>
    internal static GeminiFailure Classify(HttpStatusCode code, ErrorInfo error)
    {
        // A billing problem rather than a quota – trying again changes nothing.
        // Checked first because Google may report it as a 429 as well.
        if (code == HttpStatusCode.PaymentRequired || IsBillingProblem(error))
            return GeminiFailure.Other;
        if (code == HttpStatusCode.TooManyRequests || error.Status == "RESOURCE_EXHAUSTED")
            return GeminiFailure.QuotaExceeded;
        if (code == HttpStatusCode.NotFound)
            return GeminiFailure.ModelNotFound;
        // A 400 that is not about the key but mentions thinking: the model does not take the thinking setting.
        if (code == HttpStatusCode.BadRequest && error.Reason is not ("API_KEY_INVALID" or "API_KEY_SERVICE_BLOCKED"))
        {
            if (error.Message?.Contains("thinking", StringComparison.OrdinalIgnoreCase) == true)
                return GeminiFailure.InvalidRequest;
        }
        if ((int)code < 500)
            return GeminiFailure.Other;
        return GeminiFailure.Overloaded;
    }

    /// <summary>Google usually reports a used-up prepaid balance with a code 402 (PAYMENT_REQUIRED), but sometimes with a 429 and this wording.</summary>
    private static bool IsBillingProblem(ErrorInfo error)
        => error.Message?.Contains("prepayment", StringComparison.OrdinalIgnoreCase) == true
           || error.Message?.Contains("credits are depleted", StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>The sentence put in front of the user for a failed request.</summary>
    internal static string ErrorText(HttpStatusCode code, ErrorInfo error)
    {
        // A problem with the key comes first.
        var (status, reason, message) = (error.Status, error.Reason, error.Message);
        if (reason is "API_KEY_INVALID" or "API_KEY_SERVICE_BLOCKED" || code == HttpStatusCode.Unauthorized)
            return Lng.T("Der API-Schlüssel ist ungültig.");
        if (code == HttpStatusCode.PaymentRequired || IsBillingProblem(error))
            return Lng.T("Das Guthaben des Google-Projekts ist aufgebraucht – das Projekt ist mit einem Rechnungskonto verbunden und nutzt nicht das kostenlose Kontingent.")
                + " " + Lng.T("Lade in AI Studio Guthaben auf, oder trenne das Projekt vom Rechnungskonto bzw. nimm einen Schlüssel aus einem Projekt ohne Rechnungskonto (ai.studio/projects).");
        if (code == HttpStatusCode.TooManyRequests || status == "RESOURCE_EXHAUSTED")
            return QuotaText(error);
        if (code == HttpStatusCode.NotFound)
            return Lng.T("Für deinen Schlüssel steht gerade kein passendes Gemini-Modell zur Verfügung.") + GoogleWording(error);
        if (code == HttpStatusCode.Forbidden)
            return Lng.T("Google verweigert den Zugriff mit diesem Schlüssel.");
        if (status == "FAILED_PRECONDITION")
            return Lng.T("Die Gemini API ist in deinem Land kostenlos nicht verfügbar.");
        if ((int)code >= 500)
            return Lng.T("Google ist gerade überlastet – versuche es später noch einmal.") + GoogleWording(error);
        var detail = string.IsNullOrWhiteSpace(message) ? ((int)code).ToString(CultureInfo.InvariantCulture) : message.Trim();
        return string.Format(Lng.T("Die Anfrage ist fehlgeschlagen: {0}"), detail.Length > 300 ? detail[..300] + "…" : detail);
    }

    /// <summary>The quota metric, limit and model named in Google's plain-language message.</summary>
    [GeneratedRegex("metric:\\s*(?<metric>[\\w./-]+)\\s*,\\s*limit:\\s*(?<limit>\\d+)(?:\\s*,\\s*model:\\s*(?<model>[\\w.-]+))?", RegexOptions.IgnoreCase)]
    private static partial Regex MessageQuotaRegex();

    /// <summary>How long to wait according to Google's own message.</summary>
    [GeneratedRegex(@"retry in\s*([\d.]+)\s*s", RegexOptions.IgnoreCase)]
    private static partial Regex MessageRetryRegex();

    /// <summary>Runs of whitespace, collapsed to one space in Google's own words on a failed request.</summary>
    [GeneratedRegex("\\s+")]
    private static partial Regex WhitespaceRegex();
}
