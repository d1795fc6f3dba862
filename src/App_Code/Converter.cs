using System.Data;
using System.Security;
using System.Text;

namespace BusinessLogicLayer
{
    /// <summary>
    /// Hands a table to a procedure as &lt;rows&gt;&lt;row&gt;&lt;Column&gt;value&lt;/Column&gt;...&lt;/row&gt;&lt;/rows&gt;.
    /// </summary>
    public class Converter
    {
        public string ConvertDataTableToXML(DataTable table)
        {
            // An empty table still gives "<rows></rows>". Only cell values are escaped; column
            // names become tag names as they stand.
            StringBuilder xml = new StringBuilder("<rows>");
            foreach (DataRow row in table.Rows)
            {
                xml.Append("<row>");
                // A DBNull cell becomes an empty element, because DBNull converts to an empty
                // string.
                foreach (DataColumn column in table.Columns)
                    xml.Append("<" + column.ColumnName + ">" + SecurityElement.Escape(row[column].ToString()) + "</" + column.ColumnName + ">");
                xml.Append("</row>");
            }
            return xml.Append("</rows>").ToString();
        }
    }
}
