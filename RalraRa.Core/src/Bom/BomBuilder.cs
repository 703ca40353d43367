/*
 * Collects bill-of-materials lines for one calculation and turns them into a priced, merged list
 * ordered by group. Rules call the Add methods, which skip non-positive sizes or quantities and
 * convert every price into the target currency through Convert. When a rate or a weight is
 * missing, the line gets no price and a deduplicated warning is recorded instead. AddProfile also
 * keeps a separate list of the raw profile pieces. Build comes last: it folds identical lines
 * together, summing quantities and combining sides, then orders the lines by group while keeping
 * insertion order within each group.
 */
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Bom;

/// <summary>
/// A raw profile cut recorded by AddProfile before pricing and exposed through ProfilePieces.
/// </summary>
public sealed record ProfilePiece(BomGroup Group, BomElement Element, int? ElementNo, MemberSides Sides,
    Profile Profile, decimal LengthMm, int Quantity);

public sealed class BomBuilder {
    public const string WarningField = "Bom";

    private readonly BomPricing _pricing;
    private readonly Color? _color;
    private readonly List<BomLine> _lines = [];
    private readonly List<ProfilePiece> _pieces = [];
    private readonly List<ValidationError> _warnings = [];
    private readonly HashSet<string> _warningKeys = [];
    /// <summary>
    /// Set when a glass pane has a non-positive dimension, or when a profile has a non-positive
    /// length with a positive quantity. It is copied onto the built bill.
    /// </summary>
    private bool _hasInvalidSizes;

    internal BomBuilder(BomPricing pricing, Color? color) { _pricing = pricing; _color = color; }

    public IReadOnlyList<ProfilePiece> ProfilePieces => _pieces;

    public void AddProfile(
        BomGroup group, BomElement element, int? elementNo, MemberSides sides,
        Profile profile, decimal lengthMm, decimal angleStartDeg, decimal angleEndDeg, int quantity = 1,
        decimal? handleHeightMm = null, MemberSides handleSide = MemberSides.None, int? paneNo = null,
        (decimal? Start, decimal? End) machiningMm = default) {
        ArgumentNullException.ThrowIfNull(profile);
        // A zero or negative quantity is dropped silently, while a bad length with a positive
        // quantity flags invalid sizes. For example, lengthMm 0 with quantity 2 sets the flag, but
        // quantity 0 does not.
        if (lengthMm <= 0 || quantity <= 0) { _hasInvalidSizes |= quantity > 0; return; }
        _pieces.Add(new ProfilePiece(group, element, elementNo, sides, profile, lengthMm, quantity));
        // With no colour, the profile's base price is used; otherwise the colour-specific unit
        // price is resolved from the profile's colour price table.
        Money price = _color is null ? profile.Price : ProfileColorPricing.ResolveUnitPrice(profile, _color, profile.ColorPrices);
        Add(new BomLine {
            Group = group, Element = element, ElementNo = elementNo, PaneNo = paneNo, Sides = sides,
            Code = profile.Code, Name = profile.Name, ColorCode = _color?.Code, LengthMm = lengthMm,
            AngleStartDeg = angleStartDeg, AngleEndDeg = angleEndDeg, Quantity = quantity, Unit = BomUnit.Piece,
            PiecePrice = LinearPrice(profile.Code, price, profile.PriceUnit, profile.WeightKgPerM, lengthMm),
            HandleHeightMm = handleHeightMm, HandleSide = handleHeightMm is null ? MemberSides.None : handleSide,
            MachiningStartMm = machiningMm.Start, MachiningEndMm = machiningMm.End,
        });
    }

