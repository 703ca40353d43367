using System.Text.Json.Serialization;

namespace App.Serialization;

[JsonSourceGenerationOptions(WriteIndented = false, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(LicensePayload))]
internal sealed partial class AppJsonContext : JsonSerializerContext;
