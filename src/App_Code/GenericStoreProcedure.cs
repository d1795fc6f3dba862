using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// Runs a stored procedure whose parameters come as "name|type|size|value|direction" entries.
/// </summary>
public class GenericStoreProcedure
{
    public enum ParamDBType { Varchar, DateTime }

    public enum ParamType { Input }

    public DataSet Procedure_DataSet(string[] parameters, string procName)
    {
        DataSet ds = new DataSet();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand(procName, con);
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (string entry in parameters)
            {
                // Null entries are skipped, so a caller may leave unused array slots empty.
                if (entry == null) continue;
                string[] p = entry.Split('|');
                // Every entry needs all five fields, e.g. "Name|varchar|50|x|Input". The type name
                // is matched ignoring case; the direction name is matched with case.
                SqlParameter param = cmd.Parameters.Add("@" + p[0], (SqlDbType)Enum.Parse(typeof(SqlDbType), p[1], true), int.Parse(p[2]));
                param.Value = p[3];
                param.Direction = (ParameterDirection)Enum.Parse(typeof(ParameterDirection), p[4]);
            }
            new SqlDataAdapter(cmd).Fill(ds);
        }
        return ds;
    }
}
