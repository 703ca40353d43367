/*
 * Builds a comparable snapshot of one order position against a construction catalog and reports
 * how the position's calculation differs between two catalogs. `Of` reads the item's construction,
 * analyzes it and calculates its bill of materials without prices, then keeps the check reasons,
 * lines, geometry text and material descriptions for `Compare`, plus an `ExactText` that joins all
 * of these in a fixed order. `Compare` pairs removed lines with added ones by slot and reports
 * failure, line, material and drawing changes. `IsIdentical` only compares `ExactText`, so it can
 * see differences, such as line names, that `Compare` does not report.
 */
using RalraRa.Core.Bom;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;
using RalraRa.Core.Geometry;

namespace RalraRa.Core.Snapshots;

public sealed class PositionCalculation {
    /// <summary>
    /// Prices are removed from the lines, so these warning keys are left out of `ExactText` as well
    /// and cannot mark two snapshots as different.
    /// </summary>
    private static readonly string[] PriceWarnings = ["Bom_RateMissing", "Bom_WeightMissing"];
    private readonly int _position;
    /// <summary>
    /// The joined check reasons; any difference between two snapshots counts as a failure change.
    /// </summary>
    private readonly string _reasons;
    /// <summary>
    /// BOM lines with `PiecePrice` and `Name` cleared, so neither of them produces a line change.
    /// </summary>
    private readonly IReadOnlyList<BomLine> _lines;
    private readonly string _geometry;
    /// <summary>
    /// Material descriptions keyed by a one-letter group prefix, a space and the code, for example
    /// "G 4-16-4".
    /// </summary>
    private readonly IReadOnlyDictionary<string, string> _materials;

    private PositionCalculation(
        int position,
        string reasons,
        IReadOnlyList<BomLine> lines,
        string geometry,
        IReadOnlyDictionary<string, string> materials,
        string exact) {
        _position = position;
        _reasons = reasons;
        _lines = lines;
        _geometry = geometry;
        _materials = materials;

        ExactText = exact;
    }

    public string ExactText { get; }

    public static PositionCalculation Of(OrderItem item, ConstructionCatalog catalog) {
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(catalog);

        // Reasons are computed before the construction is read, so they exist even when reading
        // fails.
        var reasons = Text(PositionCheck.Reasons(item, catalog));
        Construction construction;
        try { construction = item.ReadConstruction(); }
        catch (ConstructionFormatException) {
            // An unreadable construction gives a snapshot with no lines, geometry or materials
            // whose exact text is only the reasons. Two such snapshots differ only through their
            // reasons.
            return new PositionCalculation(
                item.Position, reasons, [], string.Empty, new Dictionary<string, string>(), reasons);
        }

        var analysis = ConstructionAnalyzer.Analyze(construction, catalog);
        var bom = BomCalculator.Calculate(
            construction,
            catalog,
            new BomPricing(new CurrencyConverter(new Dictionary<Currency, decimal>()), Currency.GEL));
        // Clearing the price keeps price changes out of both `ExactText` and the line comparison.
        var lines = bom.Lines.Select(l => l with { PiecePrice = null }).ToList();
        var geometry = analysis.Geometry is null ? string.Empty : Text(analysis.Geometry);
        var materials = Materials(construction, lines, analysis, catalog);
        var system = analysis.System;
        var color = catalog.FindColor(construction.ColorCode);
        // Parts stay in a fixed order, and "\n--\n" separates them, so an empty part still shifts
        // the text and cannot merge with its neighbour.
        string[] parts = [
            reasons,
            Text(analysis.Errors),
            Text(bom.Warnings.Where(w => !PriceWarnings.Contains(w.MessageKey))),
            bom.HasInvalidSizes.ToString(),
            geometry,
            string.Join('\n', lines.Select(Text)),
            string.Join('\n', materials.Select(m => m.Key + "=" + m.Value)),
            string.Join('\n', analysis.Geometry?.AllDividers.Select(d =>
                $"{Number(d.MinPositionMm)}..{Number(d.MaxPositionMm)} {d.IsUnverified} {d.IsRuleMissing}") ?? []),
            $"{system?.Code}|{system?.Name}|{Number(system?.SashHandleHeightPercent)}|{Number(system?.DoorHandleHeightMm)}",
            $"{color?.Code}|{color?.Name}|{color?.Kind}|{color?.PreviewHex}",
            string.Join('\n', lines.Where(l => l.Group == BomGroup.Glass)
                .Select(l => catalog.FindGlass(l.Code)).OfType<Glass>().Select(x => x.Code + "|" + x.Name))
        ];
        // `ExactText` was built from lines that still had names, but the stored lines drop them. A
        // renamed line therefore makes `IsIdentical` false while `Compare` reports nothing for it.
        return new(item.Position, reasons,
            lines.Select(l => l with { Name = string.Empty }).ToList(), geometry, materials,
            string.Join("\n--\n", parts));
    }

