// Stand-in back end: writes the Excel exports (ClosedXML), one sheet with a header row.
using ClosedXML.Excel;

namespace QuanoRia.Royalty.Server
{
    public static class Excel
    {
        public static IResult Workbook(string fileName, string sheetName, string[] header, IEnumerable<XLCellValue[]> rows)
        {
            using var workbook = new XLWorkbook();
            var sheet = workbook.AddWorksheet(sheetName);
            for (var c = 0; c < header.Length; c++)
                sheet.Cell(1, c + 1).Value = header[c];
            var row = 2;
            foreach (var values in rows)
            {
                for (var c = 0; c < values.Length; c++)
                    sheet.Cell(row, c + 1).Value = values[c];
                row++;
            }
            sheet.Row(1).Style.Font.Bold = true;
            sheet.Columns().AdjustToContents();
            using var stream = new MemoryStream();
            workbook.SaveAs(stream);
            return Results.File(stream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName);
        }
    }
}
