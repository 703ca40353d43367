/*
 * Turns calculation changes into readable text. List renders one bullet per change through Line,
 * keeps at most MaxLines of them and adds a count of the remainder. Line picks a description by
 * change kind and wraps it with the change's position. For BOM line changes, Values chooses
 * between a short size-only form and a full before/after rendering built by Describe.
 */
using System.Globalization;
using RalraRa.Core.Bom;
using RalraRa.Core.Snapshots;
using RalraRa.Reports.Bom;

namespace RalraRa.Reports.Orders;

/// <summary>
/// გაანგარიშების ცვლილებების საჩვენებო ტექსტი.
/// </summary>
public static class CalculationChangeText
{
    /// <summary>
    /// Caps the bullets in List; for example, 35 changes give 30 bullets plus one extra line
    /// formatted with 5.
    /// </summary>
    public const int MaxLines = 30;

    /// <summary>პოზიციების ცვლილებების ჩამონათვალი — ერთი სტრიქონი, ავტომატიკით აღწერილი.</summary>
    public static string List(IReadOnlyCollection<CalculationChange> changes, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(changes);
        BomText text = new(culture);
        // Take runs before Select, so only the kept changes are rendered, in the collection's
        // enumeration order.
        List<string> lines = [.. changes.Take(MaxLines).Select(c => $"• {Line(c, text)}")];
        // The overflow line uses the full count minus the cap, so it reports exactly how many
        // changes were left out.
        if (changes.Count > MaxLines)
        {
            lines.Add(text.Format("Order_ChangeMore", changes.Count - MaxLines));
        }

        return string.Join('\n', lines);
    }

    public static string Line(CalculationChange change, BomText text)
    {
        ArgumentNullException.ThrowIfNull(change);
        ArgumentNullException.ThrowIfNull(text);
        // For line changes the element name comes from the old line, or from the new one when
        // nothing existed before. Kinds not listed fall back to the failure text.
        string description = change.Kind switch
        {
            CalculationChangeKind.Line => $"{text.Element(change.Old ?? change.New!)}: {Values(change.Old, change.New, text)}",
            CalculationChangeKind.Material => $"{change.Code}: {change.OldText} → {change.NewText}",
            CalculationChangeKind.Drawing => text["Order_ChangeDrawing"],
            _ => text["Order_ChangeFailure"],
        };
        return text.Format("Order_ChangePosition", change.Position, description);
    }

    /// <summary>
    /// The short form applies only when both lines have a length and copying old with the new
    /// length and areas gives a value equal to new. That means nothing else changed, so it renders
    /// as "code oldSize → newSize".
    /// </summary>
    private static string Values(BomLine? old, BomLine? now, BomText text)
    {
        // შეიცვალა მხოლოდ სიგრძე (და მასზე დამოკიდებული ფართობი).
        if (old?.LengthMm is not null && now?.LengthMm is not null
            && old with { LengthMm = now.LengthMm, AreaM2 = now.AreaM2, BillableAreaM2 = now.BillableAreaM2 } == now)
        {
            return $"{old.Code} {text.Size(old)} → {text.Size(now)}";
        }

        // A missing side shows as "—", so an added line reads "— → …" and a removed one "… → —".
        string before = old is null ? "—" : Describe(old, text);
        string after = now is null ? "—" : Describe(now, text);
        return $"{before} → {after}";
    }

    /// <summary>
    /// Joins the code, size, angles, quantity, glass area and handle height with spaces, leaving
    /// out any part that is empty.
    /// </summary>
    private static string Describe(BomLine line, BomText text)
    {
        List<string> parts = [line.Code];
        string size = text.Size(line);
        if (size is { Length: > 0 })
        {
            parts.Add(size);
        }

        string angles = text.Angles(line);
        if (angles is { Length: > 0 })
        {
            parts.Add($"({angles})");
        }

        // Hardware always shows its quantity; other groups show it only when it is not 1.
        if (line.Group == BomGroup.Hardware || line.Quantity != 1)
        {
            parts.Add($"× {text.Quantity(line)}");
        }

        if (line.Group == BomGroup.Glass)
        {
            parts.Add($"({text.Area(line)} m²)");
        }

        if (line.HandleHeightMm is { } height)
        {
            parts.Add($"H={text.Mm(height)}");
        }

        // The filter also drops an empty code, so no doubled spaces appear.
        return string.Join(' ', parts.Where(p => p.Length > 0));
    }
}
