/*
 * Supplies System.Data.SQLite objects to the TalderexDbConnection base and adds helpers specific
 * to SQLite. The object and column checks query sqlite_master, placing values into SQL literals
 * after doubling their single quotes. ExecuteSQLFile runs a script line by line inside one
 * transaction. DataReaderToInsertSQL turns every row of a reader into an insert statement,
 * optionally preceded by a delete or written as insert or replace, and returns the whole script as
 * one string.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Data.SQLite;

namespace Jalmevik.Data
{
    public class SQLite : TalderexDbConnection
    {
        private string sqlitedbfile;
        /// <summary>
        /// Setting the path also replaces ConnectionString with a data source that points at that
        /// file.
        /// </summary>
        public string DBFile { get { return this.sqlitedbfile; } set { this.sqlitedbfile = value; this.ConnectionString = "data source=" + this.sqlitedbfile; } }

        protected override DbConnection GetConnection()
        {
            return new SQLiteConnection();
        }

        protected override DbDataAdapter GetDataAdapter(DbCommand command)
        {
            return new SQLiteDataAdapter(command as SQLiteCommand);
        }

        /// <summary>
        /// Doubles single quotes so that the value can sit inside a '...' literal; null stays null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// sqlite_master stores its type values in lowercase, and SQLite's LIKE ignores ASCII case,
        /// so "TABLE" still matches 'table'.
        /// </summary>
        public bool ExistsObject(string name)
        {
            return this.ExistsObject(name, "TABLE");
        }

        public override bool ExistsObject(string name, string type)
        {
            string as_sql = string.Empty;

            // type is used as a LIKE pattern, so % or _ in it act as wildcards. The name is
            // compared with both sides upper-cased, which makes that match ignore case.
            as_sql = string.Format("select name from sqlite_master where type like '{0}' and upper(name) = '{1}'", EscapeLiteral(type), EscapeLiteral(name.ToUpper()));

            return this.Exists(as_sql);
        }

        /// <summary>
        /// VACUUM rebuilds the database file so that its free pages are given back.
        /// </summary>
        public virtual void CompressDatabase()
        {
            this.Execute("VACUUM");
        }

        public virtual bool TBColumnExists(string tbname, string colname)
        {
            string ls_return = string.Empty, ls_sql = string.Empty;

            colname = colname.Trim();
            tbname = tbname.Trim();

            // Searches the CREATE text of a table named exactly, in uppercase or in lowercase, for
            // the column name followed by a space, in the same three casings. The method returns
            // true when GetString gives back a non-empty string.
            ls_sql = string.Format(@"select sql from sqlite_master 
                        where type='table' and (name='{0}' or name='{1}' or name='{2}') 
                            and (sql like '%{3} %' or sql like '%{4} %' or sql like '%{5} %')", EscapeLiteral(tbname), EscapeLiteral(tbname.ToUpper()), EscapeLiteral(tbname.ToLower()), EscapeLiteral(colname), EscapeLiteral(colname.ToUpper()), EscapeLiteral(colname.ToLower()));

            ls_return = this.GetString(ls_sql);

            return (ls_return != string.Empty);
        }

        /// <summary>
        /// Returns false without touching the database when the file is missing. Each non-empty
        /// line is run as one statement, so a statement cannot span lines. All lines run in one
        /// transaction, and the first failure rolls everything back and rethrows.
        /// </summary>
        public virtual bool ExecuteSQLFile(string SQLFile)
        {
            // 1. Check SQL File
            if (!File.Exists(SQLFile)) return false;

            // 2. Open File and Read Line SQL Script
            DbTransaction dtTran = this.BaseConnection.BeginTransaction();
            DbCommand dcCmd = this.BaseConnection.CreateCommand();
            dcCmd.Transaction = dtTran;
            dcCmd.CommandType = CommandType.Text;
            using (dtTran)
            using (dcCmd)
            using (StreamReader srTextReader = new StreamReader(SQLFile))
            {
                try
                {
                    string as_sql = string.Empty;
                    while ((as_sql = srTextReader.ReadLine()) != null)
                    {
                        if (as_sql.Length == 0) continue;
                        dcCmd.CommandText = as_sql;
                        dcCmd.ExecuteNonQuery();
                    }
                    dtTran.Commit();
                }
                catch
                {
                    dtTran.Rollback();
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Produces plain inserts, with no option and no key columns.
        /// </summary>
        public string DataReaderToInsertSQL(IDataReader dr, string tbname)
        {
            return this.DataReaderToInsertSQL(dr, tbname, string.Empty, string.Empty, "YES");
        }

        /// <summary>
        /// ! IDataReader 转换 为 Insert SQL
        /// 插入数据库中；
        /// </summary>
        /// <param name="dr">数据</param>
        /// <param name="tbname">表名</param>
        /// <param name="as_option">插入、更新</param>
        /// <param name="keycolumn">更新列名</param>
        /// <param name="as_sqlite">是否启用SQlite、影响语句处理返回；</param>
        /// <returns>sql语句</returns>
        public string DataReaderToInsertSQL(IDataReader dr, string tbname, string as_option, string keycolumn, string as_sqlite)
        {
            string ls_insertvalue = string.Empty;
            string ls_sql = string.Empty;
            string ls_fieldsvalue = string.Empty;
            string ls_keysvalue = string.Empty;
            string ls_fieldsname = string.Empty;
            string ls_orinsertvalue = string.Empty;
            string ls_insertsql = string.Empty;

            // Wrapping the list in commas makes the later lookup match whole names only: "id,code"
            // becomes ",id,code,", and a column counts as a key when ",id," is found in it. A null
            // keycolumn throws here.
            keycolumn = "," + keycolumn.Trim() + ",";

            var _sqlText = new System.Text.StringBuilder(20480000);

            if (tbname == string.Empty) return string.Empty;

            // When as_sqlite is YES, an UPDATE request becomes insert or replace. Clearing the
            // option and the key list stops the separate delete from being emitted.
            if (as_option.ToUpper() == "UPDATE" && as_sqlite == "YES") { ls_insertsql = " or replace "; keycolumn = string.Empty; as_option = string.Empty; }

            while (dr.Read())
            {
                ls_insertvalue = string.Empty;
                ls_sql = string.Empty;
                ls_keysvalue = string.Empty;
                ls_fieldsname = string.Empty;
                ls_orinsertvalue = string.Empty;

                for (int i = 0; i < dr.FieldCount; i++)
                {
                    // The lowercased CLR type name chooses the format: DateTime with milliseconds,
                    // Boolean as 1 or 0 (a null Boolean also gives 0), and anything else via
                    // ToString. Other null values give the word null.
                    string strdatatype = dr.GetFieldType(i).ToString().ToLower();
                    switch (strdatatype)
                    {
                        case "system.datetime":
                        case "datetime":
                            ls_fieldsvalue = dr.IsDBNull(i) ? "null" : dr.GetDateTime(i).ToString("yyyy-MM-dd HH:mm:ss.fff");
                            break;
                        case "system.date":
                        case "date":
                            ls_fieldsvalue = dr.IsDBNull(i) ? "null" : dr.GetDateTime(i).ToString("yyyy-MM-dd");
                            break;
                        case "system.boolean":
                        case "boolean":
                            ls_fieldsvalue = dr.IsDBNull(i) ? "0" : ((dr.GetBoolean(i)) ? 1 : 0).ToString();
                            break;
                        default:
                            ls_fieldsvalue = dr.IsDBNull(i) ? "null" : dr[i].ToString();
                            break;
                    }
                    // Quotes are removed rather than escaped. True and False then become 1 and 0,
                    // and non-null text is passed, trimmed, to SQLDbConnection.DataGenerateSQL
                    // along with the type name.
                    ls_fieldsvalue = ls_fieldsvalue.Replace("'", "").Replace("\"", "");
                    if (ls_fieldsvalue == "True") ls_fieldsvalue = "1";
                    if (ls_fieldsvalue == "False") ls_fieldsvalue = "0";
                    if (ls_fieldsvalue != "null") ls_fieldsvalue = Jalmevik.Forest.SQLDbConnection.DataGenerateSQL(ls_fieldsvalue.Trim(), strdatatype);

                    //Unline Fixed
                    ls_fieldsvalue = ls_fieldsvalue.Replace("\r", "").Replace("\n", "").Replace("\uE813", "").Replace("\\", "\\\\");

                    // The column list and the value list are built in the same order, with no
                    // comma after the last field.
                    ls_orinsertvalue = ls_orinsertvalue + dr.GetName(i) + ((i == dr.FieldCount - 1) ? string.Empty : ",");
                    ls_insertvalue = ls_insertvalue + ls_fieldsvalue + ((i == dr.FieldCount - 1) ? string.Empty : ",");
                    if (keycolumn.ToLower().IndexOf("," + dr.GetName(i).ToLower().Trim() + ",") < 0) continue;

                    // Only key columns add a where condition. A null key uses "is null", so the
                    // delete still matches rows whose key is null.
                    ls_keysvalue = ls_keysvalue + " and " + dr.GetName(i) + ((dr.IsDBNull(i)) ? " is " : " = ") + ((dr.IsDBNull(i)) ? "null" : ls_fieldsvalue);
                }
                // With key id and option UPDATE, but as_sqlite not YES, each row gives "delete
                // from t where 1=1 and id = …;" followed by its insert. Without UPDATE, or without
                // key columns, only the insert is emitted.
                if (ls_keysvalue != string.Empty && as_option.ToUpper() == "UPDATE")
                    _sqlText.Append("delete from ").Append(tbname).Append(" where 1=1 ").Append(ls_keysvalue).Append(";\n");

                _sqlText.Append("insert").Append(ls_insertsql).Append(" into ").Append(tbname).Append("(" + ls_orinsertvalue).Append(") values(").Append(ls_insertvalue).Append(");\n");
            }

            return _sqlText.ToString();
        }
    }
}
