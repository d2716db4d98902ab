/*
 * An exception for failed Gemini requests that carries a GeminiFailure kind, so callers can branch
 * on the sort of failure rather than on the message text.
 */
using System.Net.Http.Headers;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace PDFLight.Classes;

internal enum GeminiFailure
{
    Other,
    QuotaExceeded,
    Overloaded,
    ModelNotFound,
    Unavailable,
    MissingKey,
    InvalidKey,
    UnreadablePdf,
    InvalidRequest,
    Timeout,
}

internal sealed class GeminiException : Exception
{
    public GeminiException(string message, Exception? inner = null,
        GeminiFailure kind = GeminiFailure.Other) : base(message, inner) => Kind = kind;

    /// <summary>
    /// Set once by the constructor; it is Other when the thrower names no kind, and then
    /// OtherModelMayHelp is false.
    /// </summary>
    public GeminiFailure Kind { get; }

    /// <summary>Bei diesen Fehlern ist der andere Dienst eine Hilfe; die übrigen ändert er nicht.</summary>
    public bool OtherModelMayHelp =>
        Kind is GeminiFailure.QuotaExceeded or GeminiFailure.Overloaded
            or GeminiFailure.ModelNotFound or GeminiFailure.Unavailable;
}
