// Stand-in for the DevExpress grid exporter, which can't be had here: it sends the grid's columns and
// rows, as filtered and sorted, as a download. XLS through NPOI, PDF through PdfPig; CSV and RTF written here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using NPOI.HSSF.UserModel;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace DevExpress.Web.ASPxGridView.Export
{
    public class ASPxGridViewExporter : Control
    {
        public string GridViewID { get; set; }

        List<string[]> Table(out List<object[]> values)
        {
            var grid = (ASPxGridView)NamingContainer.FindControl(GridViewID);
            var columns = grid.DataColumns.ToList();
            values = grid.VisibleRows().Cast<DataRowView>().Select(r => columns.Select(c => r[c.FieldName]).ToArray()).ToList();
            var lines = new List<string[]> { columns.Select(c => c.Caption ?? c.FieldName).ToArray() };
            lines.AddRange(values.Select(r => r.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray()));
            return lines;
        }

        void Send(byte[] data, string contentType, string extension)
        {
            var response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = contentType;
            response.AddHeader("Content-Disposition", "attachment; filename=" + GridViewID + extension);
            response.BinaryWrite(data);
            response.End();
        }

        public void WriteXlsToResponse()
        {
            List<object[]> values;
            var lines = Table(out values);
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet(GridViewID);
            for (int r = 0; r < lines.Count; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < lines[r].Length; c++)
                {
                    object v = r == 0 ? null : values[r - 1][c];
                    if (v is decimal || v is int || v is long || v is double) row.CreateCell(c).SetCellValue(Convert.ToDouble(v));
                    else row.CreateCell(c).SetCellValue(lines[r][c]);
                }
            }
            var stream = new MemoryStream();
            book.Write(stream);
            Send(stream.ToArray(), "application/vnd.ms-excel", ".xls");
        }

        public void WriteCsvToResponse()
        {
            List<object[]> values;
            var csv = string.Concat(Table(out values).Select(line => string.Join(",", line.Select(v =>
                v.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? v : "\"" + v.Replace("\"", "\"\"") + "\"")) + "\r\n"));
            Send(Encoding.UTF8.GetBytes(csv), "text/csv", ".csv");
        }

        public void WriteRtfToResponse()
        {
            List<object[]> values;
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\fs16" + "\n");
            foreach (var line in Table(out values))
            {
                rtf.Append(@"\trowd");
                for (int c = 1; c <= line.Length; c++) rtf.Append(@"\cellx" + c * 1400);
                foreach (var v in line)
                    rtf.Append(@"\pard\intbl " + string.Concat(v.Select(ch => ch == '\\' || ch == '{' || ch == '}' ? "\\" + ch : ch > 127 ? @"\u" + (int)ch + "?" : ch.ToString())) + @"\cell");
                rtf.Append("\\row\n");
            }
            Send(Encoding.ASCII.GetBytes(rtf.Append("}").ToString()), "application/rtf", ".rtf");
        }

        // Landscape A4 pages through PdfPig: one line a row in Courier, the columns separated by " | ".
        public void WritePdfToResponse()
        {
            List<object[]> values;
            var lines = Table(out values).Select(l => string.Join(" | ", l)).ToList();
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Courier);
            for (int at = 0; at == 0 || at < lines.Count; at += 60)
            {
                var page = builder.AddPage(PageSize.A4, false);
                for (int i = 0; at + i < lines.Count && i < 60; i++)
                    page.AddText(lines[at + i], 6, new PdfPoint(20, 570 - 9 * i), font);
            }
            Send(builder.Build(), "application/pdf", ".pdf");
        }
    }
}
