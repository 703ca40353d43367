using System.Globalization;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog.Import;

/// <summary>
/// Validates raw catalog-import rows against the values they reference (the effective
/// systems, profiles, reinforcements, glass and accessories) and the invariants of the
/// catalog domain types — without touching the database.
///
/// <para>
/// This is where the import pipeline enforces the same rules the editors do, so a row the
/// user could not have created by hand cannot slip in through a spreadsheet: its unit of
/// price must be priceable from the profile's own weight, and "default" is one row per
/// (system, role).
/// </para>
/// </summary>
public static class CatalogImportValidator
{
    /// <summary>
    /// Validates <paramref name="profileRows"/> and <paramref name="priceRows"/> against
    /// the effective catalog in <paramref name="snapshot"/>.
    ///
    /// <para>
    /// <paramref name="readerErrors"/> are the reader's own problems (a worksheet that is
    /// not there, an unreadable file): they are carried into the plan so the user sees the
    /// whole story, rather than only the part the validator reached. Row numbers refer to
    /// the worksheet's own row numbering (1 = the header row).
    /// </para>
    /// </summary>
    public static CatalogImportPlan Validate(
        IEnumerable<ProfileImportRow> profileRows,
        IEnumerable<PriceImportRow> priceRows,
        CatalogSnapshot snapshot,
        IEnumerable<ImportError>? readerErrors = null,
        IEnumerable<GlazingImportRow>? glazingRows = null)
    {
        ArgumentNullException.ThrowIfNull(profileRows);
        ArgumentNullException.ThrowIfNull(priceRows);
        ArgumentNullException.ThrowIfNull(snapshot);

        // Reader errors are copied in first so they come ahead of any row errors in the plan.
        var errors = new List<ImportError>(readerErrors ?? []);
        var rejected = 0;

        var profiles = new List<ProfileImportItem>();
        var seenProfiles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var seenDefaults = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        foreach (var row in profileRows)
        {
            var rowErrors = new List<ImportError>();
            var item = ValidateProfileRow(row, snapshot, seenProfiles, seenDefaults, rowErrors);

            Collect(item, rowErrors, profiles, errors, ref rejected);
        }

        var prices = new List<PriceImportItem>();
        var seenPrices = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        foreach (var row in priceRows)
        {
            var rowErrors = new List<ImportError>();

            // seenProfiles already holds every (system, code) pair the profiles sheet named,
            // including those on refused rows, so the profile loop must run first.
            var item = ValidatePriceRow(row, snapshot, seenPrices, seenProfiles, rowErrors);
            if (item is null)
            {
                errors.AddRange(rowErrors);
                rejected++;
                continue;
            }

            prices.Add(item);
        }

        var glazing = ValidateGlazing(
            glazingRows ?? [],
            snapshot,
            profiles,
            errors,
            ref rejected);

        return new CatalogImportPlan(profiles, prices, errors, rejected, glazing);
    }