    public static IReadOnlyList<CalculationChange> Compare(
        PositionCalculation old,
        PositionCalculation current) {
        ArgumentNullException.ThrowIfNull(old);
        ArgumentNullException.ThrowIfNull(current);

        var changes = new List<CalculationChange>();
        // A failure change carries only the position.
        if (old._reasons != current._reasons) {
            changes.Add(new(old._position, CalculationChangeKind.Failure, null, null, null, null, null));
        }

        // Both are multiset differences, so a line that appears twice on one side and once on the
        // other is listed once.
        var removed = Except(old._lines, current._lines);
        var added = Except(current._lines, old._lines);
        foreach (var line in removed) {
            // A replacement with the same slot and code is preferred, for example a frame bar
            // whose length changed. Otherwise any added line in the same slot is used. Each added
            // line is consumed at most once.
            var replacement = added.FirstOrDefault(a =>
                Slot(a) == Slot(line) && a.Code == line.Code)
                ?? added.FirstOrDefault(a => Slot(a) == Slot(line));
            if (replacement is not null) {
                added.Remove(replacement);
            }
            changes.Add(new(
                old._position, CalculationChangeKind.Line, line, replacement,
                line.Code, null, null));
        }
        // Added lines that replace nothing are reported as new lines.
        changes.AddRange(added.Select(a => new CalculationChange(
            old._position, CalculationChangeKind.Line, null, a, a.Code, null, null)));
        foreach (var (key, value) in old._materials) {
            // Only keys present in both snapshots with different values are reported; materials
            // that appear or disappear show up through the line changes.
            if (current._materials.TryGetValue(key, out var other) && other != value) {
                // The slice drops the group prefix, so "P 1234" is reported as "1234".
                changes.Add(new(
                    old._position, CalculationChangeKind.Material, null, null,
                    key[(key.IndexOf(' ') + 1)..], value, other));
            }
        }
        // A drawing change is reported only when nothing else changed, so geometry differences
        // caused by line or material changes are not listed twice.
        if (changes.Count == 0 && old._geometry != current._geometry) {
            changes.Add(new(old._position, CalculationChangeKind.Drawing, null, null, null, null, null));
        }

        return changes;
    }

    public static IReadOnlyList<CalculationChange> Compare(
        Order order,
        ConstructionCatalog old,
        ConstructionCatalog current) {
        ArgumentNullException.ThrowIfNull(order);

        // Each item is calculated once against each catalog, and the results are concatenated in
        // item order.
        return [.. order.OrderedItems.SelectMany(i =>
            Compare(Of(i, old), Of(i, current)))];
    }

    public static bool IsIdentical(
        Order order,
        ConstructionCatalog a,
        ConstructionCatalog b) {
        ArgumentNullException.ThrowIfNull(order);

        // `All` stops at the first item whose exact texts differ.
        return order.OrderedItems.All(i =>
            Of(i, a).ExactText == Of(i, b).ExactText);
    }

    private static (BomGroup, BomElement, int?, int?, MemberSides) Slot(BomLine l)
        => (l.Group, l.Element, l.ElementNo, l.PaneNo, l.Sides);

    private static List<BomLine> Except(
        IEnumerable<BomLine> lines,
        IEnumerable<BomLine> others) {
        var rest = others.ToList();

        // `List.Remove` removes one equal line per call. For lines [a, a, b] and others [a], the
        // result is [a, b]. Equality is `BomLine`'s own.
        return [.. lines.Where(l => !rest.Remove(l))];
    }

