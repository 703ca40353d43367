#pragma warning restore IDE0001
#pragma warning restore IDE0002
#pragma warning restore IDE0003
#pragma warning restore IDE0005
namespace RalraRa.App.Services;

/// <summary>
/// Jedan red informacija: naziv i vrijednost.
/// </summary>
public sealed record InfoRow(string Label, string Value);