    /// <summary>
    /// Validates the glazing sheet: a bead, if given, must exist, not be archived, sit on
    /// that system, and actually have the bead role (or be adopted by this very file); the
    /// gasket codes are optional but, if given, must exist as metre gaskets on the same
    /// system. Ranges must be well-formed and must not overlap each other on one system.
    ///
    /// <para>
    /// A refused glazing row also stops the other glazing rows of its system: importing
    /// only part of a system's ranges would leave gaps the user did not ask for. The skip
    /// is recorded once, on the first skipped row, so the whole chain is explained.
    /// </para>
    /// </summary>
    private static List<GlazingImportItem> ValidateGlazing(
        IEnumerable<GlazingImportRow> rows,
        CatalogSnapshot snapshot,
        IReadOnlyList<ProfileImportItem> profiles,
        List<ImportError> errors,
        ref int rejected)
    {
        var cmp = StringComparer.OrdinalIgnoreCase;
        var valid = new List<GlazingImportItem>();
        // Each entry keeps the row number so an overlap error can name the earlier row.
        var claimed = new List<(string System, decimal From, decimal To, int Row)>();
        var refusedSystems = new HashSet<string>(cmp);

        foreach (var row in rows)
        {
            var rowErrors = new List<ImportError>();
            var ctx = new RowContext(ImportSheet.Glazing, row.Row, rowErrors);

            var systemCode = ctx.RequiredText("SystemCode", row.SystemCode, CatalogLimits.CodeMaxLength);
            if (systemCode is not null && !snapshot.HasSystem(systemCode))
            {
                ctx.Error("SystemCode", "Import_Err_UnknownSystem", systemCode);
            }

            var from = ctx.Number("FromMm", row.FromMm, required: true, allowZero: false,
                max: 200m);
            // A blank ToMm makes a single-width range, for example FromMm 24 with ToMm blank gives
            // the range 24–24.
            var to = string.IsNullOrWhiteSpace(row.ToMm)
                ? from
                : ctx.Number("ToMm", row.ToMm, required: true, allowZero: false,
                    max: 200m);
            if (from is not null && to is not null && to < from)
            {
                ctx.Error("ToMm", "Import_Err_GlazingToBelowFrom", null);
            }

            var bead = Norm(row.BeadCode);
            var innerGasket = Norm(row.InnerGasketCode);
            var outerGasket = Norm(row.OuterGasketCode);

            // A row that states nothing at all is an author's accident, not an answer —
            // refuse it in place.
            if (bead is null && innerGasket is null && outerGasket is null)
            {
                ctx.Error("BeadCode", "Import_Err_GlazingEmpty", null);
            }

            // The glazing sheet keeps an unknown system code rather than clearing it, so this
            // check is repeated here to keep role lookups from running against a system that does
            // not exist.
            if (bead is not null && systemCode is not null && snapshot.HasSystem(systemCode))
            {
                // The role the bead would have once the import is applied: a profile row
                // for the same code in this very file takes precedence (adoption).
                var inFile = profiles.FirstOrDefault(p =>
                    cmp.Equals(p.SystemCode, systemCode) && cmp.Equals(p.Code, bead));
                // Only profile rows that passed validation are in this list, so a refused profile
                // row in the file cannot lend its role to the bead.
                var role = inFile?.Role ?? snapshot.RoleOf(systemCode, bead);

                // A curtain-wall system takes no bead at all, whatever the code.
                if (snapshot.IsCurtainWall(systemCode))
                {
                    ctx.Error("BeadCode", "Import_Err_GlazingNoBeadOnCurtainWall", null);
                }
                else if (role is null)
                {
                    ctx.Error("BeadCode", "Import_Err_GlazingUnknown", bead);
                }
                else if (role != ProfileRole.Bead)
                {
                    ctx.Error("BeadCode", "Import_Err_GlazingNotABead", bead);
                }
                else
                {
                    // A new reference to an archived bead is refused.
                    var onFile = snapshot.FindProfile(systemCode, bead);
                    if (onFile is not null && onFile.IsArchived)
                    {
                        ctx.Error("BeadCode", "Import_Err_GlazingArchived", bead);
                    }
                }
            }

            // A gasket is optional; if given, it must be a metre gasket that belongs to this
            // system (or to the whole catalog) and is not archived.
            void GasketRef(string column, string? code)
            {
                if (code is null)
                    return;

                var hardware = snapshot.FindHardware(code);
                if (hardware is null)
                {
                    ctx.Error(column, "Import_Err_GlazingUnknown", code);
                    return;
                }

                if (hardware.Kind != HardwareKind.Gasket || hardware.Unit
                        != HardwareUnit.Metre)
                {
                    ctx.Error(column, "Import_Err_GlazingNotAGasket", code);
                    return;
                }

                // A gasket whose SystemCode is null belongs to the whole catalog and is accepted
                // on any system.
                if (hardware.SystemCode is not null && systemCode is not null
                    && !cmp.Equals(hardware.SystemCode, systemCode))
                {
                    ctx.Error(column, "Import_Err_GlazingGasketOtherSystem", code);
                    return;
                }

                if (hardware.IsArchived)
                {
                    ctx.Error(column, "Import_Err_GlazingArchived", code);
                }
            }

            GasketRef("InnerGasketCode", innerGasket);
            GasketRef("OuterGasketCode", outerGasket);

            // An inverted range is neither tested nor claimed, so it cannot block later rows on
            // the same system.
            if (systemCode is not null && from is not null && to is not null && to >= from)
            {
                // Two ranges of one system may not share a width.
                var overlap = claimed.FirstOrDefault(c =>
                    cmp.Equals(c.System, systemCode)
                    && c.From <= to
                    && from <= c.To);
                // FirstOrDefault on a value tuple yields a default tuple whose System is null, so
                // a null System means no earlier range overlaps.
                if (overlap.System is not null)
                {
                    ctx.Error("FromMm", "Import_Err_GlazingOverlap", overlap.Row.ToString(
                        CultureInfo.InvariantCulture));
                }

                // The range is claimed even when this row is refused for another reason, so a
                // later row that overlaps it is reported against this row's number as well.
                claimed.Add((systemCode, from.Value, to.Value, row.Row));
            }

            if (rowErrors.Count > 0)
            {
                errors.AddRange(rowErrors);
                rejected++;

                // An unknown or too-long system code still names the system here, through the
                // trimmed raw cell, so the other rows that spell it the same way are blocked by
                // the cascade as well.
                refusedSystems.Add(systemCode ?? row.SystemCode.Trim());
            }
            else
            {
                valid.Add(new GlazingImportItem(row.Row, systemCode!, from!.Value, to!.Value,
                    bead!, innerGasket, outerGasket));
            }
        }

        // The cascade: a system with a refused glazing row may not import its OTHER
        // glazing rows either — and the whole rejection is recorded once.
        foreach (var system in refusedSystems)
        {
            // The matches are copied to a list so they can be counted and reported before
            // RemoveAll changes the list being searched.
            var blocked = valid.Where(v => cmp.Equals(v.SystemCode, system)).ToList();

            if (blocked.Count > 0)
            {
                // Only the first blocked row carries the skip error; the others are counted but
                // not listed.
                errors.Add(new ImportError(ImportSheet.Glazing, blocked[0].Row, "SystemCode",
                    "Import_Err_GlazingSystemSkipped", system));
                rejected += blocked.Count;

                valid.RemoveAll(blocked.Contains);
            }
        }

        return valid;
    }

