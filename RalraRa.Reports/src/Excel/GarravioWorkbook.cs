/*
 * Creates an empty ClosedXML workbook whose author and last-modified-by properties are preset to
 * one fixed name.
 */
using ClosedXML.Excel;

namespace RalraRa.Reports.Excel;

internal static class GarravioWorkbook
{
    public static XLWorkbook Create()
        => new()
        {
            Properties =
            {
                Author = "Garravio",
                LastModifiedBy = "Garravio"
            }
        };
}
