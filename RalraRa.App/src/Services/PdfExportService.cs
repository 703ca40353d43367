/*
 * Runs a PDF export from start to finish. It checks the licence gate, picks a per-order folder
 * under the documents directory and asks the user for a save path. It then loads the company
 * settings row, builds a document context and runs the supplied generator on a background thread.
 * Last, it writes the bytes and tries to open the file. Licence refusal, cancelling the dialog,
 * layout overflow and write errors return false. SafeName cleans both the folder name and the
 * suggested file name before either reaches the disk.
 */
using System.Globalization;
using System.IO;
using Microsoft.EntityFrameworkCore;
using QuestPDF.Drawing.Exceptions;
using RalraRa.App.Localization;
using RalraRa.Core.Catalog;
using RalraRa.Data;
using RalraRa.Licensing;
using RalraRa.Localization;
using RalraRa.Reports.Pdf;

namespace RalraRa.App.Services;


public sealed class PdfExportService
{
    /// <summary>
    /// Turns a prepared context into finished PDF bytes; ExportAsync calls it inside Task.Run, on a
    /// thread-pool thread.
    /// </summary>
    public delegate byte[] Generator(PdfDocumentContext context);

    private readonly Loc loc;
    private readonly IDialogService dialogs;
    private readonly LicenceService licence;
    private readonly LicenceGate gate;
    private readonly IDbContextFactory<RalraRaDbContext> dbFactory;

    public PdfExportService(
        Loc loc,
        IDialogService dialogs,
        LicenceService licence,
        LicenceGate gate,
        IDbContextFactory<RalraRaDbContext> dbFactory)
    {
        this.loc = loc;
        this.dialogs = dialogs;
        this.licence = licence;
        this.gate = gate;
        this.dbFactory = dbFactory;
    }

    public async Task<bool> ExportAsync(
        string folderName, string fileName, string language, string orderNumber,
        DateOnly date, Generator generate)
    {
        ArgumentNullException.ThrowIfNull(generate);

        // The licence check comes first, so a refused export opens no dialog and does no database
        // work.
        if (!gate.EnsureCanExport())
        {
            return false;
        }

        // Документи збираються в папці «Документи», у підпапці замовлення/об'єкту;
        // за потреби вона створюється.
        string folder;
        try
        {
            // CreateDirectory also succeeds when the folder already exists; FullName gives the
            // absolute path used as the dialog's starting folder.
            folder = Directory.CreateDirectory(Path.Combine(AppPaths.DocumentsDirectory, SafeName(folderName))).FullName;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // If the order folder cannot be created, the dialog starts in the documents directory
            // itself.
            folder = AppPaths.DocumentsDirectory;
        }

        var path = dialogs.PickSaveFile(
            loc[Keys.Tabs.PdfFilter], SafeName(fileName) + ".pdf", folder);
        if (path is null)
        {
            return false;
        }

        var company = await LoadCompanyAsync();
        // CustomerName is null when the current licence state holds no licence.
        var context = new PdfDocumentContext(
            CultureInfo.GetCultureInfo(AppLanguages.Normalize(language)), company, licence.Current.Licence?.CustomerName, orderNumber, date);

        byte[] pdf;
        try
        {
            // Only DocumentLayoutException, content that cannot be laid out, is handled here; any
            // other exception from the generator reaches the caller.
            pdf = await Task.Run(() => generate(context));
        }
        catch (DocumentLayoutException ex)
        {
            ErrorLog.Write(ex);
            dialogs.ShowError(loc.Format(Keys.Pdf.Overflow, ex.Message));
            return false;
        }

        try
        {
            await File.WriteAllBytesAsync(path, pdf);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            dialogs.ShowError(loc.Format(Keys.Errors.FileSave, ex.Message));
            return false;
        }

        // If the shell cannot open the file, the saved path is shown instead, and the export still
        // counts as successful.
        if (!dialogs.OpenFile(path))
        {
            dialogs.ShowInfo(loc.Format(Keys.Tabs.PdfSaved, path));
        }

        return true;
    }

    private async Task<CompanySettings> LoadCompanyAsync()
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        // The settings are only read, so tracking is off; with no row, default settings are used
        // so the document still renders.
        return await db.CompanySettings.AsNoTracking().FirstOrDefaultAsync() ?? new CompanySettings();
    }

    // Назва замовлення йде на диск як ім'я теки: заборонені у Windows символи
    // (наприклад ':' у «02.07:2026» чи '/') прибираються, щоб папка створювалася без помилки.
    public static string SafeName(string? name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        // Each invalid character becomes '_', then spaces and trailing dots are trimmed, e.g.
        // "A/B." becomes "A_B." and then "A_B".
        var safe = new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim().TrimEnd('.');
        // A null, blank or all-dot name such as "..." ends up empty and falls back to "order".
        return safe.Length > 0 ? safe : "order";
    }
}