    /// <summary>
    /// Either keeps the row or records the reason it was refused; a row with any error is
    /// refused whole, because a half-valid row is a row whose author does not know what it
    /// says.
    /// </summary>
    private static void Collect<T>(
        T? item, List<ImportError> rowErrors, List<T> items, List<ImportError> errors,
        ref int rejected) where T : class
    {
        // A null item with no row errors is also refused, so a row that was not built is still
        // counted.
        if (rowErrors.Count > 0 || item is null)
        {
            errors.AddRange(rowErrors);
            rejected++;
            return;
        }

        items.Add(item);
    }

    private static ProfileImportItem? ValidateProfileRow(
        ProfileImportRow row, CatalogSnapshot snapshot,
        Dictionary<string, int> seen, Dictionary<string, int> seenDefaults,
        List<ImportError> errors)
    {
        var ctx = new RowContext(ImportSheet.Profiles, row.Row, errors);

        var systemCode = ctx.RequiredText("SystemCode", row.SystemCode, CatalogLimits.CodeMaxLength);
        if (systemCode is not null && !snapshot.HasSystem(systemCode))
        {
            ctx.Error("SystemCode", "Import_Err_UnknownSystem", systemCode);
            // Clearing the system code makes the duplicate and default checks below skip, so an
            // unknown system produces one error instead of several.
            systemCode = null;
        }

        var code = ctx.RequiredText("Code", row.Code, CatalogLimits.CodeMaxLength);
        var name = ctx.RequiredText("Name", row.Name, CatalogLimits.NameMaxLength);

        var role = ctx.RequiredEnum<ProfileRole>("Role", row.Role);
        var faceWidth = ctx.Number("FaceWidthMm", row.FaceWidthMm,
            required: true, allowZero: false, max: CatalogLimits.MaxDimensionMm);
        var depth = ctx.Number("DepthMm", row.DepthMm,
            required: true, allowZero: false, max: CatalogLimits.MaxDimensionMm);

        // Weight is optional in the schema, but a per-kg profile without a weight cannot
        // be priced — and a zero weight means "not known", which the validator reports
        // separately rather than per column.
        var weight = ctx.Number("WeightKgPerM", row.WeightKgPerM,
            required: false, allowZero: true, max: 1000m) ?? 0m;

        var priceValue = ctx.Number("Price", row.Price,
            required: true, allowZero: true, max: CatalogLimits.MaxPrice);
        var currency = ctx.RequiredEnum<Currency>("Currency", row.Currency);

        // A blank unit on a profile row means per metre.
        var priceUnit = string.IsNullOrWhiteSpace(row.PriceUnit)
            ? PriceUnit.PerMetre
            : ctx.RequiredEnum<PriceUnit>("PriceUnit", row.PriceUnit);

        if (priceUnit == PriceUnit.PerKg && weight <= 0m)
        {
            ctx.Error("WeightKgPerM", "Import_Err_WeightRequiredForPerKg", null);
        }

        // The reinforcement link is optional; if given, it must name a known reinforcement.
        var reinforcementCode = string.IsNullOrWhiteSpace(row.ReinforcementCode)
            ? null
            : row.ReinforcementCode.Trim();
        if (reinforcementCode is not null)
        {
            if (!snapshot.HasReinforcement(reinforcementCode))
            {
                ctx.Error("ReinforcementCode", "Import_Err_UnknownReinforcement",
                    reinforcementCode);
            }
            else
            {
                // An import may not CREATE a new link to an archived reinforcement.
                var reinforcement = snapshot.FindReinforcement(reinforcementCode);
                if (reinforcement is not null && reinforcement.IsArchived)
                {
                    ctx.Error("ReinforcementCode", "Import_Err_ArchivedReinforcement",
                        reinforcementCode);
                }
            }
        }

        if (systemCode is not null && code is not null)
        {
            var key = CatalogSnapshot.ProfileKey(systemCode, code);
            // The first row that uses a key keeps it even if that row is refused later on. A later
            // duplicate is reported with the first row's number.
            if (seen.TryGetValue(key, out var firstRow))
            {
                ctx.Error("Code", "Import_Err_DuplicateInFile", firstRow.ToString(
                    CultureInfo.InvariantCulture));
            }
            else
            {
                seen[key] = row.Row;
            }
        }

        var isDefault = ctx.Mark("IsDefault", row.IsDefault);
        if (isDefault && role is not null && systemCode is not null && code is not null)
        {
            // A "default" on a role that has no default can never be offered — a typo
            // that would otherwise create a list nobody can use.
            var defaults = $"{systemCode}\u001F{role}";
            if (!DefaultProfiles.HasDefault(role.Value))
            {
                ctx.Error("IsDefault", "Import_Err_NoDefaultForRole", role.ToString());
            }
            else
            {
                // An archived line cannot become the default: it cannot be ordered.
                var target = snapshot.FindProfile(systemCode, code);
                // Only a profile that already exists can be archived; a new one is not looked up
                // here.
                if (target is not null && target.IsArchived)
                {
                    ctx.Error("IsDefault", "Import_Err_ArchivedDefault", code);
                }
                else if (seenDefaults.TryGetValue(defaults, out var firstDefault))
                {
                    ctx.Error("IsDefault", "Import_Err_DuplicateDefault", firstDefault.ToString(
                        CultureInfo.InvariantCulture));
                }
                else
                {
                    seenDefaults[defaults] = row.Row;
                }
            }
        }

        // This is the list for this row only, so any entry here means this row failed.
        if (errors.Count > 0)
        {
            return null;
        }

        return new ProfileImportItem(
            row.Row, systemCode!, code!, name!, role!.Value,
            faceWidth!.Value, depth!.Value, weight, new Money(priceValue!.Value, currency!.Value),
            priceUnit!.Value, reinforcementCode,
            !snapshot.HasProfile(systemCode!, code!),
            isDefault);
    }

