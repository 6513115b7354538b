/*
 * Supplies MySQL connector objects to the TalderexDbConnection base and builds the connection
 * string from separate properties. Every property setter clears ConnectionString, and the getter
 * rebuilds it from the current fields the next time it is read. The class also looks up tables,
 * views and routines of the current database in information_schema. It moves data in bulk by
 * writing a reader to a comma-separated file that BulkLoadDataInFile then loads with LOAD DATA
 * INFILE, using the same quoting and escaping.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using MySql.Data.MySqlClient;

namespace Jalmevik.Data
{
    public class MariaDB : TalderexDbConnection
    {
        protected override DbConnection GetConnection()
        {
            return new MySqlConnection();
        }

        protected override DbDataAdapter GetDataAdapter(DbCommand command)
        {
            return new MySqlDataAdapter(command as MySqlCommand);
        }

        string __server = "localhost";
        /// <summary>
        /// Accepts either host or host:port. The text after the first colon must parse as an
        /// integer from 0 to 65535, or ArgumentOutOfRangeException is thrown, and it replaces Port:
        /// "localhost:3307" sets Server to localhost and Port to 3307. A null value throws
        /// ArgumentNullException.
        /// </summary>
        public string Server
        {
            get
            {
                return this.__server;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                int n = value.IndexOf(':');
                if (n != -1)
                {
                    var s = value.Substring(0, n);
                    var p = value.Substring(n + 1);
                    int port;
                    if (!(int.TryParse(p, out port) && port >= 0) || port > 65535)
                        throw new ArgumentOutOfRangeException();
                    this.__server = s;
                    this.__port = port;
                }
                else
                    this.__server = value;
                this.ConnectionString = null;
            }
        }

        int __port = 3306;
        /// <summary>
        /// Uses the same range check as the port part of Server.
        /// </summary>
        public int Port
        {
            get
            {
                return this.__port;
            }
            set
            {
                if (value < 0 || value > 65535)
                    throw new ArgumentOutOfRangeException();
                this.__port = value;
                this.ConnectionString = null;
            }
        }

        string __username = null;
        public string Username
        {
            get
            {
                return this.__username;
            }
            set
            {
                this.__username = value;
                this.ConnectionString = null;
            }
        }

        string __password = null;
        public string Password
        {
            get
            {
                return this.__password;
            }
            set
            {
                this.__password = value;
                this.ConnectionString = null;
            }
        }

        string __database = null;
        public string Database
        {
            get
            {
                return this.__database;
            }
            set
            {
                this.__database = value;
                this.ConnectionString = null;
            }
        }

        string __option = null;
        public string Option
        {
            get
            {
                return this.__option;
            }
            set
            {
                this.__option = value;
                this.ConnectionString = null;
            }
        }

        /// <summary>
        /// When no string is cached, the getter writes Data Source and Port, then User ID, Password
        /// and Database only when each is set, and appends Option as it stands. Option must
        /// therefore carry its own key=value pairs and separators. With the defaults the result is
        /// "Data Source=localhost;Port=3306;".
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                if (base.ConnectionString == null)
                {
                    var cs = "Data Source=" + this.Server + ";";
                    cs = cs + "Port=" + this.Port + ";";
                    if (this.Username != null) cs = cs + "User ID=" + this.Username + ";";
                    if (this.Password != null) cs = cs + "Password=" + this.Password + ";";
                    if (this.Database != null) cs = cs + "Database=" + this.Database + ";";
                    if (this.Option != null) cs = cs + this.Option;
                    base.ConnectionString = cs;
                }
                return base.ConnectionString;
            }
            set
            {
                base.ConnectionString = value;
            }
        }

        /// <summary>
        /// type: "P" a procedure, "V" a view, "U" or "TABLE" a base table, anything else any
        /// table, view or routine of the current database.
        /// </summary>
        public override bool ExistsObject(string name, string type)
        {
            string sql;
            // The type is trimmed and upper-cased, so "p" and " P " both choose the routine query;
            // a null type throws. Only objects in the connection's current database() are
            // searched, and the default case matches either a table or a routine.
            switch (type.Trim().ToUpper())
            {
                case "P":
                    sql = "select routine_name from information_schema.ROUTINES where routine_name = @name and routine_schema = database()";
                    break;
                case "V":
                    sql = "select table_name from information_schema.VIEWS where table_name = @name and table_schema = database()";
                    break;
                case "U":
                case "TABLE":
                    sql = "select table_name from information_schema.TABLES where table_name = @name and table_schema = database() and table_type = 'BASE TABLE'";
                    break;
                default:
                    sql = "select table_name from information_schema.TABLES where table_name = @name and table_schema = database()"
                        + " union select routine_name from information_schema.ROUTINES where routine_name = @name and routine_schema = database()";
                    break;
            }
            // The trimmed name is bound as a parameter, and the method returns true when the query
            // yields at least one row.
            using (var command = new MySqlCommand(sql, BaseConnection as MySqlConnection))
            {
                command.Parameters.AddWithValue("@name", name.Trim());
                using (var reader = command.ExecuteReader())
                    return reader.Read();
            }
        }

        // With a ReturnValue parameter MySql.Data calls the routine as a function, not a procedure.
        protected override bool CreateProcedureReturnParameter(DbCommand cmd)
        {
            return false;
        }

        public void BulkSelectIntoOutFile(
            string sql,
            ref string datafilename,
            out string fields)
        {
            // The reader obtained from GetReader is disposed once the file has been written.
            using (var dr = this.GetReader(sql))
                BulkSelectIntoOutFile(dr, ref datafilename, out fields);
        }

        /// <summary>
        /// Writes one line per row, with fields separated by commas, each non-null value in single
        /// quotes and NULL written as \N. Inside the quotes a backslash is doubled, a quote becomes
        /// \' and a newline gets a backslash before it, matching the ENCLOSED BY and ESCAPED BY
        /// clauses in BulkLoadDataInFile. fields receives the backquoted column list for that
        /// statement's column clause.
        /// </summary>
        public static void BulkSelectIntoOutFile(
            IDataReader dr,
            ref string datafilename,
            out string fields)
        {
            var sb = new System.Text.StringBuilder(1024);
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (i != 0) sb.Append(',');
                sb.Append('`');
                sb.Append(dr.GetName(i));
                sb.Append('`');
            }
            fields = sb.ToString();

            // A null or empty datafilename gets a new temp file from Path.GetTempFileName, and the
            // chosen path is handed back through the ref parameter at the end.
            var filename =
                string.IsNullOrEmpty(datafilename) ?
                Path.GetTempFileName() :
                datafilename;
            // The file is overwritten rather than appended to, through a 10 MB write buffer.
            using (var sw = new StreamWriter(
                filename, false, Talderex.DefaultEncoding,
                10 * 1024 * 1024))
            while (dr.Read())
            {
                for (int i = 0; i < dr.FieldCount; i++)
                {
                    if (i != 0) sw.Write(',');
                    if (dr.IsDBNull(i))
                    {
                        sw.Write("\\N");
                    }
                    else if (dr.GetDataTypeName(i) == "BIT")
                    {
                        // A column whose provider type name is BIT is written as a single raw
                        // character, 0x01 or 0x00, inside quotes instead of as text.
                        sw.Write('\'');
                        sw.Write(dr.GetBoolean(i) ? (char)1 : '\0');
                        sw.Write('\'');
                    }
                    else
                    {
                        sw.Write('\'');
                        // DateTime values are written with the yyyy-MM-dd HH:mm:ss.fff pattern,
                        // which keeps milliseconds; every other value uses ToString.
                        var value =
                            (dr[i] is DateTime ? dr.GetDateTime(i).ToString("yyyy-MM-dd HH:mm:ss.fff") : dr[i].ToString())
                            .Replace("\\", "\\\\")
                            .Replace("'", "\\'")
                            .Replace("\n", "\\\n");
                        sw.Write(value);
                        sw.Write('\'');
                    }
                }
                sw.Write('\n');
            }

            datafilename = filename;
        }

        /// <summary>
        /// Uses REPLACE INTO, so a row whose unique key already exists replaces the stored row. The
        /// path gets forward slashes and doubled single quotes to fit inside the quoted literal,
        /// backticks in the table name are doubled, and the file is read as gbk.
        /// </summary>
        public void BulkLoadDataInFile(
            string tablename, string fields, string datafilename)
        {
            this.Execute(
@"
LOAD DATA INFILE '{0}'
REPLACE INTO TABLE `{1}`
CHARACTER SET gbk
FIELDS TERMINATED BY ',' ENCLOSED BY '''' ESCAPED BY '\\'
LINES TERMINATED BY '\n'
({2})
",
            datafilename.Replace('\\', '/').Replace("'", "''"),
            tablename == null ? null : tablename.Replace("`", "``"), fields);
        }
    }
}
