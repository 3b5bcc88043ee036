using System.Collections.Generic;
using System.Data;

namespace RennoZa.Common.SQLite3
{
    /// <summary>
    /// Copies whole tables between two stores of the same layout; used by the stores' DropData
    /// (export to a file) and ImportData (replace from a file).
    /// </summary>
    internal static class SQLite3Transfer
    {
        /// <summary>
        /// Every row of each table in source replaces the rows of the same table in target.
        /// </summary>
        public static void CopyTables(SQLite3Base source, SQLite3Base target, params string[] tables)
        {
            foreach (string table in tables)
            {
                DataTable dt = source.executeDataQuery("select * from " + table + ";");
                if (dt == null)
                    continue;
                target.BeginTransaction();
                target.executeCommand("delete from " + table + ";");
                foreach (DataRow row in dt.Rows)
                {
                    List<string> cols = new List<string>();
                    Dictionary<string, string> pars = new Dictionary<string, string>();
                    foreach (DataColumn col in dt.Columns)
                    {
                        if (row.IsNull(col))
                            continue;
                        cols.Add(col.ColumnName);
                        pars.Add("@p" + pars.Count, row[col].ToString());
                    }
                    target.executeCommand("insert into " + table + " (" + SQLite3Base.combineStringsComma(cols) + ") values ("
                        + SQLite3Base.combineStringsComma(new List<string>(pars.Keys)) + ");", pars);
                }
                target.Commit();
            }
        }
    }
}
