/*
 * Builds the glass-unit order PDF for an order. Create folds the positions' bills of materials
 * into a single GlassOrder, and that one object feeds both the per-pane table in Lines and the
 * per-formula summary in Totals, so the two always describe the same data. Every label is looked
 * up by key in the context's text resource. GlassName turns a catalog code into the display name
 * used in both tables, and ShapeText summarises a shaped pane's outline. Generate only renders the
 * document that Create describes.
 */
namespace RalraRa.Reports.Pdf.Shop;


using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

using RalraRa.Core.Bom;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Core.Snapshots;
using RalraRa.Drawing;
using RalraRa.Reports.Bom;

/// <summary>Заказ на стеклопакеты: по строке на стекло, под фигурным стеклом — эскиз формы; в конце итоги по составам стекла.</summary>
public static class GlassOrderDocument
{
	/// <inheritdoc cref="Create(Order, IReadOnlyList{PdfPosition}, OrderCatalog, PdfDocumentContext)" />
	public static byte[] Generate(Order order, IReadOnlyList<PdfPosition> positions, OrderCatalog orderCatalog, PdfDocumentContext context) =>
		Create(order, positions, orderCatalog, context).GeneratePdf();

	/// <summary>PDF заказа на стеклопакеты.</summary>
	public static IDocument Create(Order order, IReadOnlyList<PdfPosition> positions, OrderCatalog orderCatalog, PdfDocumentContext context)
	{
		// The checks run before any work, so a null argument fails before the glass order is
		// built.
		ArgumentNullException.ThrowIfNull(order);
		ArgumentNullException.ThrowIfNull(positions);
		ArgumentNullException.ThrowIfNull(orderCatalog);
		ArgumentNullException.ThrowIfNull(context);

		var catalog = orderCatalog.Catalog;
		// Built once here and shared by the lines table and the totals block, so neither
		// recomputes the aggregation.
		var glass = GlassOrder.Build(ShopDocuments.Boms(positions));
		var text = context.Text;
		var title = text["Pdf_Glass_Title"];

		// The document title is the localized title, a space and the order number, while the page
		// heading shows the title alone.
		return PdfLayout.Create(context, $"{title} {order.Number}", document =>
			PdfLayout.Page(document, context, title, landscape: false, content =>
				content.Column(column =>
				{
					column.Spacing(6);
					column.Item().Element(c => ShopDocuments.OrderLine(c, order, text));
					ShopDocuments.Problems(column, order, positions, text);
					column.Item().Element(c => Lines(c, glass, catalog, text));
					// ShowEntire keeps the totals block from being split across pages; if it does
					// not fit in the remaining space, it moves whole to the next page.
					column.Item().ShowEntire().Element(c => Totals(c, glass, catalog, text));
				})));
	}

	/// <summary>Название стекла: «толщина · название каталога»; если название пусто или совпадает с толщиной — только толщина. Стекла нет в каталоге — артикул как есть; пустой артикул — «состав не выбран».</summary>
	public static string GlassName(string code, ConstructionCatalog catalog, BomText text)
	{
		ArgumentNullException.ThrowIfNull(catalog);
		ArgumentNullException.ThrowIfNull(text);

		// A blank or whitespace-only code never reaches the catalog lookup and gets the "not
		// selected" label instead.
		if (string.IsNullOrWhiteSpace(code))
			return text["Pdf_Glass_NotSelected"];

		var glass = catalog.FindGlass(code);
		if (glass is null)
			return code;

		var thickness = PdfPosition.GlassText(glass);

		// The name is trimmed before the comparison, so a name that differs from the thickness
		// text only by surrounding spaces still collapses to the thickness alone; otherwise the
		// result is "thickness · name".
		return string.IsNullOrWhiteSpace(glass.Name) || glass.Name.Trim() == thickness
			? thickness
			: $"{thickness} · {glass.Name.Trim()}";
	}

