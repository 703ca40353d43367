/*
 * Reads and writes a construction as JSON wrapped in an envelope that carries a schema version.
 * Serialize stamps the lowest version whose checked features appear in the construction.
 * Deserialize rejects malformed JSON, versions below 1 or above SchemaVersion, a missing
 * construction, splits missing a child, and duplicate node ids.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using RalraRa.Core.Catalog;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Covers every rejection by Deserialize; when parsing itself failed, the JsonException is kept as
/// the inner exception.
/// </summary>
public sealed class ConstructionFormatException(string message, Exception inner = null) : Exception(message, inner);

/// <summary>構件與 JSON 文件之間的讀寫;文件帶有 schema 版本。</summary>
public static class ConstructionSerializer
{
    public const int SchemaVersion = 6;
    public const string FileExtension = ".wcad.json";

    /// <summary>
    /// Properties are written in camelCase, and metadata properties are accepted even when they
    /// appear after ordinary properties in an object.
    /// </summary>
    static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
        AllowOutOfOrderMetadataProperties = true,
        // 列舉以名稱寫出;讀取時仍接受數值。
        Converters = { new JsonStringEnumConverter() }
    };

    public static string Serialize(Construction construction)
    {
        ArgumentNullException.ThrowIfNull(construction);
        return JsonSerializer.Serialize(new Document { SchemaVersion = RequiredVersion(construction), Construction = construction }, Options);
    }

    public static Construction Deserialize(string json)
    {
        ArgumentNullException.ThrowIfNull(json);
        Document document;
        try { document = JsonSerializer.Deserialize<Document>(json, Options); }
        catch (JsonException exception) { throw new ConstructionFormatException("Invalid construction JSON.", exception); }
        // A JSON literal null gives a null document, and a missing schemaVersion reads as 0, so
        // both are rejected here.
        if (document is null || document.SchemaVersion < 1)
            throw new ConstructionFormatException("Not a construction document.");
        if (document.SchemaVersion > SchemaVersion)
            throw new ConstructionFormatException($"Construction schema version {document.SchemaVersion} is newer than supported ({SchemaVersion}).");
        var construction = document.Construction ?? throw new ConstructionFormatException("Construction is missing.");
        if (construction.Root is null || construction.Nodes.Any(n => n is SplitNode { First: null } or SplitNode { Second: null }))
            throw new ConstructionFormatException("Construction tree is incomplete.");
        var codes = construction.ReinforcementCodes;
        // Pins are copied into a fresh ReinforcementPins.Empty() collection with TryAdd, so a key
        // that is already present is skipped instead of throwing.
        if (codes is not null) { construction.ReinforcementCodes = ReinforcementPins.Empty(); foreach (var (profileCode, code) in codes) construction.ReinforcementCodes.TryAdd(profileCode, code); }
        var ids = construction.Nodes.Select(n => n.Id).ToList();
        if (ids.Distinct().Count() != ids.Count)
            throw new ConstructionFormatException("Construction tree has duplicate node ids.");
        return construction;
    }

    /// <summary>
    /// Checks run from the newest version down and the first match wins; for example, a sliding
    /// construction with no shape, cap, plate, vent frame or own glazing gets 4, and one with none
    /// of the checked features gets 1.
    /// </summary>
    static int RequiredVersion(Construction construction)
        => construction.Shape is not null ? 6
         : construction.Type == ConstructionType.CurtainWall || construction.CapProfileCode is not null
           || construction.PressurePlateProfileCode is not null || construction.VentFrameProfileCode is not null
           || construction.Fields.Any(f => f.HasOwnGlazing) ? 5
         : construction.Type == ConstructionType.Sliding
           || construction.Fields.Any(f => f.Fill.IsSliding() || f.SlideTo != SlideDirection.Left || f.Track != 0 || f.HasKeyLock) ? 4
         : construction.NoBead || construction.HardwareCodes?.Count > 0
           || construction.ReinforcementCodes?.Count > 0 || construction.Fields.Any(f => f.Fill == FieldFill.TopHung) ? 3
         : construction.Fields.Any(f => f.Inner is not null || f.SashProfileCode is not null) || construction.StulpProfileCode is not null
           || construction.Nodes.OfType<SplitNode>().Any(s => s.ProfileCode is not null || s.Divider != DividerKind.Mullion) ? 2 : 1;

    /// <summary>
    /// The envelope is written as schemaVersion and construction.
    /// </summary>
    sealed class Document
    {
        public int SchemaVersion { get; set; }
        public Construction Construction { get; set; }
    }
}
