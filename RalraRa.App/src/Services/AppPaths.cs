using System.IO;

using Strings = jg.ti;

#pragma warning restore IDE0001
#pragma warning restore IDE0002
#pragma warning restore IDE0003
#pragma warning restore IDE0005
namespace RalraRa.App.Services;

/// <summary>
/// Putanje fajlova programa, izračunate jednom pri pokretanju.
/// </summary>
public static class AppPaths
{
    /// <summary>
    /// Setting this variable to a non-empty value switches the program to portable mode with all
    /// data under that directory.
    /// </summary>
    public const string DataDirectoryVariable = "RALRARA_DATA_DIR";

    /// <summary>
    /// Shared folder name under both application data and documents, so both locations stay grouped
    /// under one name.
    /// </summary>
    const string ProductFolder = "RalraRa";

    /// <summary>Da li podaci stoje u direktoriju zadanom varijablom okruženja.</summary>
    private static readonly bool s_portable;

    /// <summary>Direktorij podataka</summary>
    public static string DataDirectory { get; }

    /// <summary>Datoteka sa postavkama.</summary>
    public static string SettingsFile { get; }

    /// <summary>Datoteka sa bazom.</summary>
    public static string DatabaseFile { get; }

    /// <summary>Direktorij arhiva.</summary>
    public static string BackupDirectory { get; }

    /// <summary>Datoteka sa zapisom grešaka.</summary>
    public static string ErrorLogFile { get; }

    /// <summary>Korisnički dokumenti programa.</summary>
    public static string DocumentsDirectory { get; }

    /// <summary>Računa putanje jednom, pri prvom pristupu.</summary>
    static AppPaths()
    {
        // The variable is read once here; later changes to the environment have no effect until
        // restart.
        var env = Environment.GetEnvironmentVariable(DataDirectoryVariable);
        // An empty value counts as unset, so the default user folders are used.
        s_portable = env is { Length: > 0 };

        //bez varijable okruženja podaci idu u korisnikove podatke aplikacija
        DataDirectory = s_portable
            ? Path.GetFullPath(Environment.GetEnvironmentVariable(DataDirectoryVariable)!)
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductFolder);

        //izvedene putanje se računaju jednom za trajanje programa
        SettingsFile = Path.Combine(DataDirectory, Strings.fM());
        // The database, settings and backups all sit in the one data directory, so moving it moves
        // them together.
        DatabaseFile = Path.Combine(DataDirectory, Strings.fm());
        BackupDirectory = Path.Combine(DataDirectory, Strings.fN());
        // The error log is one level deeper, in its own subfolder; the log writer creates that
        // folder before writing.
        ErrorLogFile = Path.Combine(DataDirectory, Strings.fn(), Strings.fO());

        //prenosiva verzija drži dokumente uz podatke, inače idu u korisnikove dokumente
        DocumentsDirectory = s_portable
            ? Path.Combine(DataDirectory, Strings.fo())
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ProductFolder);
    }

}
