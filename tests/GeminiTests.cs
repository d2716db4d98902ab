/*
 * Tests GeminiClient against a local HTTP server from StandIn, which takes only the key test-key.
 * The tests cover key checks, the model list and preferred model, a streamed summary with page
 * citations and a follow-up turn, and the fallback when a model is unknown. The fixture starts the
 * server once for the class and points GeminiClient at it through an environment variable.
 */
using System.Net;
using System.Net.Sockets;
using GeminiStandIn;
using PDFLight.Classes;
using PDFLight.Controls;
using Xunit;

namespace PDFLight.Tests;

/// <summary>Starts the Gemini stand-in on a free port and points GeminiClient at it before its first use
/// (GeminiClient reads PDFLIGHT_GEMINI_URL once).</summary>
public sealed class GeminiStandInFixture : IDisposable
{
    public const string Key = "test-key";
    private readonly StandIn server;

    public GeminiStandInFixture()
    {
        // Binding to port 0 lets the system pick a free loopback port, which is read and then
        // released so StandIn.Start can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = StandIn.Start(port, Key);
        Environment.SetEnvironmentVariable("PDFLIGHT_GEMINI_URL", $"http://127.0.0.1:{port}/v1beta/");
    }

    /// <summary>
    /// Stops the server once the tests of the class are done.
    /// </summary>
    public void Dispose() => server.Dispose();
}

public class GeminiTests : IClassFixture<GeminiStandInFixture>
{
    private const string Key = GeminiStandInFixture.Key;

    /// <summary>
    /// Three pages marked [Page n], so the reply can cite them as [[p.n]].
    /// </summary>
    private const string Document = "[Page 1]\nDer Mietvertrag beginnt am 1. März 2025. Die Wohnung liegt in Berlin und hat drei Zimmer."
        + "\n\n[Page 2]\nDie Miete beträgt 900 Euro im Monat. Die Kaution beträgt drei Monatsmieten und ist vor dem Einzug zu zahlen."
        + "\n\n[Page 3]\nDer Mietvertrag kann mit einer Frist von drei Monaten gekündigt werden.";

    [Fact]
    public async Task WrongKeyIsRefusedWithTheKeyMessage()
    {
        var ex = await Assert.ThrowsAsync<GeminiException>(() => GeminiClient.CheckKeyAsync("wrong-key"));
        Assert.Equal(Lng.T("Der API-Schlüssel ist ungültig."), ex.Message);
    }

    [Fact]
    public async Task RightKeyListsTheTextModelsOfEveryPage()
    {
        // Page 1 and page 2 of the list; embedding, speech and non-Gemini models left out; "-latest" first.
        Assert.Equal(["gemini-flash-lite-latest", "gemini-flash-latest", "gemini-2.5-pro", "gemini-2.5-flash-lite", "gemini-2.5-flash"],
            await GeminiClient.CheckKeyAsync(Key));
        // The preferred model is the first one in the list.
        Assert.Equal("gemini-flash-lite-latest", await GeminiClient.PreferredModelAsync(Key, default));
    }

    [Fact]
    public async Task SummaryStreamsWithPageCitationsThenAQuestionIsAnswered()
    {
        string system = SummaryPresets.SystemInstruction("de");
        string request = SummaryPresets.All[0].Instruction + "\n\n" + Document;
        var partials = new List<string>();
        // The history is a list of (from the user, text) pairs; partials.Add receives text while
        // it streams.
        string reply = await GeminiClient.GenerateAsync(Key, "gemini-2.5-flash", system, [(true, request)], partials.Add, default);

        Assert.NotEmpty(partials);
        Assert.True(partials[0].Length < reply.Length); // streamed in pieces
        (string answer, List<string> followUps) = SummaryPresets.Split(reply);
        Assert.All(new[] { "[[p.1]]", "[[p.2]]", "[[p.3]]" }, citation => Assert.Contains(citation, answer));
        Assert.Equal(3, followUps.Count);

        // The second call replays the first request and then the answer as the model's turn before
        // the new question, with no streaming callback.
        string second = await GeminiClient.GenerateAsync(Key, "gemini-2.5-flash", system,
            [(true, request), (false, answer), (true, "Wie hoch ist die Kaution?")], null, default);
        Assert.Contains("Die Kaution beträgt drei Monatsmieten und ist vor dem Einzug zu zahlen. [[p.2]]", SummaryPresets.Split(second).Answer);
    }

    [Fact]
    public async Task UnknownModelFailsSoThatAListedModelTakesOver()
    {
        // A model the server does not list fails with ModelNotFound and marks that another model
        // may help; FallbackModelAsync then picks one that is listed.
        var ex = await Assert.ThrowsAsync<GeminiException>(() => GeminiClient.GenerateAsync(Key, "gemma4:26b", "", [(true, Document)], null, default));
        Assert.Equal(GeminiFailure.ModelNotFound, ex.Kind);
        Assert.True(ex.OtherModelMayHelp);
        string? other = await GeminiClient.FallbackModelAsync(Key, "gemma4:26b", default);
        Assert.Contains(other, await GeminiClient.CheckKeyAsync(Key));
    }
}
