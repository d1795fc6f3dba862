using System.Data;
using System.IO;
using System.Web;

/// <summary>
/// Writes a table to a text file, one line a row, at a path relative to the current page.
/// </summary>
public class GenericMethod
{
    public void WriteFile(DataTable table, string path, bool append)
    {
        string file = HttpContext.Current.Server.MapPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        using (StreamWriter writer = new StreamWriter(file, append))
            foreach (DataRow row in table.Rows)
                writer.WriteLine(string.Concat(row.ItemArray));
    }

    public void AppendFile(DataTable table, string path, bool append)
    {
        WriteFile(table, path, append);
    }
}
