/*
 * Turns a list of rows into a single worksheet and returns the saved workbook as bytes. The first
 * row becomes a bold, frozen header, and columns are sized to fit their contents.
 */
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;

namespace ObreNia.Desktop.Services.UI;

/// <summary>Sade XLSX üretici. Başlık satırı kalın + dondurulmuş, sütunlar
/// içeriğe göre boyutlanır. Ondalıklı hücreler "#,##0.00" ile biçimlenir.</summary>
public static class XlsxWorkbook
{
    public static byte[] Build(string sheetName, IReadOnlyList<IReadOnlyList<object?>> rows)
    {
        using var wb = new XLWorkbook();
        var ws = wb.Worksheets.Add(sheetName);
        for (var r = 0; r < rows.Count; r++)
        {
            var row = rows[r];
            for (var c = 0; c < row.Count; c++)
            {
                // ClosedXML cells are 1-based, so rows[0][0] lands in A1.
                var cell = ws.Cell(r + 1, c + 1);
                switch (row[c])
                {
                    case null: break;
                    case int i: cell.Value = i; break;
                    // Stored as a double, so decimals with more than about 15 significant digits
                    // lose precision.
                    case decimal m: cell.Value = (double)m; cell.Style.NumberFormat.Format = "#,##0.00"; break;
                    case double d: cell.Value = d; cell.Style.NumberFormat.Format = "#,##0.00"; break;
                    // Any other type, dates included, is written as its ToString text.
                    default: cell.Value = row[c]?.ToString(); break;
                }
            }
        }
        if (rows.Count > 0)
        {
            ws.Row(1).Style.Font.Bold = true;
            ws.SheetView.FreezeRows(1);
        }
        ws.Columns().AdjustToContents();

        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }
}