    private static SortedDictionary<string, string> Materials(
        Construction construction,
        IEnumerable<BomLine> lines,
        ConstructionAnalysis analysis,
        ConstructionCatalog catalog) {
        var result = new SortedDictionary<string, string>(StringComparer.Ordinal);
        // Lines without a code cannot be looked up and are skipped.
        foreach (var line in lines.Where(l => l.Code.Length > 0)) {
            switch (line.Group) {
                case BomGroup.Profiles or BomGroup.Beads:
                    // Profiles are matched only within the analyzed system, using `SameCode`. When
                    // there is no system, no profile entry is made. The key uses the system's
                    // spelling of the code.
                    var profile = analysis.System?.Profiles.FirstOrDefault(p =>
                        ConstructionCatalog.SameCode(p.Code, line.Code));
                    if (profile is not null) {
                        result["P " + profile.Code] =
                            $"{profile.Role} {Number(profile.FaceWidthMm)} × {Number(profile.DepthMm)}";
                    }
                    break;
                case BomGroup.Reinforcement:
                    var reinforcement = catalog.FindReinforcement(line.Code);
                    if (reinforcement is not null) {
                        result["R " + reinforcement.Code] = Number(reinforcement.ThicknessMm);
                    }
                    break;
                case BomGroup.Glass:
                    var glass = catalog.FindGlass(line.Code);
                    if (glass is not null) {
                        result["G " + glass.Code] =
                            (glass.Formula + " " + Number(glass.ThicknessMm)).Trim();
                    }
                    break;
                default:
                    break;
            }
        }
        // The colour is added even when no line refers to it, so a change of colour kind is
        // reported.
        var color = catalog.FindColor(construction.ColorCode);
        if (color is not null) {
            result["C " + color.Code] = color.Kind.ToString();
        }

        return result;
    }

    private static string Text(ConstructionGeometry g) {
        // The first row describes the frame. A missing threshold leaves its code empty, because
        // concatenation treats null as empty.
        var parts = new List<string> { Text(g.Frame.Outer) + " " + Text(g.Frame.Inner) + " "
            + g.Frame.Profile.Code + " " + g.Frame.Threshold?.Code };
        foreach (var component in g.Fields) {
            parts.Add(
                $"F {component.Field.Id} {Text(component.Light)} "
                + (component.Sash is { } s ? $"{Text(s.Outer)} {Text(s.Light)} {s.Profile.Code}" : "-")
                + $" {component.IsPassive}"
                + (component.VentFrame is { } vent ? " V " + Text(vent.Outer) + " " + vent.Profile.Code : string.Empty));
            // One row per pane follows its field row; inner glass and shape are appended only when
            // present.
            parts.AddRange(component.Panes.Select(p =>
                $"P {p.Number} {Text(p.Light)} {Text(p.Glass)}"
                + (p.InnerGlass is { } inner ? " I " + Text(inner) : string.Empty)
                + (p.GlassShape is { } shape ? " S " + GlassOutline.Of(shape) : string.Empty)));
        }
        parts.AddRange(g.AllDividers.Select(d =>
            $"D {d.Split.Id} {d.Profile.Code} {Text(d.Face)} {Text(d.Region)} {Number(d.LengthMm)} {Number(d.AxisMm)} {d.IsStulp}"
            + (d.AngleStartDeg != 90m || d.AngleEndDeg != 90m
                ? $" A {Number(d.AngleStartDeg)} {Number(d.AngleEndDeg)}"
                : string.Empty)));

        return string.Join('\n', parts);
    }

    private static string Text(BomLine l) {
        // In this pipe-joined row, enums print their names and null integers give empty fields,
        // while decimals go through `Number` and give "-".
        var row = string.Join('|',
            [l.Group, l.Element, l.ElementNo, l.PaneNo, l.Sides, l.Code, l.Name, l.ColorCode, Number(l.LengthMm),
            Number(l.AngleStartDeg), Number(l.AngleEndDeg), Number(l.WidthMm), Number(l.HeightMm),
            Number(l.AreaM2), Number(l.BillableAreaM2), Number(l.Quantity), l.Unit,
            Number(l.HandleHeightMm), l.HandleSide]);

        // Machining, inner-size and shape suffixes appear only when set, so rows without them are
        // unaffected.
        return row
            + (l.MachiningStartMm is null && l.MachiningEndMm is null ? string.Empty : "|M " + Number(l.MachiningStartMm) + " " + Number(l.MachiningEndMm))
            + (l.InnerWidthMm is null && l.InnerHeightMm is null ? string.Empty : "|I " + Number(l.InnerWidthMm) + " " + Number(l.InnerHeightMm))
            + (l.GlassShape is null ? string.Empty : "|S " + l.GlassShape);
    }

    private static string Text(IEnumerable<ValidationError> errors)
        => string.Join('\n', errors.Select(e =>
            $"{e.Field} {e.MessageKey} {string.Join(',', e.Args.Select(a => a is decimal d ? Number(d) : a.ToString()))}"));

    private static string Text(RectMm r) => $"[{Number(r.X)};{Number(r.Y)};{Number(r.Width)};{Number(r.Height)}]";

    /// <summary>
    /// Uses the invariant culture and drops trailing zeros, so 12.500 gives "12.5" and 3.0 gives
    /// "3"; null gives "-".
    /// </summary>
    private static string Number(decimal? value) =>
        value?.ToString("0.############################", System.Globalization.CultureInfo.InvariantCulture)
            ?? "-";
}
