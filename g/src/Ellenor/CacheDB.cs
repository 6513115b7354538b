/*
 * Keeps one SQLite connection and runs SQL text against it. Connect opens a database file named
 * after dbName in the current working directory, creating the file if needed. Execute runs
 * statements that return no rows, and Query turns a result set into a JSON-style string. Connect
 * must run before Execute or Query, since the constructor only creates an unopened connection.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Data.Common;
using System.IO;

namespace Ellenor
{
    class CacheDB
    {
        private SQLiteConnection conn = null;

        public CacheDB()
        {
            conn = new SQLiteConnection();
        }

        public void Connect(string dbName)
        {
            // An open connection has to be closed before its connection string can be changed, so
            // calling Connect again moves the object to the new file.
            Close();

            // For example, dbName "cache" gives "<current directory>\cache.db".
            string dbPath = Directory.GetCurrentDirectory() + "\\" + dbName + ".db";
            if (!File.Exists(dbPath)) SQLiteConnection.CreateFile(dbPath);
            SQLiteConnectionStringBuilder csBuilder = new SQLiteConnectionStringBuilder();
            csBuilder.DataSource = dbPath;
            conn.ConnectionString = csBuilder.ToString();
            conn.Open();
        }

        public void Close()
        {
            if (conn.State == ConnectionState.Open) conn.Close();
        }

        public int Execute(string commandText)
        {
            int x = 0;
            using (SQLiteCommand sqlCmd = new SQLiteCommand(commandText, conn))
            {
                try
                {
                    x = sqlCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // Errors are shown to the user and then swallowed, so a failed command returns
                    // 0 just like a command that changed no rows.
                    MessageBox.Show(e.Message);
                }
            }
            return x;
        }

        public string Query(string commandText)
        {
            string result = string.Empty;

            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(commandText, conn))
            {
                DataTable dt = new DataTable();
                adapter.Fill(dt);

                String rowsName = "rows";
                // Both counts are used to skip the final comma.
                Int32 columnCount = dt.Columns.Count;
                Int32 rowCount = dt.Rows.Count;
                String rowsContent = "[";

                foreach (DataRow dr in dt.Rows)
                {
                    rowsContent += "{";
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // Every value is written as a quoted string whatever its column type, so
                        // two columns give {"id":"1","name":"a"}.
                        rowsContent += "\"" + dc.ColumnName + "\":\"" + dr[dc] + "\"";
                        if (dc != dt.Columns[columnCount - 1]) { rowsContent += ","; }
                    }

                    rowsContent += "}";
                    // With no rows the loop body never runs, so the index of -1 is never read and
                    // the result is {"rows":[]}.
                    if (dr != dt.Rows[rowCount - 1]) { rowsContent += ","; }
                }

                rowsContent += "]";
                result = "{\"" + rowsName + "\":" + rowsContent + "}";
            }

            return result;
         }
    }
}
