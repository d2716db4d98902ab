using PDFLight.Viewer;

namespace PDFLight.Classes;

// SKELETON (to be replaced)
internal sealed record ScriptRequest(IReadOnlyList<string> DocumentScripts, IEnumerable<FormFieldState> Fields, string Name, string Script, string Value, bool WillCommit, string Culture);

internal sealed record ScriptResult(bool Failed, string Value, bool Rc, IReadOnlyList<(string Name, string Value)> Writes, IReadOnlyList<(string Name, int Flags, int Display)> Properties, IReadOnlyList<string> Alerts)
{
    public static readonly ScriptResult Failure = new(true, "", false, [], [], []);
}

internal static class ScriptClient
{
    public static Task<ScriptResult> RunAsync(ScriptRequest request) => throw new NotImplementedException();
}