    public void AddReinforcement(BomElement element, int? elementNo, MemberSides sides, Reinforcement reinforcement, decimal lengthMm, int quantity) {
        ArgumentNullException.ThrowIfNull(reinforcement);
        // Unlike AddProfile, a bad length here is dropped without setting the invalid-sizes flag.
        // Reinforcement lines are always recorded with 90° ends and no colour.
        if (lengthMm <= 0 || quantity <= 0) return;
        Add(new BomLine {
            Group = BomGroup.Reinforcement, Element = element, ElementNo = elementNo, Sides = sides,
            Code = reinforcement.Code, Name = reinforcement.Name,
            LengthMm = lengthMm, AngleStartDeg = 90m, AngleEndDeg = 90m, Quantity = quantity, Unit = BomUnit.Piece,
            PiecePrice = LinearPrice(reinforcement.Code, reinforcement.Price, reinforcement.PriceUnit, reinforcement.WeightKgPerM, lengthMm),
        });
    }

    public void AddGlass(int fieldNo, Glass? glass, decimal widthMm, decimal heightMm, int? paneNo = null,
        (decimal Width, decimal Height)? inner = null, (string Code, decimal AreaM2)? shaped = null) {
        // Any non-positive pane dimension flags invalid sizes, whether or not a glass is selected.
        if (widthMm <= 0 || heightMm <= 0) { _hasInvalidSizes = true; return; }
        // The area defaults to the rectangle in square metres, so 1000 × 500 mm gives 0.5 m²; a
        // shaped pane supplies its own area instead.
        decimal areaM2 = shaped?.AreaM2 ?? widthMm * heightMm / 1_000_000m;
        // The billable area comes from the glass, which also receives the shaped area if there is
        // one. With no glass selected, it equals the physical area and the line carries no price.
        decimal billable = glass?.BillableAreaM2(widthMm, heightMm, shaped?.AreaM2) ?? areaM2;
        Money? price = glass?.PricePerM2.Multiply(billable);
        // Shaped panes get a percentage surcharge, so a surcharge of 20 turns a price of 100 into
        // 120. The price is non-null here because it is only null when glass is null.
        if (glass is not null && shaped is not null && glass.ShapedSurchargePercent != 0m)
            price = price!.Value.Multiply(1m + glass.ShapedSurchargePercent / 100m);
        // A glass line is a single piece, with an empty code and name when no glass is chosen.
        Add(new BomLine {
            Group = BomGroup.Glass, Element = BomElement.Glass, ElementNo = fieldNo, PaneNo = paneNo,
            Code = glass?.Code ?? string.Empty, Name = glass?.Name ?? string.Empty,
            WidthMm = widthMm, HeightMm = heightMm, InnerWidthMm = inner?.Width, InnerHeightMm = inner?.Height,
            AreaM2 = areaM2, BillableAreaM2 = billable, GlassShape = shaped?.Code,
            Quantity = 1, Unit = BomUnit.Piece, PiecePrice = price is not null ? Convert(price.Value) : null,
        });
    }

    public void AddHardware(BomElement element, int? elementNo, Hardware hardware, decimal quantity) {
        ArgumentNullException.ThrowIfNull(hardware);
        if (quantity <= 0) return;
        // Any hardware unit other than set or metre is listed as pieces.
        BomUnit unit = hardware.Unit switch {
            HardwareUnit.Set => BomUnit.Set,
            HardwareUnit.Metre => BomUnit.Metre,
            _ => BomUnit.Piece,
        };
        Add(new BomLine {
            Group = BomGroup.Hardware, Element = element, ElementNo = elementNo,
            Code = hardware.Code, Name = hardware.Name, Quantity = quantity, Unit = unit,
            PiecePrice = Convert(hardware.Price),
        });
    }

    /// <summary>
    /// The metres become the quantity, and the item's converted price is stored as the price per
    /// unit.
    /// </summary>
    public void AddAccessoryMetres(BomElement element, int fieldNo, int? paneNo, Hardware item, decimal metres) {
        ArgumentNullException.ThrowIfNull(item);
        if (metres <= 0) return;
        Add(new BomLine {
            Group = BomGroup.Accessories, Element = element, ElementNo = fieldNo, PaneNo = paneNo,
            Code = item.Code, Name = item.Name, Quantity = metres, Unit = BomUnit.Metre, PiecePrice = Convert(item.Price),
        });
    }

