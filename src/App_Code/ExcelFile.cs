using System;
using System.Data;
using System.IO;
using System.Web;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace EntityLayer.CommonELS
{
    /// <summary>
    /// Sends a report as an .xls download: head rows, column captions, data rows, a total row and
    /// foot rows.
    /// </summary>
    public class ExcelFile
    {
        public void ExportToExcelforExcel(DataTable data, string sheetName, string totalLabel, DataTable head, DataTable foot)
        {
            HSSFWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet(sheetName);
            int r = 0;
            // Head and foot tables supply only their first column, one row each, written into
            // column A.
            foreach (DataRow row in head.Rows)
                sheet.CreateRow(r++).CreateCell(0).SetCellValue(row[0].ToString());
            IRow captions = sheet.CreateRow(r++);
            for (int c = 0; c < data.Columns.Count; c++)
                captions.CreateCell(c).SetCellValue(data.Columns[c].ColumnName);
            // One running sum per column, added to only for numeric columns and non-null cells.
            decimal[] totals = new decimal[data.Columns.Count];
            foreach (DataRow row in data.Rows)
            {
                IRow line = sheet.CreateRow(r++);
                for (int c = 0; c < data.Columns.Count; c++)
                {
                    if (IsNumber(data.Columns[c]) && row[c] != DBNull.Value)
                    {
                        totals[c] += Convert.ToDecimal(row[c]);
                        // Numeric cells are written as numbers. The sum stays in decimal and
                        // becomes a double only when the total row is written.
                        line.CreateCell(c).SetCellValue(Convert.ToDouble(row[c]));
                    }
                    else
                        line.CreateCell(c).SetCellValue(row[c].ToString());
                }
            }
            IRow total = sheet.CreateRow(r++);
            total.CreateCell(0).SetCellValue(totalLabel);
            // Column 0 holds the label, so a numeric first column gets no total.
            for (int c = 1; c < data.Columns.Count; c++)
                if (IsNumber(data.Columns[c]))
                    total.CreateCell(c).SetCellValue(Convert.ToDouble(totals[c]));
            foreach (DataRow row in foot.Rows)
                sheet.CreateRow(r++).CreateCell(0).SetCellValue(row[0].ToString());

            MemoryStream stream = new MemoryStream();
            book.Write(stream);
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = "application/vnd.ms-excel";
            // The sheet name also names the download, e.g. "Generate Transfers.xls".
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + sheetName + ".xls\"");
            response.BinaryWrite(stream.ToArray());
            // Response.End stops the request once the file is sent, so nothing more is written to
            // the response.
            response.End();
        }

        static bool IsNumber(DataColumn column)
        {
            return column.DataType == typeof(decimal) || column.DataType == typeof(int) || column.DataType == typeof(long) || column.DataType == typeof(double);
        }
    }
}