	/// <summary>Таблица стёкол заказа; у фигурного стекла под названием — сводка формы и эскиз.</summary>
	private static void Lines(IContainer container, GlassOrder glass, ConstructionCatalog catalog, BomText text) =>
		container.Table(table =>
		{
			// Eight columns: a fixed 10 mm number column, then the remaining width shared in the
			// ratio 2.6 : 1.6 : 1 : 1 : 0.8 : 1 : 1. Each row below must add exactly eight cells
			// in this order, or later cells shift into the wrong columns.
			table.ColumnsDefinition(c =>
			{
				c.ConstantColumn(10, Unit.Millimetre);
				c.RelativeColumn(2.6f);
				c.RelativeColumn(1.6f);
				c.RelativeColumn(1f);
				c.RelativeColumn(1f);
				c.RelativeColumn(0.8f);
				c.RelativeColumn(1f);
				c.RelativeColumn(1f);
			});
			table.Header(h =>
			{
				h.Cell().Element(PdfLayout.HeaderCell).Text("№");
				h.Cell().Element(PdfLayout.HeaderCell).Text(text["Pdf_Glass_Formula"]);
				h.Cell().Element(PdfLayout.HeaderCell).Text(text["Pdf_Glass_PositionField"]);
				h.Cell().Element(PdfLayout.HeaderCell).AlignRight().Text(text["Pdf_WidthMm"]);
				h.Cell().Element(PdfLayout.HeaderCell).AlignRight().Text(text["Pdf_HeightMm"]);
				h.Cell().Element(PdfLayout.HeaderCell).AlignRight().Text(text["Pdf_Qty"]);
				h.Cell().Element(PdfLayout.HeaderCell).AlignRight().Text(text["Pdf_Glass_PaneArea"]);
				h.Cell().Element(PdfLayout.HeaderCell).AlignRight().Text(text["Pdf_Glass_TotalArea"]);
			});
			// Row numbers start at 1 and follow the order of glass.Lines.
			var index = 1;
			foreach (var line in glass.Lines)
			{
				table.Cell().Element(PdfLayout.Cell).Text((index++).ToString(text.Culture)).FontColor(PdfLayout.Muted);
				table.Cell().Element(PdfLayout.Cell).Column(name =>
				{
					name.Item().Text(GlassName(line.Code, catalog, text));
					// When an inner size is present, a stepped-unit note with the inner width and
					// height goes under the name.
					if (line.Inner is var (innerWidth, innerHeight))
						name.Item().Text(text.Format("Pdf_Glass_Stepped", text.Mm(innerWidth), text.Mm(innerHeight)))
							.Bold().FontColor(PdfLayout.Accent);
					if (line.Shape is { } shape)
					{
						name.Item().Text(ShapeText(shape, text)).Bold().FontColor(PdfLayout.Accent);
						// The sketch is drawn at 220 by 120 and then scaled to 45 mm wide; if no
						// SVG comes back, only the text summary of the shape is shown.
						var svg = GlassSketch.Svg(shape, line.WidthMm, line.HeightMm, 220, 120);
						if (svg is not null)
							name.Item().Width(45, Unit.Millimetre).Svg(svg).FitWidth();
					}
				});
				// When the line has a field number, the cell shows the position together with the
				// field and pane label from BomText.FieldNumber; otherwise it shows the position
				// only.
				table.Cell().Element(PdfLayout.Cell).Text(
					line.FieldNo is { } fieldNo
						? text.Format("Pdf_Glass_PositionFieldValue", line.Position, BomText.FieldNumber(fieldNo, line.PaneNo))
						: text.Format("Pdf_Position", line.Position));
				table.Cell().Element(PdfLayout.Cell).AlignRight().Text(text.Mm(line.WidthMm)).Bold();
				table.Cell().Element(PdfLayout.Cell).AlignRight().Text(text.Mm(line.HeightMm)).Bold();
				table.Cell().Element(PdfLayout.Cell).AlignRight().Text(line.Quantity.ToString(text.Culture)).Bold();
				table.Cell().Element(PdfLayout.Cell).AlignRight().Text(Area(text, line.AreaM2));
				table.Cell().Element(PdfLayout.Cell).AlignRight().Text(Area(text, line.TotalAreaM2));
			}
		});

	/// <summary>Итоги по составам стекла заказа</summary>
	private static void Totals(IContainer container, GlassOrder glass, ConstructionCatalog catalog, BomText text) =>
		container.PaddingTop(6).Column(column =>
		{
			column.Item().Text(text["Pdf_Glass_TotalsTitle"]).Bold().FontSize(11)
				.FontColor(PdfLayout.Accent);
			column.Item().Table(table =>
			{
				table.ColumnsDefinition(c =>
				{
					c.RelativeColumn(3);
					c.RelativeColumn();
					c.RelativeColumn();
				});
				table.Header(h =>
				{
					h.Cell().Element(PdfLayout.HeaderCell).Text(text["Pdf_Glass_Formula"]);
					h.Cell().Element(PdfLayout.HeaderCell).AlignRight().Text(text["Pdf_Glass_Panes"]);
					h.Cell().Element(PdfLayout.HeaderCell).AlignRight().Text(text["Pdf_Glass_TotalArea"]);
				});
				foreach (var total in glass.Totals)
				{
					table.Cell().Element(PdfLayout.Cell).Text(GlassName(total.Code, catalog, text));
					table.Cell().Element(PdfLayout.Cell).AlignRight().Text(total.Panes.ToString(text.Culture));
					table.Cell().Element(PdfLayout.Cell).AlignRight().Text(Area(text, total.AreaM2));
				}
				// The footer row prints the order-level Panes and AreaM2 taken from GlassOrder
				// rather than adding up the rows here.
				table.Cell().BorderTop(0.8f).BorderColor(PdfLayout.Accent).PaddingTop(2).Text(text["Order_Total"]).Bold();
				table.Cell().BorderTop(0.8f).BorderColor(PdfLayout.Accent).PaddingTop(2).AlignRight()
					.Text(glass.Panes.ToString(text.Culture)).Bold();
				table.Cell().BorderTop(0.8f).BorderColor(PdfLayout.Accent).PaddingTop(2).AlignRight()
					.Text(Area(text, glass.AreaM2)).Bold();
			});
		});

	/// <summary>Короткая сводка формы для строки заказа: высоты левой и правой сторон, мм</summary>
	public static string ShapeText(string shape, BomText text)
	{
		ArgumentNullException.ThrowIfNull(text);

		// The shape string is parsed into a contour, and SideHeights gives its left and right side
		// heights in millimetres.
		var contour = GlassOutline.Parse(shape);
		(decimal Left, decimal Right) heights = GlassOutline.SideHeights(contour);
		return text.Format("Pdf_Glass_Shaped", text.Mm(heights.Left), text.Mm(heights.Right));
	}

	/// <summary>
	/// Rounds to three decimals with midpoints away from zero, so 1.2345 becomes 1.235, not 1.234.
	/// The value is then always printed with three decimals and the culture's separator, so 2.5
	/// prints as 2.500.
	/// </summary>
	private static string Area(BomText text, decimal m2) =>
		Math.Round(m2, 3, MidpointRounding.AwayFromZero).ToString("0.000", text.Culture);
}
