using System.Text.Json;
using System.Text.Json.Serialization;

namespace PDFLight.Classes;

[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(AppSettings))]
internal sealed partial class AppSettingsJsonContext : JsonSerializerContext;
