// Stand-in for the DevExpress grid exporter, which can't be had here: it sends the grid's columns and
// rows, as filtered and sorted, as a download. XLS through NPOI; CSV, RTF and a plain PDF written here.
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

        // A plain PDF: landscape A4 pages of Courier text, one line a row, the columns separated by " | ".
        public void WritePdfToResponse()
        {
            List<object[]> values;
            var lines = Table(out values).Select(l => string.Join(" | ", l)).ToList();
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>" };
            var kids = new List<string>();
            for (int at = 0; at == 0 || at < lines.Count; at += 60)
            {
                var text = new StringBuilder("BT /F1 6 Tf 20 570 Td 9 TL\n");
                foreach (var line in lines.Skip(at).Take(60))
                    text.Append("(" + line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n");
                text.Append("ET");
                objects.Add("<< /Length " + Encoding.GetEncoding(1252).GetByteCount(text.ToString()) + " >>\nstream\n" + text + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 842 595] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objects.Count) + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            var encoding = Encoding.GetEncoding(1252);
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(encoding.GetByteCount(pdf.ToString()));
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = encoding.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            Send(encoding.GetBytes(pdf.ToString()), "application/pdf", ".pdf");
        }
    }
}
