using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace PDFLight.Classes
{
    /// <summary>
    /// Provides metadata for properties and types used by System.Text.Json.
    /// </summary>
    [JsonSerializable(typeof(List<Signature>))]
    internal sealed partial class SignatureJsonContext : JsonSerializerContext
    {
    }
}