    private static PriceImportItem? ValidatePriceRow(
        PriceImportRow row, CatalogSnapshot snapshot,
        Dictionary<string, int> seen, Dictionary<string, int> profilesSheetRows,
        List<ImportError> errors)
    {
        var ctx = new RowContext(ImportSheet.Prices, row.Row, errors);

        var type = ctx.RequiredEnum<PriceTargetType>("Type", row.Type);
        var code = ctx.RequiredText("Code", row.Code, CatalogLimits.CodeMaxLength);
        var priceValue = ctx.Number("Price", row.Price,
            required: true, allowZero: true, max: CatalogLimits.MaxPrice);
        var currency = ctx.RequiredEnum<Currency>("Currency", row.Currency);
        // Optional. Blank leaves the item's current unit exactly as it is —
        // every price workbook written before this column existed imports
        // unchanged.
        PriceUnit? priceUnit = null;

        string? systemCode = null;
        if (type == PriceTargetType.Profile)
        {
            systemCode = ctx.RequiredText("SystemCode", row.SystemCode, CatalogLimits.CodeMaxLength);
            if (systemCode is not null && !snapshot.HasSystem(systemCode))
            {
                ctx.Error("SystemCode", "Import_Err_UnknownSystem", systemCode);
                systemCode = null;
            }
        }

        // A blank cell leaves priceUnit null for every target type.
        if (!string.IsNullOrWhiteSpace(row.PriceUnit))
        {
            // The unit belongs to the linear kinds only — glass and accessories never
            // read one, so naming one there is refused rather than silently dropped.
            if (type is PriceTargetType.Glass or PriceTargetType.Hardware)
            {
                ctx.Error("PriceUnit", "Import_Err_PriceUnitNotApplicable", row.PriceUnit.Trim());
            }
            else
            {
                priceUnit = ctx.RequiredEnum<PriceUnit>("PriceUnit", row.PriceUnit);
            }
        }

        // For a profile, the lookups below need a known system. An unknown or missing system has
        // already been reported, so the existence check is skipped.
        if (type is not null && code is not null
            && (type != PriceTargetType.Profile || systemCode is not null))
        {
            // Whether the target exists — and, for a profile, whether its weight admits
            // a per-kg price (a reinforcement or an accessory always weighs something).
            var exists = false;
            LinearItemInfo? linear = null;
            switch (type)
            {
                case PriceTargetType.Profile:
                    // systemCode cannot be null here because of the guard above.
                    exists = (linear = snapshot.FindProfile(systemCode, code)) is not null;
                    break;
                case PriceTargetType.Reinforcement:
                    exists = (linear = snapshot.FindReinforcement(code)) is not null;
                    break;
                case PriceTargetType.Glass:
                    exists = snapshot.HasGlass(code);
                    break;
                case PriceTargetType.Hardware:
                    exists = snapshot.HasHardware(code);
                    break;
            }

            if (!exists)
            {
                ctx.Error("Code", "Import_Err_UnknownItem", code);
            }
            else if (linear is not null
                     && (priceUnit ?? linear.PriceUnit) == PriceUnit.PerKg
                     && linear.WeightKgPerM <= 0m)
            {
                // The same cross-field check the profile row makes, against the EFFECTIVE
                // unit (the one the row leaves standing when it names none).
                ctx.Error("PriceUnit", "Import_Err_WeightRequiredForPerKg", null);
            }

            // A profile's price is the profiles sheet's to change: a row here would be a
            // second truth that clobbers it at apply time.
            if (type == PriceTargetType.Profile
                && profilesSheetRows.TryGetValue(CatalogSnapshot.ProfileKey(systemCode, code),
                    out var profileRow))
            {
                ctx.Error("Code", "Import_Err_AlsoInProfilesSheet", profileRow.ToString(
                    CultureInfo.InvariantCulture));
            }

            // The type is part of the key, so the same code may be priced once as glass and once
            // as hardware. Outside profiles the system part is null.
            var key = $"{type}\u001F{systemCode}\u001F{code}";
            if (seen.TryGetValue(key, out var firstRow))
            {
                ctx.Error("Code", "Import_Err_DuplicateInFile", firstRow.ToString(
                    CultureInfo.InvariantCulture));
            }
            else
            {
                seen[key] = row.Row;
            }
        }

        if (errors.Count > 0)
        {
            return null;
        }

        return new PriceImportItem(
            row.Row, type!.Value, systemCode, code!, new Money(priceValue!.Value, currency!.Value),
            // Only the linear kinds carry it; glass and accessories never read a
            // unit.
            priceUnit);
    }

