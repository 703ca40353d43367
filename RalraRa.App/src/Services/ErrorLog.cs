using System.IO;
using System.Text;

using Strings = jg.ti;

#pragma warning restore IDE0001
#pragma warning restore IDE0002
#pragma warning restore IDE0003
#pragma warning restore IDE0005
namespace RalraRa.App.Services;

/// <summary>
/// Tekstualni zapis gresaka koje su kod korisnika izbjegle prozor.
/// </summary>
public static class ErrorLog
{
    /// <summary>
    /// One mebibyte (1024 × 1024 = 1,048,576 bytes); a larger log is rotated before the next entry
    /// is appended.
    /// </summary>
    private const long MaxSize = 1024 * 1024;

    /// <summary>Upisuje gresku; ako zapisivanje ne uspije, greska se gubi, a to je dopustivo jer se radi o dnevniku.</summary>
    public static void Write(Exception exception)
    {
        //Upisivanje ne smije oboriti program: ni pun disk ni nedostatak prava.
        try
        {
            // Reading the path inside the try means a failure while computing paths is not caught
            // by the handlers below, because the handlers cover only I/O and access errors.
            var file = AppPaths.ErrorLogFile;

            // Creates the log subfolder if missing; this does nothing when it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);

            // The old log is moved aside, replacing any earlier moved copy, so at most two files
            // remain and the new entry starts a fresh file.
            if (File.Exists(file) && new FileInfo(file).Length > MaxSize)
                File.Move(file, file + Strings.fp(), overwrite: true);

            // The timestamp uses invariant culture so entries read the same whatever the user's
            // regional format.
            var entry = new StringBuilder()
                .Append(Strings.fQ()).Append(DateTime.Now.ToString(
                    Strings.fq(),
                    System.Globalization.CultureInfo.InvariantCulture))
                .Append(Strings.fR()).Append(exception).Append(Environment.NewLine)
                .Append(Environment.NewLine)
                .ToString();

            // Other exception types are not caught here and still reach the caller.
            File.AppendAllText(file, entry);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
