using System.IO;
using System.Text.Json;

using Strings = jg.ti;

#pragma warning restore IDE0001
#pragma warning restore IDE0002
#pragma warning restore IDE0003
#pragma warning restore IDE0005
namespace RalraRa.App.Services;

/// <summary>
/// <see cref="ISettingsService"/> uz JSON datoteku.
/// </summary>
public sealed class JsonSettingsService : ISettingsService
{
    /// <summary>Putanja datoteke.</summary>
    private readonly string _path;

    /// <summary>
    /// Indented output keeps the settings file readable when opened by hand.
    /// </summary>
    private static readonly JsonSerializerOptions s_options = new() { WriteIndented = true };

    /// <summary>Postavke programa.</summary>
    private readonly AppSettings _current;

    /// <summary>Koristi podrazumijevanu putanju.</summary>
    public JsonSettingsService() : this(AppPaths.SettingsFile) { }

    /// <summary>Povezuje putanju i odmah učitava postavke.</summary>
    public JsonSettingsService(string path)
    {
        // Settings are loaded once in the constructor; later edits to the file on disk are not
        // picked up until a new instance is created.
        _path = path;
        _current = Load(path);
    }

    /// <summary>Postavke u radnoj kopiji.</summary>
    public AppSettings Current => _current;

    /// <summary>Upisuje trenutne postavke u datoteku.</summary>
    public void Save()
    {
        // Unlike loading, saving lets I/O and access errors reach the caller.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);

        //upis ide u privremenu datoteku pa se premješta, da prekid ne ostavi oštećene postavke
        var temporary = _path + Strings.JD();

        // Writing the whole file under a temporary name first means the real file is only ever
        // replaced by a complete copy.
        File.WriteAllText(temporary, JsonSerializer.Serialize(Current, s_options));
        File.Move(temporary, _path, overwrite: true);
    }

    /// <summary>
    /// Never throws for missing, unreadable or malformed files; each case yields default settings.
    /// </summary>
    private static AppSettings Load(string path)
    {
        //bez datoteke ili sa neispravnom datotekom vrijede podrazumijevane postavke
        try
        {
            // A file containing the JSON literal null deserializes to null and is replaced by
            // defaults.
            return File.Exists(path)
                ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path)) ?? new AppSettings()
                : new AppSettings();
        }
        //greške čitanja se namjerno zanemaruju
#pragma warning disable S108
        catch(IOException)
        {
        }
        catch(JsonException)
        {
        }
        catch (UnauthorizedAccessException)
        {

        }

        // Reached only after one of the caught read or parse errors.
        return new AppSettings();
    }

}