    /// <summary>
    /// Rules can also append lines they build themselves; Build merges and orders these like any
    /// other line.
    /// </summary>
    public void Add(BomLine line) {
        ArgumentNullException.ThrowIfNull(line);
        _lines.Add(line);
    }

    /// <summary>
    /// Returns null when either the source or the target currency has no rate, with a warning
    /// naming the currency that lacks one. If both lack a rate, the source currency is the one
    /// reported.
    /// </summary>
    public Money? Convert(Money price) {
        if (!_pricing.Converter.HasRate(price.Currency) || !_pricing.Converter.HasRate(_pricing.Currency)) {
            Currency missing = _pricing.Converter.HasRate(price.Currency) ? _pricing.Currency : price.Currency;
            Warn("Bom_RateMissing", missing);
            return null;
        }
        return _pricing.Converter.Convert(price, _pricing.Currency);
    }

    /// <summary>
    /// Warnings are deduplicated by the message key plus its arguments joined with '|', so repeated
    /// calls for the same missing rate or code add only one entry.
    /// </summary>
    public void Warn(string messageKey, params object[] args) {
        if (_warningKeys.Add(messageKey + "|" + string.Join("|", args)))
            _warnings.Add(new ValidationError(WarningField, messageKey, args));
    }

    /// <summary>
    /// Each line is compared against the lines merged so far and joins the first one that CanMerge
    /// accepts. For example, two identical frame pieces of quantity 1, one from the left side and
    /// one from the right, become one line of quantity 2 with both sides set.
    /// </summary>
    internal BillOfMaterials Build() {
        var merged = new List<BomLine>();
        foreach (BomLine line in _lines) {
            int index = merged.FindIndex(m => CanMerge(m, line));
            if (index < 0) merged.Add(line);
            else merged[index] = merged[index] with { Sides = merged[index].Sides | line.Sides, Quantity = merged[index].Quantity + line.Quantity };
        }
        // Pairing each line with its index keeps lines within a group in order of first
        // appearance.
        List<BomLine> ordered = [.. merged.Select((line, order) => (line, order))
            .OrderBy(x => x.line.Group).ThenBy(x => x.order).Select(x => x.line)];
        return new BillOfMaterials(_pricing.Currency, ordered, _warnings) { HasInvalidSizes = _hasInvalidSizes };
    }

    /// <summary>
    /// The identifying, dimensional and price fields must all match. Sides and Quantity are left
    /// out because Build combines them, and inner glass sizes and areas are not compared.
    /// </summary>
    private static bool CanMerge(BomLine a, BomLine b) =>
        a.Group == b.Group && a.Element == b.Element && a.ElementNo == b.ElementNo && a.PaneNo == b.PaneNo
        && a.Code == b.Code && a.Name == b.Name && a.ColorCode == b.ColorCode
        && a.LengthMm == b.LengthMm && a.AngleStartDeg == b.AngleStartDeg && a.AngleEndDeg == b.AngleEndDeg
        && a.WidthMm == b.WidthMm && a.HeightMm == b.HeightMm
        && a.Unit == b.Unit && a.PiecePrice == b.PiecePrice
        && a.HandleHeightMm == b.HandleHeightMm && a.HandleSide == b.HandleSide
        && a.MachiningStartMm == b.MachiningStartMm && a.MachiningEndMm == b.MachiningEndMm && a.GlassShape == b.GlassShape;

    /// <summary>
    /// A per-kilogram price needs a positive weight per metre; without one, the line gets no price
    /// and a warning naming the code. Otherwise the price for the length is computed and converted
    /// to the target currency.
    /// </summary>
    private Money? LinearPrice(string code, Money unitPrice, PriceUnit unit, decimal weightKgPerM, decimal lengthMm) {
        if (unit == PriceUnit.PerKg && weightKgPerM <= 0m) { Warn("Bom_WeightMissing", code); return null; }
        return Convert(LinearPriceCalculator.PriceForLength(unitPrice, unit, weightKgPerM, lengthMm));
    }
}