    /// <summary>
    /// Null for the blank cell a lookup reports as absent — the one place the glazing rows
    /// decide what a missing cell means (an empty gasket means "this range has no gasket").
    /// </summary>
    internal static string? Norm(string? raw)
        => string.IsNullOrWhiteSpace(raw) ? null : raw.Trim();

    /// <summary>
    /// One row's cell readers: each reads a raw cell, records what is wrong with it against
    /// the row's sheet, row number and column, and returns null when the cell is unusable.
    /// </summary>
    private readonly struct RowContext
    {
        private readonly ImportSheet sheet;
        private readonly int row;
        private readonly List<ImportError> errors;

        public RowContext(ImportSheet sheet, int row, List<ImportError> errors)
        {
            this.sheet = sheet;
            this.row = row;
            this.errors = errors;
        }

        public void Error(string column, string key, string? value = null)
        {
            errors.Add(new ImportError(sheet, row, column, key, value));
        }

        public bool Mark(string column, string raw)
        {
            // Upper-casing makes "true" and "True" match TRUE. A blank cell counts as not marked
            // rather than as missing.
            switch (raw.Trim().ToUpperInvariant())
            {
                case "":
                case "0":
                case "FALSE":
                    return false;
                case "1":
                case "★":
                case "TRUE":
                    return true;
                default:
                    // An unrecognised mark is reported and treated as not marked, so it can never
                    // set a default.
                    Error(column, "Import_Err_NotAMark", raw.Trim());
                    return false;
            }
        }

        public string? RequiredText(string column, string raw, int maxLength)
        {
            // Text is trimmed before the length check, so surrounding spaces do not count toward
            // the limit.
            var text = raw.Trim();
            if (text.Length == 0)
            {
                Error(column, "Import_Err_Required", null);
                return null;
            }

            if (text.Length > maxLength)
            {
                Error(column, "Import_Err_TooLong", maxLength.ToString(
                    CultureInfo.InvariantCulture));
                return null;
            }

            return text;
        }

        public TEnum? RequiredEnum<TEnum>(string column, string raw) where TEnum : struct, Enum
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                Error(column, "Import_Err_Required", null);
                return null;
            }

            if (!EnumParser.TryParse<TEnum>(raw, out var value))
            {
                Error(column, "Import_Err_UnknownValue", raw.Trim());
                return null;
            }

            return value;
        }

        public decimal? Number(string column, string raw, bool required, bool allowZero, decimal max)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                if (required)
                {
                    Error(column, "Import_Err_Required", null);
                }

                return null;
            }

            if (!DecimalParser.TryParse(raw, out var value))
            {
                Error(column, "Import_Err_NotANumber", raw.Trim());
                return null;
            }

            // Negative values are tested before the maximum, so -5 is reported as a sign error and
            // not as too large. The message depends on whether zero is allowed.
            if (value < 0m || (!allowZero && value == 0m))
            {
                Error(column, allowZero ? "Import_Err_MustBeNonNegative" : "Import_Err_MustBePositive",
                    raw.Trim());
                return null;
            }

            // The maximum is inclusive: 200 passes a limit of 200 and 200.01 does not.
            if (value > max)
            {
                Error(column, "Import_Err_TooLarge", DecimalParser.Format(max));
                return null;
            }

            return value;
        }
    }
}
