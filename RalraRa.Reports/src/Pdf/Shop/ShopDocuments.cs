/*
 * Builds the blocks shared by shop documents: the order line, a red box for failed positions, an
 * amber box for unpinned positions, a notice about outdated rules, and the list of position BOMs.
 * Problems adds these blocks to a column in a fixed order: failures, unpinned, then outdated. Each
 * block appears only when it has entries. FailureLines and Boms turn the PdfPosition list into
 * warning strings and BOM records.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using RalraRa.Core.Bom;
using RalraRa.Core.Orders;
using RalraRa.Reports.Bom;

namespace RalraRa.Reports.Pdf.Shop;

#pragma warning disable CA1506 // Документы описываются линейными цепочками QuestPDF

/// <summary>
/// Документы для цеха.
/// </summary>
public static class ShopDocuments
{
    /// <summary>Номер заказа, заказчик и дата строкой.</summary>
    public static void OrderLine(IContainer container, Order order, BomText text)
    {
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(text);

        var parts = new List<string> { text.Format("Pdf_OrderNumber", order.Number) };
        // Customer may be null; a blank name is skipped, and any other name is trimmed.
        if (!string.IsNullOrWhiteSpace(order.Customer?.Name))
        {
            parts.Add(order.Customer.Name.Trim());
        }

        // Short date pattern in the culture of the text, so the format follows the document's
        // language.
        parts.Add(order.Date.ToString("d", text.Culture));
        container.Text(string.Join("  ·  ", parts)).Bold();
    }

    /// <summary>Красить аварию в предупреждение нельзя: другой смысл.</summary>
    public static void Failures(IContainer container, IEnumerable<string> lines, BomText text)
    {
        ArgumentNullException.ThrowIfNull(lines);
        ArgumentNullException.ThrowIfNull(text);

        container.Border(1, Unit.Point).BorderColor(PdfLayout.Error).Background(PdfLayout.ErrorFill)
            .Padding(5).Column(column =>
            {
                column.Item().Text(text["Order_PositionsFailedTitle"]).Bold().FontColor(PdfLayout.Error);
                foreach (string line in lines)
                {
                    column.Item().Text("• " + line).FontColor(PdfLayout.Error);
                }
            });
    }

    public static IReadOnlyList<string> FailureLines(Order order, IEnumerable<PdfPosition> positions, BomText text)
    {
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(positions);
        ArgumentNullException.ThrowIfNull(text);

        // Only positions with at least one reason are included. Each one becomes a
        // PositionFailure, and its warning text is built by text.Warning.
        return positions.Where(p => p.Reasons.Count > 0)
            .Select(p => text.Warning(new PositionFailure(order.Number, p.Position, p.Reasons).ToWarning()))
            .ToList();
    }

    /// <summary>
    /// Блок сигнального цвета между шапкой и таблицей — порядок трём блокам здесь один на все документы.
    /// </summary>
    public static void Problems(ColumnDescriptor column, Order order, IEnumerable<PdfPosition> positions, BomText text)
    {
        ArgumentNullException.ThrowIfNull(column);

        var failures = FailureLines(order, positions, text);
        // The property pattern is also false for null, so an empty or missing list adds nothing.
        if (failures is { Count: > 0 })
        {
            column.Item().Element(c => Failures(c, failures, text));
        }

        // The unpinned check works on the whole order, not on the positions passed in.
        var unpinned = PositionCheck.Unpinned(order);
        if (unpinned is { Count: > 0 })
        {
            column.Item().Element(c => Unpinned(c, unpinned.Select(u => text.Warning(u.ToWarning())), text));
        }

        var outdated = positions.Where(p => p.IsOutdated).Select(p => p.Position).ToList();
        // The notice needs both outdated positions and a snapshot on the order. It shows the
        // snapshot date in local time and the position numbers joined by commas, e.g. "2, 5".
        if (outdated is { Count: > 0 } && order.Snapshot is { } snapshot)
        {
            column.Item().Background(PdfLayout.WarningFill).Padding(5).Text(text.Format(
                "Pdf_RulesOutdated",
                snapshot.TakenAtUtc.ToLocalTime().ToString("d", text.Culture),
                string.Join(", ", outdated)));
        }
    }

    /// <summary>То же для незакреплённых позиций.</summary>
    public static void Unpinned(IContainer container, IEnumerable<string> lines, BomText text)
    {
        ArgumentNullException.ThrowIfNull(lines);
        ArgumentNullException.ThrowIfNull(text);

        container.Border(1, Unit.Point).BorderColor(PdfLayout.Warning).Background(PdfLayout.WarningFill)
            .Padding(5).Column(column =>
            {
                column.Item().Text(text["Order_UnpinnedTitle"]).Bold().FontColor(PdfLayout.Warning);
                foreach (string line in lines)
                {
                    column.Item().Text("• " + line).FontColor(PdfLayout.Warning);
                }
            });
    }

    /// <summary>
    /// Pairs each position number and quantity with its BOM, keeping the order of the input.
    /// </summary>
    public static IReadOnlyList<PositionBom> Boms(IEnumerable<PdfPosition> positions)
    {
        ArgumentNullException.ThrowIfNull(positions);

        // Позиция без BOM ведомость не раздувает.
        return positions.Where(p => p.Bom != null)
            .Select(p => new PositionBom(p.Position, p.Quantity, p.Bom!))
            .ToList();
    }
}
