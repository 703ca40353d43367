using System.Text.Json;

using Strings = jg.ti;

#pragma warning restore IDE0001
#pragma warning restore IDE0002
#pragma warning restore IDE0003
#pragma warning restore IDE0005
namespace RalraRa.App.Services;

/// <summary>
/// Postavke koje pamti program.
/// </summary>
public sealed class AppSettings
{
    /// <summary>Sifra jezika.</summary>
    public string Language { get; set; } = Strings.fP();
}
