using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Data;
using System.IO;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Text;
using System.Text.RegularExpressions;

using MySql.Data.MySqlClient;
using Jalmevik.Data;

namespace Jalmevik.Forest
{
	/// <summary>
	/// Adds settings loading, dialect rewriting and reader export/import helpers on top of
	/// TalderexDbConnection, whose BaseConnection, Open, Execute, GetReader and procedure helpers
	/// it calls.
	/// </summary>
	public class SQLDbConnection : TalderexDbConnection
	{
        /// <summary>
        /// Connection settings filled by SqlcaInitializtion from one INI section;
        /// GenerateConnectionString and GetConnection read them, so a change takes effect at the
        /// next Open.
        /// </summary>
        public string Driver=string.Empty;
        /// <summary>
        /// GenerateConnectionString passes OdbcDriver for ODBC and OleDBDriver for OLE DB; Driver
        /// only mirrors whichever of the two matches ConnectionType when settings are loaded.
        /// </summary>
        public string OdbcDriver=string.Empty;
        public string OleDBDriver=string.Empty;
        /// <summary>
        /// Drives nearly every dialect switch in this class; the comparisons upper-case it, so
        /// MariaDB and MARIADB behave alike.
        /// </summary>
        public string DBMS=string.Empty;
        public string ServerName=string.Empty;
        public string ServerIP=string.Empty;
        public string ServerPort=string.Empty;
        public string Database=string.Empty;
        public string Logid=string.Empty;
        public string LogPass=string.Empty;
        public string DBParm=string.Empty;
        /// <summary>
        /// Receives the message of failures that ExecuteProc, GetProcReader, ExecuteSQLFile and
        /// get_billid report, either instead of throwing or just before rethrowing.
        /// </summary>
        public string Errmsg=string.Empty;
        public string iniFile=string.Empty;
        /// <summary>
        /// Overwritten from the INI by SqlcaInitializtion, and GetConnection forces it to OLEDB
        /// whenever DBMS is SQLite.
        /// </summary>
        public string ConnectionType="OLEDB";
        public string constr=string.Empty;
        /// <summary>
        /// Compared in SqlcaInitializtion to decide whether Logid and LogPass pass through
        /// base_function.SetCryption; it is not read from the INI and the constructors load
        /// settings immediately, so it only takes effect when the settings are loaded again after
        /// it is set.
        /// </summary>
        public string CryptType=string.Empty;
        /// <summary>
        /// Path of the SQLite database file; for DBMS SQLite it replaces DBParm when the connection
        /// string is built.
        /// </summary>
        public string DBFile=string.Empty;
        /// <summary>
        /// Set to -1 when Open(string, string) fails; nothing in this class resets it.
        /// </summary>
        public int status = 0;
        /// <summary>
        /// Becomes true only after either Open overload has finished without an exception.
        /// </summary>
        public bool IsConnected = false;

        public List<string> sql=new List<string>();
        /// <summary>
        /// Created only by the section-taking constructor; after the parameterless constructor it
        /// stays null.
        /// </summary>
        public ForestDictionary dfconfig=null;

        #region FUNCTION
        /// <summary>
        /// Loads the Main section of the INI file that sits in the application folder and carries
        /// the module's file name with an .ini extension; no connection is opened here.
        /// </summary>
        public SQLDbConnection()
		{
            iniFile =NoName.ApplicationPath +"\\"+ NoName.ModuleFileName + ".ini";
            SqlcaInitializtion(iniFile,"Main");
		}
        /// <summary>
        /// Same as the parameterless constructor but reads the given section, and it is the only
        /// place that creates dfconfig.
        /// </summary>
        public SQLDbConnection(string as_sec)
        {
            iniFile = NoName.ApplicationPath + "\\" + NoName.ModuleFileName + ".ini";
            SqlcaInitializtion(iniFile, as_sec);
            dfconfig = new ForestDictionary();
        }
        /// <summary>
        /// Finalizer that closes and disposes the underlying connection, swallowing each error
        /// separately so a failed Close still lets Dispose run.
        /// </summary>
        ~SQLDbConnection()
        {
            try
            {
                Close();
            }
            catch { }
            try
            {
                BaseConnection.Dispose();
            }
            catch { }
        }
        /// <summary>
        /// Builds the connection string from the loaded settings and opens it through the base
        /// class. A failure is recorded through MsgBox.SaveException and rethrown, leaving
        /// IsConnected false. On MariaDB/MySQL the session collation and safe-update mode are set
        /// right after opening, so every later statement on this connection runs with them.
        /// </summary>
        public new void Open()
        {
            string ls_constr = GenerateConnectionString();
            try
            {
                base.Open(ls_constr);
            }
            catch (Exception er)
            {
                System.MsgBox.SaveException(new Exception(er.Message + "\r\n" + er.StackTrace));
                throw er;
            }
            // The session statements go through Execute, which splits MariaDB scripts on '$$';
            // this text has none, so it runs as one batch.
            switch (DBMS.ToUpper())
            {
                case "MARIADB":
                case "MYSQL":
                    Execute("SET @@session.collation_connection = 'gbk_chinese_ci';\r\nSET SQL_SAFE_UPDATES = 0;", new object[0]);
                    break;
                default:
                    break;
            }
            IsConnected = true;
        }
        /// <summary>
        /// Accepts either an INI path or a raw connection string in aIniFile: an existing file, or
        /// an empty string, loads the section and generates the string, while any other text is
        /// used verbatim as ConnectionString. With an empty aIniFile SqlcaInitializtion finds no
        /// file and changes nothing, so the string comes from the settings already loaded. Failures
        /// set status to -1 and are rethrown wrapped with the original message and stack trace.
        /// </summary>
        public void Open(string aIniFile, string section)
        {
            if (File.Exists(aIniFile) || aIniFile == string.Empty)
            {
                SqlcaInitializtion(aIniFile, section);
                ConnectionString = GenerateConnectionString();
            }
            else
            {
                if (aIniFile != string.Empty) ConnectionString = aIniFile;
            }
            try
            {
                base.Open();
                // The session statements sit inside the try, so a failure there is also reported
                // as a connection failure with status -1.
                switch (DBMS.ToUpper())
                {
                    case "MARIADB":
                    case "MYSQL":
                        Execute("SET @@session.collation_connection = 'gbk_chinese_ci';\r\nSET SQL_SAFE_UPDATES = 0;", new object[0]);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception er)
            {
                status = -1;
                throw new Exception("数据库连接失败:" + er.Message + "\r\n" + er.StackTrace);
            }
            IsConnected = true;
        }
        /// <summary>
        /// Rewrites a procedure script in the Sybase/SQL Server style into MariaDB syntax by plain
        /// text replacement, after first applying FormatMariaDBSQLSyntax without its
        /// string-concatenation step. The patterns depend on exact spacing and CRLF line ends, and
        /// their order matters, because later replacements look for text that earlier ones
        /// produced.
        /// </summary>
        public virtual string ConvertProcedureSyntaxToMariaDB(string ls_sql)
        {
            ls_sql=FormatMariaDBSQLSyntax(ls_sql,"");
            // Lets the drop run even when the procedure does not exist yet.
            ls_sql = ls_sql.Replace("drop procedure ","drop procedure if exists ");
            // Collapses any depth of tab indentation before raiserror to a single tab so the two
            // begin/raiserror patterns below can match.
            while(ls_sql.IndexOf("\t\traiserror ")>=0)
            {
                ls_sql = ls_sql.Replace("\t\traiserror ","\traiserror ");
            }
            // A begin block that opens with raiserror becomes the then-branch of the preceding if,
            // matching MariaDB's IF ... THEN form.
            ls_sql = ls_sql.Replace("\r\nbegin\r\n\traiserror ", " then\r\n\traiserror ");
            ls_sql = ls_sql.Replace("\r\nbegin\r\n\t\traiserror ", " then\r\n\t\traiserror ");
            // Terminates the preceding statement before each create procedure so several
            // procedures in one script stay separate.
            ls_sql=ls_sql.Replace("\r\ncreate procedure",";\r\ncreate procedure");
            ls_sql=ls_sql.Replace("begin transaction","start transaction;");
            ls_sql=ls_sql.Replace("rollback transaction","rollback;");
            ls_sql=ls_sql.Replace("\r\ncommit\r\n","\r\ncommit;\r\n");
            // Inserts a statement terminator before return lines indented by zero, one or two
            // tabs.
            ls_sql=ls_sql.Replace("\r\nreturn ",";\r\nreturn ");
            ls_sql=ls_sql.Replace("\r\n\treturn ",";\r\n\treturn ");
            ls_sql=ls_sql.Replace("\r\n\t\treturn ",";\r\n\t\treturn ");
            // A declaration such as declare @as_msg becomes declare asas_msg here, and a later
            // replacement folds it to declare as_msg, the same name every other use gets once all
            // '@' are removed; the 'as' marker is also what the last-declaration search below
            // looks for.
            ls_sql=ls_sql.Replace("declare @","declare as");
            // Must run before the general '@' removal, otherwise @@error would turn into the plain
            // word error instead of _error.
            ls_sql=ls_sql.Replace("@@error","_error");
            ls_sql=ls_sql.Replace("@","");
            // Temporary tables marked with '#' become MariaDB TEMPORARY tables created only if
            // missing, and every remaining '#' is then dropped from names.
            ls_sql=ls_sql.Replace("create table #","create TEMPORARY table if not exists #");
            ls_sql=ls_sql.Replace("#","");
            ls_sql=ls_sql.Replace("nonclustered","");
            ls_sql=ls_sql.Replace("create  index","create index");
            ls_sql=ls_sql.Replace(")\r\ncreate index",");\r\ncreate index");
            ls_sql=ls_sql.Replace(")\ncreate index",");\ncreate index");
            ls_sql=ls_sql.Replace("declare asas","declare as");
            // MariaDB treats '--' as a comment only when whitespace follows it, so a space is
            // added after every occurrence.
            ls_sql=ls_sql.Replace("--","-- ");
            ls_sql=ls_sql.Replace("\r\nif ",";\r\nif ");
            ls_sql=ls_sql.Replace(")\r\nif",");\r\nif");
            // The 'as' line that opens a procedure body becomes begin, and an end standing on its
            // own line is then taken as closing an if block.
            ls_sql=ls_sql.Replace("\r\nas\r\n","\r\nbegin\r\n");
            ls_sql=ls_sql.Replace("if _err<>0\r\nbegin","if _err<>0 then");
            ls_sql=ls_sql.Replace("\r\nend\r\n","\r\nend if;\r\n");
            ls_sql=ls_sql.Replace("\r\ndeclare",";\r\ndeclare");
            
            // Finds the line of the last declaration and inserts after it an _error variable and
            // an exit handler that rolls back, sets _error to 1 and resignals; putting them after
            // every declare keeps handler declarations behind variable declarations, as MariaDB
            // requires.
            int li_pos=ls_sql.LastIndexOf("declare as");
            if(li_pos>=0)
            {
                li_pos=ls_sql.IndexOf("\r\n",li_pos);
                string ls_ret=ls_sql.Substring(0,li_pos);
                if(li_pos>0) ls_sql=ls_ret
                    +"\r\n"
                    +"\r\ndeclare _error int default 0;"
                    +"\r\n"
                    +"\r\ndeclare exit handler for sqlexception"
                    +"\r\nBEGIN"
                    +"\r\n\trollback;"
                    +"\r\n\tSET _error=1;"
                    +"\r\n\tresignal;"
                    +"\r\nend;\r\n"
                    +ls_sql.Substring(li_pos);
            }
            // raiserror calls become SIGNAL statements with error number 1234, the number that
            // ExecuteProc turns into a WarningException.
            ls_sql=ls_sql.Replace("raiserror 50000 '","signal sqlstate '02001' set mysql_errno=1234,message_text='");
            // Each return becomes a SIGNAL carrying error 1234, followed by the original return
            // text commented out.
            ls_sql=ls_sql.Replace("return ","\tsignal sqlstate '02001' set mysql_errno=1234,message_text='aaa';\r\n-- return ");
            ls_sql=ls_sql.Replace("\r\nif _error<>0",";\r\nif _error<>0");
            // Removes the doubled terminators that the earlier insertions of ';' can produce.
            ls_sql=ls_sql.Replace(";;",";");
            ls_sql=ls_sql.Replace(";\r\n;",";\r\n");
            ls_sql=ls_sql.Replace(")\r\ndeclare _row",");\r\ndeclare _row");

            // Comments out the first line of the converted text and closes the procedure body with
            // end; any line reading '-- create TEMPORARY' is uncommented again by the next
            // replacement.
            ls_sql="-- "+ls_sql+"\r\nend;\r\n";
            ls_sql=ls_sql.Replace("-- create TEMPORARY","create TEMPORARY");
            // Cleans terminators that earlier steps placed right after then, begin and go.
            ls_sql=ls_sql.Replace("then;\r\n","then\r\n");
            ls_sql=ls_sql.Replace("begin;\r\n","begin\r\n");
            ls_sql=ls_sql.Replace("go;","go");
            ls_sql=ls_sql.Replace("if _error<>0\r\nbegin","if _error<>0 then");
            ls_sql=ls_sql.Replace("raiserror 50000 as_errmsg","signal sqlstate '02001' set mysql_errno=1234,message_text=as_errmsg");
            return ls_sql;
        }
        /// <summary>
        /// Tab-separated text of all remaining rows, without a header line.
        /// </summary>
        public string ConvertToText(IDataReader dr)
        {
            return ConvertToText(dr,"");
        }
        /// <summary>
        /// Reads dr to its end and returns one line per row, fields separated by tabs and rows by
        /// '\n'; the option withheader adds a first line of column names. Each non-null value
        /// passes through base_function.EQ and is trimmed, nulls become empty fields, and the
        /// reader is left open for the caller to close.
        /// </summary>
        public string ConvertToText(IDataReader dr,string as_option)
        {
            StringBuilder lsb_data=new StringBuilder();
            string ls_data=string.Empty;
            if (as_option == "withheader")
            {
                for(int ll_j=0;ll_j<dr.FieldCount;ll_j++)
                {
                    lsb_data.Append(dr.GetName(ll_j));
                    if(ll_j!=dr.FieldCount-1)
                    {
                        lsb_data.Append("\t");
                    }
                }
                lsb_data.Append("\n");
            }
            ls_data = string.Empty;
            while(dr.Read())
            {
                // ls_data collects the raw values of the current row only so that a conversion
                // error can report them in its message.
                ls_data = string.Empty;
                try
                {
                    for(int ll_j=0;ll_j<dr.FieldCount;ll_j++)
                    {
                        ls_data += dr[ll_j].ToString();
                        string ls_val = string.Empty;
                        if(!dr.IsDBNull(ll_j))
                        {
                            ls_val=base_function.EQ(dr[ll_j].ToString());
                        }
                        // Turning CR and LF into spaces keeps every record on one line, which the
                        // '\n' row separator relies on.
                        lsb_data.Append(ls_val.Trim().Replace('\r', ' ').Replace('\n', ' '));
                        if(ll_j!=dr.FieldCount-1)
                        {
                            lsb_data.Append("\t");
                        }
                    }
                }
                catch(Exception ex)
                {
                    throw new Exception(ls_data+":"+ex.Message);
                }
                lsb_data.Append("\n");
            }
            return lsb_data.ToString();
        }
        protected override void CreateProcedureParameters(DbCommand cmd, string procname, object[] args)   
        {   
            string ls_sql=string.Empty;    
            switch(DBMS.ToUpper()){
                case "MARIADB":
                case "MYSQL":
                    // MariaDB parameter names come from information_schema.parameters for the
                    // connection's own database, in declared order.
                    ls_sql=string.Format(
                        "SELECT PARAMETER_NAME,DATA_TYPE FROM information_schema.parameters WHERE ROUTINE_TYPE='PROCEDURE' AND SPECIFIC_NAME='{0}' AND SPECIFIC_SCHEMA='{1}' ORDER BY ordinal_position",
                        procname,Database
                        );
                    break;
                // Sybase stores procedure parameters as syscolumns rows of the procedure object,
                // read here in colid order.
                case "SYBASE":
                case "SYC":
                    //取存储过程参数
                    ls_sql=string.Format(
                        @"select b.name from {1}..sysobjects a,{1}..syscolumns b 
				where a.id=b.id and a.type='P' and a.name='{0}' order by b.colid",
                        procname,Database
                        ); 
                    break;
                default:
                    base.CreateProcedureParameters(cmd,procname,args);
                    break;
                
            }
            // The default branch has already bound the parameters through the base class, so
            // nothing is left to do.
            if(ls_sql==string.Empty) return ;
            //验证参数值
            IDataReader dr = GetReader(ls_sql);   
            // Parameters are bound by position: the n-th catalog row takes args[n]. More catalog
            // rows than args close the reader and throw, while surplus args are ignored.
            int li_i=0;
            while(dr.Read())
            {
                if(li_i>=args.Length)
                {
                    dr.Close();
                    throw new Exception("存储过程参数数量不一致");
                }
                DbParameter parameter=cmd.CreateParameter();
                parameter.ParameterName=dr.GetString(0);
                // An argument whose text is null in any case is sent as a database null, and the
                // args array itself is changed in place.
                if(args[li_i].ToString().Trim().ToLower()=="null") args[li_i]=null;
                parameter.Value=args[li_i];
                cmd.Parameters.Add(parameter);
                li_i++;
            }
            dr.Close();
        }
        /// <summary>
        /// Turns one value into an SQL literal by column type, compared case-insensitively. Numeric
        /// and boolean type names, in plain or system.-prefixed form, leave the text unquoted;
        /// every other type, dates and strings included, becomes base_function.EQ of the text
        /// inside single quotes. Only an unquoted empty value becomes null: ('', 'int') gives null,
        /// ('12', 'system.int32') gives 12, and an empty varchar still gets its two quotes.
        /// </summary>
        public static string DataGenerateSQL(string ls_data,string ls_colType)
		{
			switch(ls_colType.ToLower())
			{
				// Type names here are the lowered names a provider reports, e.g. System.Int32
				// arrives as system.int32.
				case "long":		
				case "decimal":
				case "double":
				case "money":
				case "bit":
				case "number":
				case "numeric":
				case "int":
				case "signle":
				case "short":
				case "shortint":
                case "ulong":
                case "system.decimal":
                case "system.int":
                case "int16":
                case "system.int16":
                case "int32":
                case "system.int32":
                case "int64":
                case "system.int64":
                case "system.money":
                case "float":
                case "system.float":
                case "system.double":
                case "system.long":
                case "system.ulong":
                case "single":
                case "system.single":
                case "system.boolean":{
					break;
				}
                case "boolean":{
					break;
				}
                case "system.uint64":
                case "uint64":
                case "uint":
                case "system.uint32":
                case "uint32":
                {
                    break;
                }
                case "system.date":
                case "date":
                case "system.datetime":
                case "datetime":
				case "char":
				case "varchar":
				case "text":
				case "nchar":
				case "nvarchar":            
				default:
				{
                    // Quoting is also the fallback for any type name not listed above, such as
                    // system.string or system.guid.
                    ls_data = "'" + base_function.EQ(ls_data) + "'";
					break;
				}			
			}
			// Can only fire on the unquoted branches, because a quoted value always holds at least
			// two characters.
			if(ls_data==string.Empty) ls_data="null";
			return ls_data;
		}
        /// <summary>
        /// Alias of ConvertToText without a header row.
        /// </summary>
        public string DataReaderConvertToText(IDataReader dr)   
        {
            return ConvertToText(dr,"");
        }
        /// <summary>
        /// Deletes and reinserts each row of dr into tbname, keyed on as_keys, in the current DBMS
        /// dialect.
        /// </summary>
        public virtual int DataReaderDeleteAndInsertToTable(IDataReader dr, string tbname,string as_keys)
		{
            return DataReaderDeleteAndInsertToTable(dr,tbname,as_keys,this.DBMS);

		}
        /// <summary>
        /// Routes to DataReaderInsertToTable with option UPDATE so that rows matching the key
        /// columns are deleted before being inserted.
        /// </summary>
        public virtual int DataReaderDeleteAndInsertToTable(IDataReader dr, string tbname, string as_keys,string as_dbms)
        {
            return DataReaderInsertToTable(dr, tbname,as_dbms,"UPDATE", as_keys);
        }
        /// <summary>
        /// On SQLite the UPDATE option becomes insert or replace, so no key list is needed.
        /// </summary>
        public virtual int DataReaderInsertToSQLiteTable(IDataReader dr, string tbname)
        {
            return DataReaderInsertToTable(dr, tbname,"SQLITE", "UPDATE");
        }
        /// <summary>
        /// 将DataReader读取的数据写入curDBMS数据库的tbname 表，无删除条件，相同主表直接被替换
        /// </summary>
        /// <param name="dr">读取的DataReader</param>
        /// <param name="tbname">目标表名</param>
        /// <returns>写入的记录数</returns>
        public int DataReaderInsertToTable(IDataReader dr, string tbname)
        {
            return DataReaderInsertToTable(dr, tbname,DBMS);
        }
        /// <summary>
        /// 将DataReader读取的数据写入as_dbms数据库的tbname 表，无删除条件，相同主表直接被替换
        /// </summary>
        /// <param name="dr">读取的DataReader</param>
        /// <param name="tbname">目标表名</param>
        /// <returns>写入的记录数</returns>
        public int DataReaderInsertToTable(IDataReader dr, string tbname,string as_dbms)
        {
            return DataReaderInsertToTable(dr,tbname,as_dbms,"");
        }

        /// <summary>
        /// 将DataReader读取的数据写入as_dbms数据库的tbname 表，无删除条件，相同主表直接被替换
        /// </summary>
        /// <param name="dr">读取的DataReader</param>
        /// <param name="tbname">目标表名</param>
        /// <param name="as_option">写入方式，默认为“”，相同主键将导致数据写入失败;
        /// 为"UPDATE",表示将更新被删除的记录；
        /// 其他，如insert、insert ignore，为独立操作选项，sqlserver仅限于"insert"，不忽略有重复主键的记录</param>
        /// <returns>写入的记录数;-1，为失败</returns>
        public int DataReaderInsertToTable(IDataReader dr, string tbname, string as_dbms,string as_option)
        {
            return DataReaderInsertToTable(dr, tbname, as_dbms, as_option,string.Empty);
        }
        /// <summary>
        /// 将DataReader读取的数据写入as_dbms数据库的tbname 表，无删除条件，相同主表直接被替换
        /// </summary>
        /// <param name="dr">读取的DataReader</param>
        /// <param name="tbname">目标表名</param>
        /// <param name="as_option">写入方式，默认为“”，相同主键将导致数据写入失败;
        /// 为"UPDATE",表示将更新被删除的记录；
        /// 其他，如insert、insert ignore，为独立操作选项，sqlserver仅限于"insert"，不忽略有重复主键的记录
        /// 特殊情况，写为： “insert or replace，此种操作等价于as_option="UPDATE"为空，as_dbms为SQLITE ”的情况。
        /// </param>
        /// <returns>写入的记录数;-1，为失败</returns>
        public virtual int DataReaderInsertToTable(IDataReader dr, string tbname, string as_dbms, string as_option,string keycolumn)
		{
            // Writes every remaining row of dr into tbname on the open connection inside one
            // transaction, each row as a literal INSERT, preceded by a DELETE on the key columns
            // when as_option is UPDATE. keycolumn is a comma list matched case-insensitively
            // against column names. Returns the number of rows written, or -1 if the commit fails;
            // a failing row rolls everything back, closes dr and throws with the offending SQL.
            StringBuilder lsb_sql=new StringBuilder(256);
            string ls_option=string.Empty;
            DbConnection lconn = this.BaseConnection;
            DbTransaction ltran = lconn.BeginTransaction();
            DbCommand lcmd =lconn.CreateCommand();
            lcmd.Transaction= ltran;
            lcmd.CommandType = CommandType.Text;
            int li_records=0;//插入的行数
            string ls_keys=string.Empty;
            // Wrapping the list in commas lets ',name,' match whole column names only:
            // 'corpid,code' becomes ',corpid,code,', so a column code matches but codex does not.
            keycolumn="," + keycolumn.Trim() + ",";
            //写入数据，使用按行解析，避免内存溢出
            if (as_option.ToUpper() == "UPDATE")
            {
                // SQLite carries out UPDATE with insert or replace instead of delete plus insert,
                // so as_option is cleared to suppress the DELETE.
                switch (as_dbms.ToUpper()) {
                    case "SQLITE":                        
                        ls_option = " or replace ";
                        as_option=string.Empty;
                        break;
                    default:
                        break;
                }
            }
            while (dr.Read())
            {
                // Each row builds its own column list, value list and key filter from scratch, so
                // the statement is rebuilt per row.
                lsb_sql.Length = 0;
                string ls_colname=string.Empty;
                string ls_values=string.Empty;
                string ls_colType=string.Empty;
                ls_keys=string.Empty;
                for(int li_i=0;li_i<dr.FieldCount;li_i++)
                {
                    ls_colname+=dr.GetName(li_i).ToLower();
                    string ls_data = string.Empty;
                    // Types are compared by their lowered .NET names, e.g. system.datetime or
                    // system.string.
                    ls_colType=dr.GetFieldType(li_i).ToString().ToLower();
                    switch (ls_colType)
                    {
                        case "system.datetime":
                        case "datetime":
                            {
                                // DATETIME values become text in the pattern yyyy-MM-dd
                                // HH:mm:ss.fff, and nulls become the bare word null.
                                ls_data = (dr.IsDBNull(li_i)) ? "null" : dr.GetDateTime(li_i).ToString("yyyy-MM-dd HH:mm:ss.fff");				
                                break;
                            }
                        case "system.date":
                        case "date":
                            {
                                ls_data = (dr.IsDBNull(li_i)) ? "null" :  dr.GetDateTime(li_i).ToString("yyyy-MM-dd");
                                break;
                            }
                        case "system.boolean":
                        case "boolean":
                            {
                                // A null boolean is written as 0, not null; true and false become
                                // 1 and 0.
                                ls_data = (dr.IsDBNull(li_i) ) ? "0" : (dr.GetBoolean(li_i) ? 1 : 0).ToString();
                                break;
                            }
                        default:
                            {
                                ls_data = (dr.IsDBNull(li_i)) ? "null" : dr[li_i].ToString();
                                break;                                
                            }
                    }
                    // Text values reading exactly True or False from other column types are mapped
                    // to 1 and 0 as well.
                    if(ls_data=="True") ls_data="1";
                    if(ls_data=="False") ls_data="0";
                    //替换特殊字符
                    ls_data = ls_data.Replace("\uE813", "");
                    // Strips one fixed character from the value first. The bare word null skips
                    // quoting so it reaches SQL as a null literal; a text column holding the word
                    // null is therefore also written as a database null.
                    if(ls_data!="null") ls_data=DataGenerateSQL(ls_data,ls_colType);

                    ls_colname+=(li_i==dr.FieldCount-1)?string.Empty:",";
                    ls_values+=ls_data+((li_i==dr.FieldCount-1)?string.Empty:",");
                    
                    // Key columns add a filter term; a null key uses 'is null', because '= null'
                    // never matches a row in SQL.
                    if(keycolumn.ToLower().IndexOf(","+dr.GetName(li_i).ToLower().Trim()+",")>=0)
                    {
                        ls_keys=ls_keys+" and "+dr.GetName(li_i)+(dr.IsDBNull(li_i)?" is ":" = ")+(dr.IsDBNull(li_i)?"null":ls_data);
                    }
                }
                // The DELETE is added only when at least one key column was found in the row;
                // without keys, UPDATE degrades to a plain insert.
                if(ls_keys!=string.Empty && as_option.ToUpper()=="UPDATE")
                    lsb_sql.Append("delete from ").Append(tbname).Append(" where 1=1 ").Append(ls_keys).Append(";\n");
                // The statement lists every column of the reader, so tbname must have columns with
                // the same names.
                lsb_sql.Append("insert").Append(ls_option).Append(" into ").Append(tbname).Append('(').Append(ls_colname).Append("  ) ")
                            .Append(" values(").Append(ls_values).Append("  );\n");
                
                lcmd.CommandText = lsb_sql.ToString();
                
                try
                {
                    // The DELETE and INSERT of one row are sent as one command text, separated by
                    // ';\n'.
                    lcmd.ExecuteNonQuery();
                }
                catch
                {
                    ltran.Rollback(); dr.Close();
                    throw new Exception("语法错误:" + lsb_sql.ToString());
                }
                li_records++;
            }
    
            //提交事务操作。如果有异常，回滚操作，取消前面执行的所有对数据库的修改操作
            try
			{
				// Committing once at the end means a failure partway through leaves none of this
				// call's rows behind.
				ltran.Commit(); return li_records;
			}
			catch
			{
				ltran.Rollback();return -1;
			}
            finally
            {
                try
                {
                    // dr is closed whether the commit succeeds or not; a closing error is ignored.
                    dr.Close();
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Writes dr's rows to a text file in the conventions MySQL's LOAD DATA reads:
        /// comma-separated fields, each value in single quotes with backslash, quote and newline
        /// escaped by a backslash, \N for null, and '\n' after each row. fields returns the
        /// backtick-quoted column list, e.g. `code`,`name`, and datafilename returns the file used.
        /// The file is written with the system default encoding and a 10 MB buffer, and true is
        /// returned once the reader is exhausted.
        /// </summary>
        public bool DataReaderToBulkOutFile(IDataReader dr, ref string datafilename,ref string fields)
        {
            StringBuilder lsb_fields=new StringBuilder(1024);
            for (int li_i = 0; li_i < dr.FieldCount; li_i++)   
            {   
                if(li_i!=0) lsb_fields.Append(',');
                lsb_fields.Append('`');
                lsb_fields.Append(dr.GetName(li_i));
                lsb_fields.Append('`');
            }
            fields=lsb_fields.ToString();

            // An empty datafilename makes the method create a new temporary file, whose path flows
            // back through the ref parameter.
            string datafile=string.IsNullOrEmpty(datafilename)?Path.GetTempFileName():datafilename;
            StreamWriter writer=new StreamWriter(datafile,false,Encoding.Default,1024*1024*10);
            while(dr.Read())
            {
                for (int li_i = 0; li_i < dr.FieldCount; li_i++)   
                {   
                    if (li_i!=0) writer.Write(',');
                    if (dr.IsDBNull(li_i))
                    {
                        writer.Write("\\N");
                    }
                    else if(dr.GetDataTypeName(li_i)=="BIT")
                    {
                        // BIT columns, recognised by the provider's type name, are written as one
                        // quoted character with code 1 or 0 rather than as text.
                        writer.Write('\'');
                        writer.Write(dr.GetBoolean(li_i)?'\u0001':'\0');
                        writer.Write('\'');
                    }
                    else
                    {
                        writer.Write('\'');
                        string data = dr[li_i].ToString();
                        // The backslash is doubled first, so the backslashes added for quotes and
                        // newlines afterwards are not doubled again.
                        data = data.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\\n");
                        writer.Write(data);
                        writer.Write('\'');
                    }
                }
                writer.Write('\n');
            }
            writer.Close();
            datafilename = datafile;

            return true;
        }

		/// <summary>
		/// Delete-then-insert script keyed on keycolumn, without SQLite's or-replace form.
		/// </summary>
		public string DataReaderToDeleteAndInsertSQL(IDataReader dr,string tbname,string keycolumn)
		{
			return DataReaderToDeleteAndInsertSQL(dr,tbname,keycolumn,"NO");
		}
		public string DataReaderToDeleteAndInsertSQL(IDataReader dr,string tbname,string keycolumn,string as_sqlite)
		{
			return DataReaderToInsertSQL(dr,tbname,"UPDATE",keycolumn,as_sqlite).ToString();
		}
		/// <summary>
		/// SQLite variant: with no key list the script consists of insert or replace statements
		/// only.
		/// </summary>
		public string DataReaderToDeleteAndInsertSQLiteSQL(IDataReader dr,string tbname)
		{
			return DataReaderToDeleteAndInsertSQLiteSQL(dr,tbname,string.Empty);
		}
		public string DataReaderToDeleteAndInsertSQLiteSQL(IDataReader dr,string tbname,string keycolumn)
		{
			return DataReaderToDeleteAndInsertSQL(dr,tbname,keycolumn,"YES");
		}
        /// <summary>
        /// Plain INSERT script: no option and no keys, so no DELETE lines.
        /// </summary>
        public string DataReaderToInsertSQL(IDataReader dr, string ls_tbname)
        {
            return DataReaderToInsertSQL(dr, ls_tbname,string.Empty);
        }
        public string DataReaderToInsertSQL(IDataReader dr, string ls_tbname,string as_option)
        {
            return DataReaderToInsertSQL(dr, ls_tbname,as_option,string.Empty);
        }
        public string DataReaderToInsertSQL(IDataReader dr, string ls_tbname,string as_option,string as_keys)
        {
            return DataReaderToInsertSQL(dr, ls_tbname, as_option, as_keys, "NO");
        }
        /// <summary>
        /// 将DataReader的记录库的SQL insert语句
        /// </summary>
        /// <param name="dr">读取的DataReader</param>
        /// <param name="tbname">目标表名</param>
        /// <returns>写入的SQL insert语句</returns>
        public string DataReaderToInsertSQL(IDataReader dr, string tbname, string as_option, string keycolumn,string as_sqlite)
        {
            // Returns the rows of dr as script text, one 'insert into tbname(cols) values(...);'
            // line per row, preceded by a 'delete from tbname where 1=1 and key=...;' line when
            // as_option is UPDATE and keycolumn names columns of the row. With as_sqlite YES and
            // UPDATE, insert or replace is used and no DELETE is written. An empty tbname returns
            // an empty string.
            string ls_keys=string.Empty;
            string ls_colType=string.Empty;
            string ls_data=string.Empty;
            string ls_colname=string.Empty;
            string ls_values=string.Empty;
            string ls_option=string.Empty;

            keycolumn="," + keycolumn.Trim() + ",";

            // Reserves 20000*1024 = 20,480,000 characters up front, so even a small export
            // allocates that buffer.
            StringBuilder lsb_sql=new StringBuilder(20000*1024);
            if (tbname == string.Empty) return string.Empty;
            // The or-replace form clears keycolumn and as_option, so neither key filters nor
            // DELETE lines are produced afterwards.
            if (as_option.ToUpper() == "UPDATE" && as_sqlite=="YES")
            {
                ls_option = " or replace ";
                keycolumn="";
                as_option=string.Empty;
            }
            //写入数据，使用按行解析，避免内存溢出
            while (dr.Read())
            {
                ls_data=string.Empty;
                ls_keys=string.Empty;
                ls_colname=string.Empty;
                ls_values=string.Empty;
                for(int li_i=0;li_i<dr.FieldCount;li_i++)
                {
                    ls_colType=dr.GetFieldType(li_i).ToString().ToLower();
                    switch (ls_colType)
                    {
                        case "system.datetime":
                        case "datetime":
                            {
                                ls_data = (dr.IsDBNull(li_i)) ? "null" : dr.GetDateTime(li_i).ToString("yyyy-MM-dd HH:mm:ss.fff");				
                                break;
                            }
                        case "system.date":
                        case "date":
                            {
                                ls_data = (dr.IsDBNull(li_i)) ? "null" :  dr.GetDateTime(li_i).ToString("yyyy-MM-dd");
                                break;
                            }
                        case "system.boolean":
                        case "boolean":
                            {
                                ls_data = (dr.IsDBNull(li_i) ) ? "0" : (dr.GetBoolean(li_i) ? 1 : 0).ToString();
                                break;
                            }
                        default:
                            {
                                // Both kinds of quote are deleted from text values, not escaped,
                                // so values containing them lose those characters.
                                ls_data = (dr.IsDBNull(li_i)) ? "null" : dr[li_i].ToString().Replace("'","").Replace("\"","");
                                break;                                
                            }
                    }
                    if(ls_data=="True") ls_data="1";
                    if(ls_data=="False") ls_data="0";
                    // After the literal is built, CR and LF are removed, one fixed character is
                    // stripped and every backslash in the literal is doubled.
                    if(ls_data!="null") ls_data=DataGenerateSQL(ls_data.Trim(),ls_colType);
                    //替换特殊字符
                    ls_data = ls_data.Replace("\r", "").Replace("\n", "").Replace("\uE813", "").Replace("\\", "\\\\");

                    ls_colname+=dr.GetName(li_i)+(li_i==dr.FieldCount-1?string.Empty:",");
                    ls_values+=ls_data+(li_i==dr.FieldCount-1?string.Empty:",");
                    
                    // Key filters use the final literal, so the DELETE compares with exactly the
                    // value the INSERT writes.
                    if(keycolumn.ToLower().IndexOf(","+dr.GetName(li_i).ToLower().Trim()+",")>=0)
                    {
                        ls_keys=ls_keys+" and "+dr.GetName(li_i)+(dr.IsDBNull(li_i)?" is ":" = ")+(dr.IsDBNull(li_i)?"null":ls_data);
                    }
                }
                if(ls_keys!=string.Empty && as_option.ToUpper()=="UPDATE")
                    lsb_sql.Append("delete from ").Append(tbname).Append(" where 1=1 ").Append(ls_keys).Append(";\n");
                lsb_sql.Append("insert").Append(ls_option).Append(" into ").Append(tbname).Append("(" + ls_colname )
                            .Append(") values(").Append(ls_values).Append("  );\n");
            }
            return lsb_sql.ToString();
        }
        /// <summary>
        /// Builds one INSERT statement for the row dr is currently on, leaving out the first
        /// column; Read is not called, so the caller must have advanced the reader. Values are
        /// converted as in DataReaderToInsertSQL and no ';' is appended. With columns id, code, qty
        /// the result has the shape insert into t(code,qty) values(&lt;code literal&gt;,3  ).
        /// </summary>
        public static string BuildInsertStatement(IDataReader dr,string tbname)
        {
			StringBuilder lsb_sql=new StringBuilder(512);
			string ls_keys=string.Empty;
			string ls_colType=string.Empty;
			string ls_data=string.Empty;
			string ls_colname=string.Empty;
			string ls_values=string.Empty;
            //写入数据，首列不写入
            for(int li_i=0;li_i<dr.FieldCount;li_i++)
			{
			    // The first column is skipped both in the column list and in the values.
			    if(li_i==0)
			    {
                    continue;
                }
                ls_colType=dr.GetFieldType(li_i).ToString().ToLower();
                switch (ls_colType)
                {
                    case "system.datetime":
                    case "datetime":
                        {
                            ls_data = (dr.IsDBNull(li_i)) ? "null" : dr.GetDateTime(li_i).ToString("yyyy-MM-dd HH:mm:ss.fff");				
                            break;
                        }
                    case "system.date":
                    case "date":
                        {
                            ls_data = (dr.IsDBNull(li_i)) ? "null" :  dr.GetDateTime(li_i).ToString("yyyy-MM-dd");
                            break;
                        }
                    case "system.boolean":
                    case "boolean":
                        {
                            ls_data = (dr.IsDBNull(li_i) ) ? "0" : (dr.GetBoolean(li_i) ? 1 : 0).ToString();
                            break;
                        }
                    default:
                        {
                            ls_data = (dr.IsDBNull(li_i)) ? "null" : dr[li_i].ToString().Replace("'","").Replace("\"","");
                            break;                                
                        }
                }
                if(ls_data=="True") ls_data="1";
                if(ls_data=="False") ls_data="0";
                if(ls_data!="null") ls_data=DataGenerateSQL(ls_data.Trim(),ls_colType);
                //替换特殊字符
                ls_data = ls_data.Replace("\r", "").Replace("\n", "").Replace("\uE813", "").Replace("\\", "\\\\");

                ls_colname+=dr.GetName(li_i)+(li_i==dr.FieldCount-1?string.Empty:",");
                ls_values+=ls_data+(li_i==dr.FieldCount-1?string.Empty:",");
                
			}
            // The comma logic only tests for the last column, which is always written here, so no
            // trailing comma is left.
            lsb_sql.Append("insert").Append(" into ").Append(tbname).Append("(" + ls_colname )
                        .Append(") values(").Append(ls_values).Append("  )");
            return lsb_sql.ToString();        
        }
        /// <summary>
        /// Multi-row REPLACE in MariaDB syntax.
        /// </summary>
        public string BuildMariaDBReplaceStatement(IDataReader dr, string tbname)
        {
            return BuildMariaDBInsertStatement(dr, tbname, "replace");
        }
        /// <summary>
        /// Multi-row INSERT in MariaDB syntax.
        /// </summary>
        public string BuildMariaDBInsertStatement(IDataReader dr, string tbname)
        {
            return BuildMariaDBInsertStatement(dr, tbname, "insert");
        }
        /// <summary>
        /// Builds one multi-row statement from all remaining rows: the header '&lt;option&gt; into
        /// tbname(cols) values', then one parenthesised tuple per row separated by ',\n', ended
        /// with ';'. as_option may end with 'without=' and a comma list of columns to leave out.
        /// The column list is taken while reading the first row only.
        /// </summary>
        public string BuildMariaDBInsertStatement(IDataReader dr, string tbname,string as_option)
        {
            string ls_keys = string.Empty;
            string ls_colType = string.Empty;
            string ls_data = string.Empty;
            string ls_colname = string.Empty;
            string ls_values = string.Empty;
            int li_pos=0;
            int li_i=0;
            
            StringBuilder lsb_sql = new StringBuilder(20480 * 1024);      
            string ls_without = string.Empty;
            // 'without=' is honoured only after position 0: 'insert without=id,stamp' gives
            // ls_without ',id,stamp,' and the option insert, while an option starting with
            // 'without=' is left as it is.
            li_pos= as_option.IndexOf("without=");
            //写in选项含"without="，表明有不需要写入的栏位，使用","分隔，最后一位不含","
            if (li_pos > 0)
                ls_without = "," + as_option.Substring(li_pos + 8).ToLower().Trim() + ",";
            // Any option containing replace is reduced to the bare word replace.
            if (as_option.IndexOf("replace") >= 0)
                as_option = "replace";
            else if (li_pos > 0)
                as_option = as_option.Substring(0, li_pos).Trim();
            if (tbname == string.Empty) return string.Empty;

            //写入数据，使用按行解析，避免内存溢出
            li_i = 0;
            int ll_realCols=0;
            while (dr.Read())
            {
                // Rows after the first are joined with ',\n' so all tuples belong to one VALUES
                // list.
                if (li_i > 0) lsb_sql.Append(",\n");
                li_i++;
                ls_values = string.Empty;
                ll_realCols=0;
                for (int li_j = 0; li_j < dr.FieldCount; li_j++)
                {
                    //忽略，不需要写入的栏位
                    if (ls_without.IndexOf("," + dr.GetName(li_j).ToLower() + ",") >= 0)
                        continue;
                    // A separator goes before every written column except the first written one;
                    // ll_realCols counts written columns, so skipped leading columns do not
                    // produce a leading comma. Column names are added only while ls_keys is still
                    // empty, i.e. during the first row.
                    if(li_j>0 && li_j<=dr.FieldCount-1 && ll_realCols>0) 
                    {
                        ls_values+=',';
                        if(ls_keys==string.Empty)
                            ls_colname+=',';
                    }
                    ll_realCols++;
                    ls_colType = dr.GetFieldType(li_j).ToString().ToLower();
                    switch (ls_colType)
                    {
                        case "system.datetime":
                        case "datetime":
                            {
                                ls_data = (dr.IsDBNull(li_j)) ? "null" : dr.GetDateTime(li_j).ToString("yyyy-MM-dd HH:mm:ss.fff");
                                break;
                            }
                        case "system.date":
                        case "date":
                            {
                                ls_data = (dr.IsDBNull(li_j)) ? "null" : dr.GetDateTime(li_j).ToString("yyyy-MM-dd");
                                break;
                            }
                        case "system.boolean":
                        case "boolean":
                            {
                                ls_data = (dr.IsDBNull(li_j)) ? "0" : (dr.GetBoolean(li_j) ? 1 : 0).ToString();
                                break;
                            }
                        default:
                            {
                                ls_data = (dr.IsDBNull(li_j)) ? "null" : dr[li_j].ToString().Replace("'", "").Replace("\"", "");
                                break;
                            }
                    }
                    if (ls_data == "True") ls_data = "1";
                    if (ls_data == "False") ls_data = "0";
                    if (ls_data != "null") ls_data = DataGenerateSQL(ls_data.Trim(), ls_colType);
                    //替换特殊字符
                    ls_data = ls_data.Replace("\r", "").Replace("\n", "").Replace("\uE813", "").Replace("\\", "\\\\");

                    if(ls_keys==string.Empty)
                        ls_colname+=dr.GetName(li_j);
                    ls_values+=ls_data;
                }
                // After the first row the collected names become ls_keys and the header is written
                // exactly once.
                if (ls_keys == string.Empty)
                {
                    ls_keys = ls_colname;
                    lsb_sql.Append(string.Format("{2} into {0}({1}) values\n", tbname, ls_keys, as_option));
                }
                lsb_sql.Append("(").Append(ls_values)
                    .Append("  )");
            }
            // The ';' is added only when something was written; an empty reader yields an empty
            // string.
            return lsb_sql.ToString()
                + (lsb_sql.Length > 1 ? ";" : string.Empty);
        }
        public List<string> BuildMariaDBInsertFile(IDataReader dr, string tbname,string filename)
        {
            return BuildMariaDBInsertFile(dr, tbname, filename,"insert");
        }
        public List<string> BuildMariaDBInsertFile(IDataReader dr, string tbname, string filename,string as_option)
        {
            return BuildMariaDBInsertFile(dr,tbname,filename,as_option,0);
        }
        /// <summary>
        /// Writes dr's rows as MariaDB multi-row insert text to files and returns their paths. With
        /// ai_rows 0 or less everything goes to filename as one statement; otherwise a new file
        /// filename.0001, filename.0002 and so on is started every ai_rows rows, each with its own
        /// '&lt;option&gt; into tbname(cols) values' header. Statements carry no terminating ';'.
        /// </summary>
        public List<string> BuildMariaDBInsertFile(IDataReader dr, string tbname, string filename, string as_option,int ai_rows)
        {
            List<string> lfs_files = new List<string>();
            //写文件
            if (tbname == string.Empty) return lfs_files;
            string ls_keys = string.Empty;
            string ls_colType = string.Empty;
            string ls_data = string.Empty;
            string ls_colname = string.Empty;
            string ls_values = string.Empty;
            StringBuilder lsb_sql = new StringBuilder(2048);
            int li_files = 0;
            int li_breakfiles = 0;
            StreamWriter lsw=null;
            string ls_file=filename;
            // Single-file mode opens its writer before the loop; chunked mode opens writers inside
            // the loop.
            if(ai_rows<=0) lsw = new StreamWriter(filename,false);
            while (dr.Read())
            {
                lsb_sql.Length = 0;
                if (ai_rows > 0)    //分段保存
                {
                    // li_files counts rows in the current file; whenever it is a multiple of
                    // ai_rows the old writer is closed and the next numbered file opened. With
                    // ai_rows 1000, rows 1-1000 go to .0001 and row 1001 starts .0002.
                    if (li_files % ai_rows == 0)
                    {                        
                        if (lsw != null) lsw.Close();
                        li_files = 0;
                        ++li_breakfiles;
                        ls_file = filename + "." + li_breakfiles.ToString().PadLeft(4, '0');
                        lsw = new StreamWriter(ls_file, false);
                        lfs_files.Add(ls_file);
                    }
                }
                // Every row but the first in a file is preceded by ',\n'.
                if (li_files > 0) lsb_sql.Append(",\n");
                ls_values = string.Empty;
                for (int li_j = 0; li_j < dr.FieldCount; li_j++)
                {
                    ls_colType = dr.GetFieldType(li_j).ToString().ToLower();
                    switch (ls_colType)
                    {
                        case "system.datetime":
                        case "datetime":
                            {
                                ls_data = (dr.IsDBNull(li_j)) ? "null" : dr.GetDateTime(li_j).ToString("yyyy-MM-dd HH:mm:ss.fff");
                                break;
                            }
                        case "system.date":
                        case "date":
                            {
                                ls_data = (dr.IsDBNull(li_j)) ? "null" : dr.GetDateTime(li_j).ToString("yyyy-MM-dd");
                                break;
                            }
                        case "system.boolean":
                        case "boolean":
                            {
                                ls_data = (dr.IsDBNull(li_j)) ? "0" : (dr.GetBoolean(li_j) ? 1 : 0).ToString();
                                break;
                            }
                        default:
                            {
                                ls_data = (dr.IsDBNull(li_j)) ? "null" : dr[li_j].ToString().Replace("'", "").Replace("\"", "");
                                break;
                            }
                    }
                    if (ls_data == "True") ls_data = "1";
                    if (ls_data == "False") ls_data = "0";
                    // Values are cleaned harder than in the other builders: backslashes and
                    // question marks are removed, not escaped, and a fixed set of characters is
                    // stripped before the value is written.
                    if (ls_data != "null") ls_data = DataGenerateSQL(ls_data.Trim(), ls_colType);
                    //替换特殊字符
                    ls_data = ls_data.Replace("\r", "").Replace("\n", "").Replace("\uE813", "").Replace("\\", "")
                        .Replace("?", "")
                        .Replace("\uF8DD", "").Replace("\uF8DD", "").Replace("\uF8F6", "")
                        .Replace("\uF8DE", "").Replace("\uF8E1", "");
                    ls_data = ls_data.Replace("\uF8ED", "").Replace("\uF8ED", "").Replace("\uF8ED", "")
                        .Replace("\uF8ED", "").Replace("\uF8E2", "");
                    ls_data = ls_data.Replace('?', ' ');
                    if (ls_keys == string.Empty)
                        ls_colname += dr.GetName(li_j) + (li_j == dr.FieldCount - 1 ? string.Empty : ",");
                    ls_values += ls_data + (li_j == dr.FieldCount - 1 ? string.Empty : ",");
                }
                // The header is written for the first row overall and again for the first row of
                // each chunk, because li_files restarts at 0 there.
                if (ls_keys == string.Empty || li_files == 0)
                {
                    ls_keys = ls_colname;
                    lsb_sql.Append(string.Format("{2} into {0}({1}) values\n", tbname, ls_keys, as_option));
                }
                lsb_sql.Append("(").Append(ls_values)
                    .Append("  )");
                li_files++;
                // Each row is written as soon as it is built, so memory use does not grow with the
                // number of rows.
                lsw.Write(lsb_sql.ToString());
            }
            
            //写文件            
            if (lsw != null) lsw.Close();
            // In single-file mode no path was added during the loop, so filename becomes the only
            // entry.
            if (lfs_files.Count <= 0) lfs_files.Add(ls_file);
            return lfs_files;
        }
        /// <summary>
        /// Extracts a zip package into temppath and runs every .sql file found under it, in any
        /// subfolder. as_option is a comma list of folder names that selects which files run, in
        /// that order, and '%' selects all; a file runs once for each option it matches. The folder
        /// decides how a file runs, and the result is the zip path followed by the collected error
        /// messages, or an empty string when no reported error occurred.
        /// </summary>
        public string ExecuteZipPackage(string zipfile,ref string temppath,string password = "",string as_option = "%")
        {
            string ls_sql=string.Empty;
            StringBuilder lsb_ret=new StringBuilder();
            // An empty or missing temppath falls back to the application's temp\script folder;
            // temppath is a ref parameter, so the caller learns the folder actually used.
            if(temppath==string.Empty||!Directory.Exists(temppath)) temppath=NoName.ApplicationPath+"\\temp\\script\\";
            if(!System.IO.Directory.Exists(temppath)) 
				System.IO.Directory.CreateDirectory(temppath);
            //解压压缩包
            Zip.Decompress(zipfile,temppath,password);

            // The file list is taken once, before any option is processed.
            List<string> lss_files = base_function.GetDirectoryFileList(temppath, "*.sql", SearchOption.AllDirectories);
            string[] ls_options = as_option.Split(',');
            foreach (string ls_option in ls_options)
            {
                if (ls_option == string.Empty) continue;
                foreach (string ls_file in lss_files)
                {
                    zgFile li_info = base_function.GetFileInfo(ls_file);
                    // A file matches an option when its folder path ends with that name and a
                    // backslash, so option table matches files in a ...\table\ folder.
                    if (ls_option != "%" && !li_info.path.ToLower().EndsWith(ls_option + "\\")) continue;
                    ls_sql = base_function.readFile(ls_file);
                    // Scripts in a sqlupdate folder that do not start with 'delimiter $$' are
                    // split on ';' plus CRLF and each piece of at least 10 characters runs alone,
                    // ignoring failures of single pieces; scripts that start with the delimiter
                    // run whole so Execute can split them on '$$'.
                    if (li_info.path.ToLower().EndsWith("sqlupdate\\"))
                    {
                        //不以分隔符开头，为普通sql语句，需要分段执行
                        if (!ls_sql.Trim().ToLower().StartsWith("delimiter $$"))
                        {
                            string[] ls_sqls = ls_sql.Split(new string[] { ";\r\n" }, StringSplitOptions.None);
                            foreach (string ls_ssql in ls_sqls)
                            {
                                if (ls_ssql.Length < 10) continue;
                                try
                                {
                                    Execute(ls_ssql, new object[0]);
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            try
                            {
                                Execute(ls_sql, new object[0]);
                            }
                            catch (Exception er) { lsb_ret.Append(ls_file + "\r\n" + er.Message); }
                        }
                    }
                    else if (li_info.path.ToLower().EndsWith("table\\"))
                    {
                        // Table scripts are skipped when ExistsObject finds a user table with the
                        // name taken from the file information, so rerunning a package does not
                        // try to create those tables again.
                        if (ExistsObject(li_info.Name, "U"))
                        {
                            continue;
                        }
                        try
                        {
                            Execute(ls_sql, new object[0]);
                        }
                        catch(Exception er) { lsb_ret.Append(ls_file + "\r\n" + er.Message); }
                    }else
                    {
                        try
                        {
                            Execute(ls_sql, new object[0]);
                        }
                        catch (Exception er) { lsb_ret.Append(ls_file + "\r\n" + er.Message); }
                    }
                }
            }
            // Errors from the ignored sqlupdate pieces never reach this text.
            if(lsb_ret.Length>0) return zipfile+"\r\n"+lsb_ret.ToString(); return string.Empty;
        }

        /// <summary>
        /// 将DataReader读取的数据转换为JSON
        /// </summary>
        /// <param name="dr">IDataReader数据</param>
        /// <returns>JSON转换后的字符串</returns>
        public string DataReaderToJson(IDataReader dr)
        {
            // Turns each remaining row into a one-line JSON object and joins them with '\n',
            // giving newline-delimited objects rather than a JSON array. Null dates become a fixed
            // placeholder date string, null numbers and booleans 0, and other nulls an empty
            // string. In text values backslashes are doubled, while double quotes and commas are
            // replaced with '#' and line breaks are removed.
            string ls_row = string.Empty;
            StringBuilder lsb_json=new StringBuilder(1024*200);
            string ls_colType = string.Empty;
            string ls_data=string.Empty;
            // A null reader returns an empty string instead of throwing.
            if (dr == null) return string.Empty;
            while (dr.Read())
            {
                ls_row = string.Empty;
                for (int li_j = 0; li_j < dr.FieldCount; li_j++)
                {
                    // Unnamed columns get a positional name, so a nameless third column appears as
                    // column2.
                    ls_row += "\"" + (dr.GetName(li_j) == string.Empty ? "column" + li_j.ToString() : dr.GetName(li_j)) + "\":";

                    ls_colType = dr.GetFieldType(li_j).ToString().ToLower();
                    switch (ls_colType)
                    {
                        case "system.datetime":
                        case "datetime":
                            {
                                ls_data = "\"" + (dr.IsDBNull(li_j) ? "1900-01-01" : dr.GetDateTime(li_j).ToString("yyyy-MM-dd HH:mm:ss.fff")) + "\"";
                                break;
                            }
                        case "system.date":
                        case "date":
                            {
                                ls_data = "\"" + (dr.IsDBNull(li_j) ? "1900-01-01" : dr.GetDateTime(li_j).ToString("yyyy-MM-dd")) + "\"";
                                break;
                            }
                        case "system.boolean":
                        case "boolean":
                            {
                                ls_data = dr.IsDBNull(li_j) ? "0" : (dr.GetBoolean(li_j) ? 1 : 0).ToString();
                                break;
                            }
                        // Numeric type names are written unquoted as JSON numbers.
                        case "long":
                        case "decimal":
                        case "double":
                        case "money":
                        case "bit":
                        case "number":
                        case "numeric":
                        case "int":
                        case "signle":
                        case "short":
                        case "shortint":
                        case "ulong":
                        case "system.decimal":
                        case "system.int":
                        case "int16":
                        case "system.int16":
                        case "int32":
                        case "system.int32":
                        case "int64":
                        case "system.int64":
                        case "system.money":
                        case "float":
                        case "system.float":
                        case "system.double":
                        case "system.long":
                        case "system.ulong":
                        case "single":
                        case "system.single":
                        case "system.uint64":
                        case "uint64":
                        case "uint":
                        case "system.uint32":
                        case "uint32":
                            {
                                ls_data = (dr.IsDBNull(li_j) ? "0" : dr[li_j].ToString());
                                break;
                            }
                        default:
                            {
                                // The order matters: backslashes are doubled before anything else,
                                // so the replacements after it add no backslash that could be
                                // doubled again.
                                ls_data = (dr.IsDBNull(li_j) ? "" : dr[li_j].ToString().Replace("\\", "\\\\").Replace("\"", "#").Replace(",", "#").Replace("\r\n", "").Replace("\n", "").Replace("\uE813", ""));
                                ls_data = "\"" + ls_data + "\"";
                                break;
                            }
                    }
                    ls_row += ls_data;
                    ls_row += (li_j < dr.FieldCount - 1 ? "," : "");
                }
                // Each object sits on its own line.
                ls_row = "{" + ls_row + "}";
                lsb_json.Append(ls_row).Append("\n");
            }
            return lsb_json.ToString();
        }       
        /// <summary>
        /// 根据DataReader构建表名为as_tbname的表定义的SQL语句，自动加载rows的结构，参数化创建表的SQL语句，首列作为主键
        /// </summary>
        /// <param name="dr">根据描述构建表结构的dr</param>
        /// <param name="as_tbname">创建表的名称</param>
        /// <returns>表结构创建的SQL语句</returns>
        public string DataReaderToTableCreateSQL(IDataReader dr, string as_tbname)
        {
            return DataReaderToTableCreateSQL(dr, as_tbname, string.Empty);
        }
        /// <summary>
        /// 根据DataReader构建表名为as_tbname的表定义的SQL语句，自动加载rows的结构，参数化创建表的SQL语句
        /// </summary>
        /// <param name="dr">根据描述构建表结构的dr</param>
        /// <param name="as_tbname">创建表的名称</param>
        /// <param name="as_keys">指定主键栏位</param>
        /// <returns>表结构创建的SQL语句；表结构的SQL语句与原dr的顺序一致，未做栏位排序</returns>
        public string DataReaderToTableCreateSQL(IDataReader dr, string as_tbname, string as_keys)
        {
            // Builds 'create table NAME(...)' from dr's schema only, without reading rows: each
            // column gets its type from GenerateColumnTypeSQL, and the primary key is the first
            // column when as_keys is empty, otherwise the column whose name equals as_keys. The
            // table name is upper-cased.
            string ls_columnname = string.Empty;
            string ls_columnType = string.Empty;
            //标准的表结构
            string ls_sql = string.Empty;
            string ls_pk = string.Empty;
            for (int li_columns = 0; li_columns < dr.FieldCount; li_columns++)
            {
                ls_pk=string.Empty;
                ls_columnname = dr.GetName(li_columns);
                ls_columnType = dr.GetFieldType(li_columns).ToString();
                // With no key given, the first column becomes the primary key.
                if (as_keys == string.Empty && li_columns == 0)
                { 
                    ls_pk = " primary key ";
                }
                else
                {
                    // as_keys is compared as one name, case-insensitively, so a comma list such as
                    // a,b marks no column.
                    if(as_keys.ToLower()==ls_columnname.ToLower()) ls_pk = " primary key ";
                }
                ls_sql += string.Format("{0} {1} {2}{3}\r\n",ls_columnname,this.GenerateColumnTypeSQL(ls_columnType),ls_pk ,
                    li_columns == dr.FieldCount - 1 ? string.Empty : ","
                    );
            }
            // For a first column id of type Int32 the line reads 'id int null  primary key ,',
            // which the two replacements below turn into 'id int primary key not null ,'.
            ls_sql="create table "+as_tbname.ToUpper()+"(\r\n"+ls_sql+");";
            ls_sql=ls_sql.Replace("null  primary key","null primary key");
            ls_sql = ls_sql.Replace("null primary key", "primary key not null");
            return ls_sql;
        }
		/// <summary>
		/// Builds one 'update tbname set ... where 1=1 and key=...;' line per remaining row,
		/// putting columns listed in keycolumn into the filter and all others into SET. If any row
		/// leaves either part empty, for example no key column present or every column a key, the
		/// whole result is an empty string, rows already built included. With keycolumn code and a
		/// row code=A1, qty=3 the line is update t set qty = 3 where 1=1 and code = &lt;literal for
		/// A1&gt;;.
		/// </summary>
		public string DataReaderToUpdateSQL(IDataReader dr,string tbname,string keycolumn)
		{
			string ls_set=string.Empty;
			string ls_where=string.Empty;
			string ls_colType=string.Empty;
			string ls_data=string.Empty;
			StringBuilder lsb_sql=new StringBuilder(20480*1024);
			if(tbname==string.Empty) return string.Empty;
            // Lowered and wrapped in commas here, so the check below needs only the lowered column
            // name.
            keycolumn="," + keycolumn.Trim().ToLower() + ",";
			while(dr.Read())
			{
				ls_set=string.Empty;
				ls_where=string.Empty;
				for(int li_i=0;li_i<dr.FieldCount;li_i++)
				{
					ls_colType=dr.GetFieldType(li_i).ToString();
                    if (dr.IsDBNull(li_i))
                        ls_data = "null";
                    else
                        ls_data=dr[li_i].ToString();

					// DataGenerateSQL lowers the type name itself, so the unlowered name from
					// GetFieldType is enough.
					if(keycolumn.IndexOf(","+dr.GetName(li_i).ToLower().Trim()+",")<0)
						ls_set=ls_set+dr.GetName(li_i)+" = "+ (ls_data=="null"?"null":DataGenerateSQL(ls_data,ls_colType))+",";
					else
                        ls_where = ls_where + " and " + dr.GetName(li_i) 
                            + ( dr.IsDBNull(li_i)?" is ":" = ") 
                            +(dr.IsDBNull(li_i)?"null":DataGenerateSQL(ls_data,ls_colType));
				}
				if(ls_set==string.Empty || ls_where==string.Empty) return string.Empty;
				// The Substring drops the comma left after the last SET term.
				lsb_sql.Append("update ").Append(tbname).Append(" set ").Append(ls_set.Substring(0,ls_set.Length-1))
					.Append(" where 1=1 ").Append(ls_where).Append(";\r\n");
			}
			return lsb_sql.ToString();
		}
        /// <summary>
        /// Prepares the database for the catalog helpers: on MariaDB/MySQL it creates the
        /// sysobjects and syscolumns views if they are missing; for other DBMS nothing is done and
        /// true is returned.
        /// </summary>
        public virtual bool DbInitializtion()
        {
            switch (DBMS.ToUpper())
            {
                case "MARIADB":
                case "MYSQL":
                    return MariaDBDbInitializtion();
                default:
                    break;
            }
            return true;
        }
        /// <summary>
        /// Looks for an object of any type, by name, in the connection's database.
        /// </summary>
        public virtual bool DBObjectExists(string name)
        {
            return ExistsObject(name, "%");
        }
        public virtual string DecribeTableKeycolumn(string ls_table)
        {
            return DecribeTableKeycolumn(ls_table, Database);
        }
        /// <summary>
        /// Lists the columns of unique indexes, the primary key included, of a MariaDB/MySQL table
        /// as text with a leading comma, e.g. ',corpid,code'. A column in several unique indexes
        /// appears once per index. Other DBMS return an empty string.
        /// </summary>
        public virtual string DecribeTableKeycolumn(string ls_table, string dbname)
        {
            string ls_ret = string.Empty;

            string ls_sql = string.Empty;
            IDataReader dr = null;
            switch (DBMS.ToUpper())
            {
                case "MARIADB":
                case "MYSQL":
                    // A 'dbname.' prefix on the table name is removed, because the query filters
                    // on schema and table separately.
                    ls_table = ls_table.Replace(dbname + ".", "");
                    ls_sql = string.Format(
                        @"select column_name from information_schema.statistics 
						where index_schema='{0}' and table_schema='{0}' and table_name='{1}' 
							and non_unique = 0",
                        dbname, ls_table);
                    dr = GetReader(ls_sql);
                    while (dr.Read())
                    {
                        string ls_tmp = dr.IsDBNull(0) ? string.Empty : dr.GetString(0);
                        // Empty names and columns named nd are skipped.
                        if (ls_tmp == string.Empty || ls_tmp.ToLower() == "nd")
                            continue;
                        ls_ret += dr.IsDBNull(0) ? string.Empty : "," + dr.GetString(0);
                    }
                    dr.Close();
                    break;
                default:
                    break;
            }
            return ls_ret;
        }
        /// <summary>
        /// The single-argument form goes through the splitting overload below.
        /// </summary>
        public override int Execute(string sql)
        {
            return Execute(sql, new object[0]);
        }
        /// <summary>
        /// Runs a script that may hold several batches. The text is formatted only when args is
        /// non-empty, so a script with literal braces can be passed without args. It is split on a
        /// line holding only go or, for MariaDB/MySQL, on '$$'; each non-blank piece goes to
        /// base.Execute in order and a failing piece stops the rest. The return value is 0 whatever
        /// ran.
        /// </summary>
        public virtual int Execute(string format, params object[] args)
        {
            int i = 0;
            string sql = args.Length == 0 ? format : string.Format(format, args);
            // The appended CRLF lets a go on the last line, which has no line break after it,
            // still match the '\r\ngo\r\n' separator.
            sql += "\r\n";
            string[] ss = new string[1] { "\r\ngo\r\n" };
            switch (DBMS.ToUpper())
            {
                case "MARIADB":                    
                case "MYSQL":
                    {
                        // MariaDB scripts written as 'delimiter $$ ... $$ delimiter ;' split on
                        // '$$', so a procedure body with inner semicolons stays one piece.
                        ss=new string[1]{"$$"};
                        break;
                    }
                default:
                    break;
            }
            string[] sqls = sql.Split(ss, StringSplitOptions.None);
            for (int li_i = 0; li_i < sqls.Length; li_i++)
            {
                // Removing the word delimiter leaves only the statement text of each piece; pieces
                // that are then blank are skipped.
                sqls[li_i] = sqls[li_i].Replace("delimiter", "");
                if (sqls[li_i].Trim() == string.Empty) continue;
                base.Execute(sqls[li_i]);
            }
            return i;
        }
        /// <summary>
        /// Runs a call written as 'execute name params', adapting it to the DBMS; text not starting
        /// with execute in any case returns -1 with Errmsg set. Sybase runs the text unchanged and
        /// reports failure as -1 with Errmsg. MariaDB/MySQL turn it into CALL, and other DBMS check
        /// sysobjects and pass comma-split parameters to ExecuteProcedure. In both of those
        /// branches a MySqlException numbered 1234 or 1644 becomes a WarningException and other
        /// errors are rethrown.
        /// </summary>
        public int ExecuteProc(string ls_sql)
        {
            int li_pos=1;
            string as_proc=string.Empty;
            string as_param=string.Empty;
            bool proc_exists=false;
            int li_ret=0;
            //首先获取存储过程名称，加载存储过程
            if(!ls_sql.Trim().ToLower().StartsWith("execute"))
            {
                Errmsg="错误的存储过程调用格式！";
                return -1;
            }
            switch(DBMS.ToUpper()){
                case "SYC":
                case "ASE":
                case "SYBASE":
                    {
                        try
                        {
                            this.Execute(ls_sql, new object[0]);
                        }catch(Exception er){
                            li_ret=-1;
                            Errmsg=er.Message;
                        }
                        break;
                    }
                case "MARIADB":
                case "MYSQL":
                    {
                        // Every occurrence of execute is removed case-insensitively, then the
                        // first space separates name from parameters: execute p_calc 'A',3;
                        // becomes call p_calc('A',3).
                        ls_sql=Regex.Replace(ls_sql,"execute","",RegexOptions.IgnoreCase).Trim();
                        li_pos=ls_sql.IndexOf(" ");
                        if (li_pos >= 0)
                        {
                            as_proc=ls_sql.Substring(0, li_pos);
                            as_param = ls_sql.Substring(li_pos + 1).Trim();
                        }else
                        {
                            as_proc=ls_sql;
                        }
                        if (as_param.EndsWith(";")) {
                            as_param = as_param.Substring(0,as_param.Length-1);
                        }
                        // Without parameters the result is 'call name' with no parentheses.
                        if (as_param != string.Empty) as_param = "(" + as_param + ")";
                        ls_sql = "call " + as_proc + as_param;
                        try
                        {
                            this.Execute(ls_sql, new object[0]);
                        }
                        catch (Exception er)
                        {
                            // 1234 is also the number ConvertProcedureSyntaxToMariaDB gives its
                            // SIGNAL statements, so those surface as warnings, not as ordinary
                            // failures.
                            if(er is MySql.Data.MySqlClient.MySqlException){
                                switch((er as MySql.Data.MySqlClient.MySqlException).Number){
                                    case 1234://自定义SUCCESS
                                    case 1644://自定义的手工终止
                                        throw new WarningException(er.Message);
                                    case 1146://表不存在
                                    case 1054://栏位名不存在
                                    default:
                                        throw;
                                }
                            }
                            throw;
                        }
                        break;
                    }
                default:
                    {                        
                        ls_sql=Regex.Replace(ls_sql,"execute","",RegexOptions.IgnoreCase).Trim();
                        li_pos=ls_sql.IndexOf(" ");
                        if(li_pos>=0)
                        {
                            as_proc=ls_sql.Substring(0,li_pos);
                            as_param=ls_sql.Substring(li_pos+1);
                        }else
                        {
                            as_proc=ls_sql;
                        }
                        // Existence is checked in sysobjects before calling; a missing procedure
                        // returns -1 with Errmsg set.
                        ls_sql=string.Format(
                            @"select 1 from sysobjects where name='{0}'"
                            ,as_proc);
                        IDataReader dr = GetReader(ls_sql);
                        if (dr.Read()) proc_exists=true;
                        dr.Close();
                        if(!proc_exists)
                        {
                            Errmsg="存储过程"+as_proc+"不存在！";
                            return -1;
                        }
                        
                        string[] ls_params=null;
                        // All single quotes are removed before splitting on commas, so a quoted
                        // value containing a comma becomes two arguments.
                        if(as_param.ToLower()!=string.Empty)ls_params=as_param.Replace("'","").Split(',');
                        try
                        {
                            li_ret=this.ExecuteProcedure(as_proc,ls_params);
                        }
                        catch (Exception er)
                        {
                            if (er is MySql.Data.MySqlClient.MySqlException)
                            {
                                switch ((er as MySql.Data.MySqlClient.MySqlException).Number)
                                {
                                    case 1234://自定义SUCCESS
                                    case 1644://自定义的手工终止
                                        throw new WarningException(er.Message);
                                    case 1146://表不存在
                                    case 1054://栏位名不存在
                                    default:
                                        throw;
                                }
                            }
                            throw;
                        }
                        break;
                    }
            }
            // On MariaDB/MySQL li_ret stays 0; in the default branch it carries ExecuteProcedure's
            // result.
            return li_ret;
        }
        public override int ExecuteProcedure(string procname, params object[] args)
        {
            return base.ExecuteProcedure(procname, args);
        }        
        /// <summary>
        /// Executes a script file one line at a time, each non-empty line as its own statement,
        /// inside one transaction: all lines commit together, or at the first failure everything
        /// rolls back, Errmsg is set and the exception is rethrown. Each statement must therefore
        /// fit on one line. A missing file returns false.
        /// </summary>
        public virtual bool ExecuteSQLFile(string SQLFile)
        {
            if (!File.Exists(SQLFile)) return false;

            DbTransaction ltran = this.BaseConnection.BeginTransaction();
            DbCommand lcmd=this.BaseConnection.CreateCommand();
            lcmd.Transaction = ltran;
            lcmd.CommandType = CommandType.Text;
            using (StreamReader sr = new StreamReader(SQLFile))
            {
                try
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Blank lines are skipped, but lines of spaces only are still executed.
                        if (line.Length == 0) continue;
                        lcmd.CommandText = line;
                        lcmd.ExecuteNonQuery();
                    }
                    ltran.Commit();
                }
                catch (Exception e) {
                    ltran.Rollback();
                    Errmsg = "错误:" + e.Message; 
                    throw; 
                }
            }
            return true;
        }
        /// <summary>
        /// Looks in the connection's own database.
        /// </summary>
        public override bool ExistsObject(string name, string type)
        {
            return ExistsObject(name, type, Database);
        }
		/// <summary>
		/// Tests whether an object named name of the given type exists by querying the DBMS catalog
		/// and comparing the first returned name case-insensitively with name. On MariaDB/MySQL
		/// type P maps to routines, V to views, U or TABLE to base tables and '%' to the sysobjects
		/// view; SQLite matches sqlite_master.type with LIKE; other DBMS query dbname..sysobjects.
		/// </summary>
		public virtual bool ExistsObject(string name, string type, string dbname)
		{
            string ls_sql = string.Empty;
            string ls_table = "information_schema.TABLES";
            string ls_name = "table_name";
            string ls_schema = string.Empty;
            string ls_tmp = string.Empty;
            name = name.Trim();
            type = type.Trim();
            dbname = dbname.Trim();

            switch (DBMS.ToUpper()){
                case "MARIADB":
                case "MYSQL":
                    {
                        //数据库对象类型为各种任务的表，如果查询是的tablename，则认为是V类型
                        if (name.ToLower() == "sysobjects") type = "V";
                        // Asking about sysobjects itself is forced to a view lookup, because on
                        // MariaDB it exists only as the view MariaDBDbInitializtion creates.
                        switch (type.ToUpper())
                        {
                            case "P"://PROCEDURES
                                {
                                    ls_table = "information_schema.ROUTINES";
                                    ls_name = "routine_name";
                                    ls_schema = "routine_schema";
                                    break;
                                }
                            case "V":
                                {
                                    ls_table = "information_schema.views"; 
                                    ls_name="table_name";
                                    ls_schema = "table_schema";
                                    break;
                                }
                            case "U":
                            case "TABLE":
                                {
                                    ls_table = "information_schema.TABLES";
                                    ls_name = "table_name";
                                    ls_schema = "table_schema";
                                    ls_tmp = " and table_type='BASE TABLE'";
                                    break;
                                }
                            case "%":
                                {
                                    // With an empty table name the format gives 'from
                                    // sysobjects', so the alias becomes the table name and the
                                    // sysobjects view is queried by its name and dbname columns.
                                    ls_table = "";
                                    ls_name = "name";
                                    ls_schema = "dbname";
                                    break;
                                }
                        }
                        // dbname is matched with LIKE, so '%' searches every schema.
                        ls_sql = string.Format("select {1} from {0} sysobjects where {1} = '{2}' " 
                            +" and {3} like '{4}' {5}", ls_table, ls_name, name, ls_schema, dbname, ls_tmp);
                        break;
                    }
                case "SQLITE":
                    {
                        // SQLite names are compared upper-cased, so the lookup ignores case.
                        ls_sql = string.Format("select name from sqlite_master where type like '{0}' and upper(name) = '{1}'",
                            type, name.ToUpper());
                        break;
                    }
                default:
                    {
                        string ls_format = @"SELECT name FROM {2}..sysobjects WHERE NAME='{0}' AND TYPE like '{1}'";
                        // An empty dbname falls back to the connection's Database.
                        string ls_dbname=(dbname==string.Empty)?Database:dbname;
                        ls_sql = string.Format(ls_format, name, type,ls_dbname);
                        break;
                    }
            }
            
            IDataReader dr = this.GetReader(ls_sql);
            bool li_ret = false;
            // Only the first returned row is examined.
            if(dr.Read())
            {
                ls_tmp=dr.IsDBNull(0)?string.Empty:dr.GetString(0);
                li_ret=(ls_tmp.ToLower()==name.ToLower());
            }
            try
            {
                dr.Close();
            }
            catch { }
            return li_ret;
		}
        /// <summary>
        /// 判断数据表是否存在，本方法检索databasename.sysobjects
        /// </summary>
        /// <param name="name">表名</param>
        /// <returns>存在返回true，否则返回false</returns>
        public virtual bool ExistsTable(string name)
        {
            return ExistsTable(name,Database);
        }
        /// <summary>
        /// 判断数据表是否存在，本方法检索databasename.sysobjects
        /// </summary>
        /// <param name="name">表名</param>
        /// <param name="dbname">数据库名</param>
        /// <returns>存在返回true，否则返回false</returns>
        public virtual bool ExistsTable(string name,string dbname)
        {
            // The type code comes from GetTableTypeString: table for SQLite, U otherwise.
            return ExistsObject(name, GetTableTypeString(),dbname);
        }
        public virtual string FormatMariaDBSQLSyntax(string ls_sql)
        {
            return FormatMariaDBSQLSyntax(ls_sql, "all");
        }
        public virtual string FormatMariaDBSQLSyntax(string ls_sql, string as_option)
        {
            //如果含有union all 连接语句，则分段解析
            string ls_ret = string.Empty;
            string[] sqlss = new string[] { "union all" };
            string[] str = ls_sql.Split(
                sqlss, StringSplitOptions.None);
            // A statement containing 'union all' is split, each part converted on its own, always
            // with the all option, and the parts rejoined with union all on its own line.
            if (str.Length > 1)
            {
                for (int li_i = 0; li_i < str.Length; li_i++)
                {
                    ls_ret += FormatMariaDBSQLSyntax(str[li_i]) + (li_i == str.Length - 1 ? string.Empty : "\r\nunion all\r\n");
                }
                return ls_ret;
            }
            // Collapses 'numeric(18, ' and double spaces after datetime and default, looping until
            // none remain, so the fixed patterns below match.
            while (ls_sql.ToLower().IndexOf("numeric(18, ") >= 0)
                ls_sql = Regex.Replace(ls_sql, Regex.Escape("numeric(18, "), "numeric(18,", RegexOptions.IgnoreCase);
            while (ls_sql.IndexOf("datetime  ") >= 0)
                ls_sql = Regex.Replace(ls_sql, Regex.Escape("datetime  "), "datetime ", RegexOptions.IgnoreCase);
            while (ls_sql.IndexOf("default  ") >= 0)
                ls_sql = Regex.Replace(ls_sql, Regex.Escape("default  "), "default ", RegexOptions.IgnoreCase);
            //替换identity -->AUTO_INCREMENT
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("numeric(18,0) identity"), "int identity", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("identity"), "AUTO_INCREMENT", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("nd numeric(18,0)"), "nd int", RegexOptions.IgnoreCase);
            //以下代码不能随意调整，容易出错
            //替换dateadd
            ls_sql = SetMariaDBDateadd(ls_sql);
            //替换getdate()函数为now
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("getdate()"), "now()", RegexOptions.IgnoreCase);
            // Renames done one after another: getdate() to now() and isnull( to ifnull(; a
            // datetime default of now() is then dropped, and a not-null one also becomes nullable.
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("isnull("), "ifnull(", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("datetime default now()"), "datetime", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("datetime not null default now()"), "datetime null", RegexOptions.IgnoreCase);
            // convert(char(10),x,102) becomes date_format(x,'%Y-%m-%d') and convert(char(8),x,108)
            // becomes date_format(x,'%H:%i:%s'); the format argument and the function name are
            // replaced separately.
            ls_sql = Regex.Replace(ls_sql, Regex.Escape(",102)"), ",'%Y-%m-%d')", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("convert(char(10),"), "date_format(", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape(",108)"), ",'%H:%i:%s')", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("convert(char(8),"), "date_format(", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape(")concat"), ")", RegexOptions.IgnoreCase);
            // The double-bar concatenation operator becomes a comma.
            ls_sql = ls_sql.Replace("||", ",");
            ls_sql = Regex.Replace(ls_sql, Regex.Escape(")cast"), ")", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("datalength("), "length(", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("charindex("), "instr(", RegexOptions.IgnoreCase);
            // Rewrites ' AS ' in any case to lower-case ' as ', the separator
            // SetMariaDBStringAddtion splits on.
            ls_sql = Regex.Replace(ls_sql, Regex.Escape(" as "), " as ", RegexOptions.IgnoreCase);

            // nowdate() expands to the current date and time formatted as text.
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("nowdate()"), "date_format(now(),'%Y-%m-%d %H:%i:%s')", RegexOptions.IgnoreCase);

            // Removing the marker pair uncomments sections that are meant only for MariaDB.
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("/*mariadb"), "", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("mariadb*/"), "", RegexOptions.IgnoreCase);

            // ConvertProcedureSyntaxToMariaDB passes an empty option, so procedure scripts skip
            // the '+' conversion.
            if (as_option == "all")
            {
                //字符串支持+连接符，所以必须在括号后面执行
                ls_sql = SetMariaDBStringAddtion(ls_sql);
            }
            return ls_sql;
        }

        /// <summary>
        /// Adapts SQL for SQLite: getdate() becomes the client's current time as a quoted
        /// yyyy-MM-dd HH:mm:ss.fff literal fixed at formatting time, identity becomes
        /// AUTO_INCREMENT, sum( becomes total(, concat wrappers are removed and convertToStr(
        /// becomes convert(char,.
        /// </summary>
        public virtual string FormatSQLiteSQLSyntax(string ls_sql)
        {
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("getdate()"), "'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'" , RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("GETDATE()"), "'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")  + "'", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("identity"), "AUTO_INCREMENT", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("sum("), "total(", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("concat("), "", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape(")concat"), "", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("convertToStr("), "convert(char,", RegexOptions.IgnoreCase);
            return ls_sql;
        }

        /// <summary>
        /// Maps the MariaDB- and Sybase-style spellings onto SQL Server: fetch status, now, ifnull,
        /// deallocate cursor, '||' to '+', convertToStr and LOCATE, then date_add and date_format
        /// calls through SetSQLServerDateadd.
        /// </summary>
        public virtual string FormatSQLServerSQLSyntax(string ls_sql)
        {
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("@@sqlstatus"), "@@fetch_status", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("charlength"), "datalength", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("now()"), "getdate()", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("ifnull("), "isnull(", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("@@SQLSTATUS"), "@@FETCH_STATUS", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("deallocate cursor"), "deallocate", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("deallocate  cursor"), "deallocate", RegexOptions.IgnoreCase);
            // A procedure header line 'as' gains WITH ENCRYPTION before it.
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("\r\nas\r\n"), "\r\nWITH ENCRYPTION\r\nas\r\n", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("concat("), "", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql,Regex.Escape(")concat"), "", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("||"), "+", RegexOptions.IgnoreCase);            
            // Every double quote becomes a single quote, inside literals too.
            ls_sql = Regex.Replace(ls_sql,"\"", "'");
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("convertToStr("), "convert(char,", RegexOptions.IgnoreCase);            
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("date_format(now(),'%Y-%m-%d')"), "convert(char(10),getdate(),102)", RegexOptions.IgnoreCase);            
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("date_format(now(),'%H:%i:s')"), "convert(char(8),getdate(),108)", RegexOptions.IgnoreCase);            
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("nowdate()"), "convert(char(10),getdate(),102)+' '+convert(char(8),getdate(),108)", RegexOptions.IgnoreCase);            
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("LOCATE("), "charindex(", RegexOptions.IgnoreCase);
            ls_sql = SetSQLServerDateadd(ls_sql);
            return ls_sql;
        }
        public virtual string FormatSQLSyntax(string ls_sql)
        {
            return FormatSQLSyntax(ls_sql,this.DBMS);
        }
        /// <summary>
        /// Chooses the converter by DBMS name: MariaDB/MySQL, SQLite, SQL Server names (SQLSERVER,
        /// MSS, MSSQL) and Sybase-family names including ODBC, ODB and ASA; any other name returns
        /// the SQL unchanged. GetReader calls this on every query, so all SQL read through this
        /// class passes through it.
        /// </summary>
        public virtual string FormatSQLSyntax(string ls_sql, string as_dbms)
        {
            switch (as_dbms.ToUpper())
            {
                case "MARIADB":
                case "MariaDB":
                case "MYSQL":
                    return FormatMariaDBSQLSyntax(ls_sql);
                case "SQLITE":
                case "SQLite":
                    return FormatSQLiteSQLSyntax(ls_sql);
                case "SQLSERVER":
                case "MSS":
                case "MSSQL":
                    return FormatSQLServerSQLSyntax(ls_sql);
                case "ODBC":
                case "ODB":
                case "SYBASE":
                case "SYC":
                case "ASA":
                    return FormatSybaseSQLSyntax(ls_sql);
                default:
                    return ls_sql;
            }
        }
        /// <summary>
        /// Like the SQL Server conversion but for Sybase: fetch status maps back to sqlstatus, and
        /// neither double quotes nor procedure headers are rewritten.
        /// </summary>
        public virtual string FormatSybaseSQLSyntax(string ls_sql)
        {
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("@@fetch_status"), "@@sqlstatus", RegexOptions.IgnoreCase);            
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("now()"), "getdate()", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("ifnull("), "isnull(", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape("concat("), "", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql, Regex.Escape(")concat"), "", RegexOptions.IgnoreCase);
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("||"), "+", RegexOptions.IgnoreCase);            
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("convertToStr("), "convert(char,", RegexOptions.IgnoreCase);            
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("date_format(now(),'%Y-%m-%d')"), "convert(char(10),getdate(),102)", RegexOptions.IgnoreCase);            
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("date_format(now(),'%H:%i:s')"), "convert(char(8),getdate(),108)", RegexOptions.IgnoreCase);            
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("nowdate()"), "convert(char(10),getdate(),102)+' '+convert(char(8),getdate(),108)", RegexOptions.IgnoreCase);            
            ls_sql = Regex.Replace(ls_sql,Regex.Escape("LOCATE("), "charindex(", RegexOptions.IgnoreCase);
            ls_sql = SetSQLServerDateadd(ls_sql);
            return ls_sql;
        }
		/// <summary>
		/// Maps a .NET type name, case-insensitively, to a column definition for generated CREATE
		/// TABLE text: integer and boolean names give 'int null', decimal/numeric 'numeric(12,4)
		/// null', date types 'datetime null', and anything else, such as System.String,
		/// 'varchar(50) null'.
		/// </summary>
		public string GenerateColumnTypeSQL(string as_colType)
		{
			string ls_ret=string.Empty;
			switch(as_colType.ToLower())
			{
				case "system.int32":
                case "int32":				
				case "int":
				case "int64":
				case "system.boolean":
                case "boolean":
				case "bool":
					ls_ret="int null"; break;
                case "system.decimal":
                case "decimal":
                case "system.numeric":
                case "numeric":
					ls_ret="numeric(12,4) null"; break;
                case "system.date":
                case "date":
                case "system.datetime":
                case "datetime":
					ls_ret="datetime null"; break;
				default:
					ls_ret="varchar(50) null"; break;
			}
			return ls_ret;
		}
        public virtual string GenerateConnectionString()
        {
            return GenerateConnectionString(this.ConnectionType);
        }
        /// <summary>
        /// Delegates to the base_function builders with the loaded settings; only OLEDB and ODBC
        /// are recognised, any other type returns an empty string.
        /// </summary>
        public virtual string GenerateConnectionString(string ConnType)
        {
            string ret = string.Empty;
            // For SQLite the file path in DBFile is passed as DBParm.
            if (DBMS.ToUpper() == "SQLITE") DBParm = DBFile;
            switch (ConnType.ToUpper())
            {
                case "OLEDB":
                    ret = base_function.GenarateOleDbConnectionString(
                        OleDBDriver, DBMS, ServerName, Database,
                        Logid, LogPass, DBParm, ServerIP,ServerPort);
                    break;
                case "ODBC":
                    ret = base_function.GenarateConnectionString(
                        OdbcDriver, DBMS, ServerName, Database,
                        Logid, LogPass, DBParm, ServerIP, ServerPort);
                    break;
            }            
            return ret;
        }
        public virtual string GenerateIdentityString(string tbname)
        {
            return GenerateIdentityString(this.DBMS, tbname);
        }
        public virtual string GenerateIdentityString(string dbtype,string tbname)
        {
            string ret = string.Empty;

            switch(dbtype.ToUpper())
            {
                case "SQLITE":
                    ret = "select last_insert_rowid();";
                    break;
                case "MYSQL":
                case "MARIADB":
                    ret = "select LAST_INSERT_ID(); ";
                    break;
                case "MSS":
                case "MSSQL":
                case "SQLSERVER":
                default:
                    ret = "select  @@IDENTITY;";
                    break;
            }
            return ret; 
        }
		/// <summary>
		/// Creates the data adapter that matches ConnectionType and DBMS, casting the command to
		/// the provider's command type; SQLite under OLEDB and unknown connection types throw
		/// NotSupportedException.
		/// </summary>
		protected override DbDataAdapter GetDataAdapter(DbCommand command)
		{
			switch(ConnectionType.ToUpper())
			{
				case "OLEDB":
                    switch (DBMS.ToUpper())
                    {
                        case "SQLITE":
                            throw new NotSupportedException(DBMS);
                        case "ASE":
                        case "MARIADB":
                            return new MySqlDataAdapter(command as MySqlCommand);
                        default:

                            return new OleDbDataAdapter(command as OleDbCommand);                            
                    }
				case "ODBC":
					return new OdbcDataAdapter(command as OdbcCommand);
				default:
					throw new NotSupportedException(ConnectionType);
			}
		}
        public virtual string GetMariaDBAddColumnSyntax(string as_tbname)
        {
            return GetMariaDBAddColumnSyntax(Database, as_tbname);
        }
        /// <summary>
        /// Builds 'ALTER TABLE t ADD COLUMN c type NULL AFTER prev;' for every column of as_tbname
        /// except the first, joining the syscolumns view with itself on colid - 1 so each column is
        /// placed after its predecessor. Lengths are added for char and varchar and precision,scale
        /// for decimal, numeric and double. The syscolumns view created by MariaDBDbInitializtion
        /// must exist.
        /// </summary>
        public virtual string GetMariaDBAddColumnSyntax(string as_database, string as_tbname)
        {
            //获取表中的栏位结构部分
            string ls_ret = string.Empty;

            string ls_sql = string.Empty;

            IDataReader dr = null;

            
            ls_sql = string.Format(
@"select concat('ALTER TABLE ',s1.table_name,' ADD COLUMN ',s1.name,' ',s1.coltype,
(case when s1.coltype ='varchar' or s1.coltype='char' then concat('(',s1.length,')')
		when (s1.coltype = 'decimal' or s1.coltype='numeric' or s1.coltype='double') and s1.prec is not null and s1.scale is not null
			then concat('(',s1.prec,',',s1.scale,')')
		when s1.coltype ='int' or s1.coltype='long' or s1.coltype='bit' then ''
		when s1.coltype = 'datetime' or s1.coltype='date' then ''
		else ''
end)

,' NULL AFTER ',s2.name,';') 
	from syscolumns s1,syscolumns s2
	where s1.dbname='{0}' and s2.dbname='{0}'
			and s1.table_name='{1}'
			and s2.table_name = s1.table_name
			and s2.colid = s1.colid - 1;"
, as_database, as_tbname);
            // The statements are concatenated with no separator beyond their own ';'.
            dr = GetReader(ls_sql);
            while (dr.Read())
            {
                ls_ret += (dr.GetString(0));
            }
            dr.Close();
            return ls_ret;
        }
        /// <summary>
        /// Returns the names of a MariaDB procedure's parameters in declared order. The catalog
        /// must list exactly length names: fewer throw after reading, and more end in an index
        /// error before the count check.
        /// </summary>
        protected virtual string[] GetMariaDBProcedureParameterNames(string procname, int length)   
        {
            string[] parameterNames = new string[length];  

            //========== 获取MariaDB的存储过程参数名 ===========
            string ls_sql=string.Format(
@"SELECT PARAMETER_NAME FROM information_schema.parameters WHERE ROUTINE_TYPE='PROCEDURE' AND SPECIFIC_NAME='{0}' AND SPECIFIC_SCHEMA='{1}' ORDER BY ordinal_position"
                ,procname,Database);
            IDataReader reader = GetReader(ls_sql);
            int i = 0;
            while(reader.Read())
            {
                parameterNames[i] = reader.GetString(0);
                i++;
            }
            reader.Close();
            if (i != length) throw new Exception("存储过程参数数量不一致");

            return parameterNames; 
        }

        public virtual string GetMariaDBTableIndexes(string as_tbname)
        {
            return GetMariaDBTableIndexes(Database, as_tbname);
        }
        public virtual string GetMariaDBTableIndexes(string as_database,string as_tbname)
        {
            return GetMariaDBTableIndexes(as_database, as_tbname, "%");
        }
        /// <summary>
        /// Rebuilds 'create index name on table(col,...);' statements from InnoDB's system tables
        /// in information_schema, which name tables as 'db/table'. as_index filters index names
        /// with LIKE, '%' for all, and rows with index type 3 are excluded.
        /// </summary>
        public virtual string GetMariaDBTableIndexes(string as_database, string as_tbname, string as_index)
        {
            string ls_sql = string.Empty;
            IDataReader dr = null;
            IDataReader dr1 = null;
            string ls_columns = string.Empty;
            int li_indexid = 0;
            string ls_tmp = string.Empty;
            StringBuilder lsb_ret = new StringBuilder();
            #region 取索引(information_schema)
            ls_sql=string.Format(
@"select 
	substring(INNODB_SYS_TABLES.name,1,LOCATE('/',INNODB_SYS_TABLES.name) - 1) as dbname,
	INNODB_SYS_INDEXES.table_id as table_id,
	INNODB_SYS_TABLES.name as table_name,
	substring(INNODB_SYS_TABLES.name,LOCATE('/',INNODB_SYS_TABLES.name) + 1,20) as tbname,
	INNODB_SYS_INDEXES.index_id as index_id,
	INNODB_SYS_INDEXES.name as index_name,
	INNODB_SYS_INDEXES.type as index_type
from information_schema.INNODB_SYS_TABLES INNODB_SYS_TABLES,information_schema.INNODB_SYS_INDEXES INNODB_SYS_INDEXES
where INNODB_SYS_INDEXES.table_id = INNODB_SYS_TABLES.table_id
	and INNODB_SYS_TABLES.name like '%/%'
	and INNODB_SYS_TABLES.name = concat('{0}','/','{1}')
	and INNODB_SYS_INDEXES.name like '{2}'
	and INNODB_SYS_INDEXES.type <> 3;"
, as_database, as_tbname, as_index);

            dr = GetTableReader(ls_sql);
            while (dr.Read())
            {
                    // The table name is taken from after the '/' for at most 20 characters, so
                    // 'db/commodity' gives commodity and longer names are cut.
                    ls_tmp = (dr.IsDBNull(3) ? string.Empty : dr.GetString(3));
                    li_indexid = (dr.IsDBNull(4) ? 0 : int.Parse(dr[4].ToString()));
                    ls_columns = (dr.IsDBNull(5) ? string.Empty : dr.GetString(5));
                    ls_columns = "create index "  + ls_columns + " on " + ls_tmp + "(";

                //上面完成构建索引语法

                //构建索引栏位语法                  
                    ls_sql = string.Format(
@"select name from information_schema.INNODB_SYS_FIELDS INNODB_SYS_FIELDS where index_id={0} order by pos asc"
                       , li_indexid.ToString());
                    // The index's columns are read in position order by a second reader opened
                    // while dr is still open.
                    dr1=GetReader(ls_sql);
                    while (dr1.Read())
                    {
                        ls_columns += dr1.GetString(0) + ",";
                    }
                    dr1.Close();
                    ls_columns += ");";
                    // Cuts the comma left after the last column, so 'create index i on t(a,b,);'
                    // becomes 'create index i on t(a,b);'.
                    ls_columns = ls_columns.Replace(",);", ");");
                    lsb_ret.Append(ls_columns);
            }

            dr.Close();

            #endregion 取索引

            return lsb_ret.ToString();

        }
        public virtual string GetMariaDBTableSyntax(string name)
        {
            return GetMariaDBTableSyntax(Database, name);
        }
        /// <summary>
        /// Reconstructs a CREATE TABLE statement for a MariaDB table from
        /// information_schema.columns in column order, then appends its index statements from
        /// GetMariaDBTableIndexes. A table that ExistsTable cannot find gives an empty string.
        /// </summary>
        public virtual string GetMariaDBTableSyntax(string as_database,string name)
        {
            #region 获取表中的栏位结构部分
            string ls_ret = string.Empty;
            string ls_sql = string.Empty;

            IDataReader dr = null;

            string ls_col = string.Empty;
            string ls_type = string.Empty;
            int li_prec = 0;
            int li_length = 0;
            int li_scale = 0;
            string ls_null= "YES";
            string ls_extra = string.Empty;
            string ls_key = string.Empty;
            string ls_default=string.Empty;

            if(!ExistsTable(name,as_database)) return string.Empty;

            ls_sql = string.Format(
@"select
			table_schema as dbname,
			table_name as id,
			table_name as tbname,
			table_name,
			column_name as name,
			ORDINAL_POSITION as colid,
			ORDINAL_POSITION,
			column_default,
			is_nullable as allow_null,
			is_nullable,
			data_type as coltype,
			data_type,
			character_maximum_length as length,
			character_maximum_length,
			numeric_precision as prec,
			numeric_precision,
			numeric_scale as scale,
			datetime_precision,
			column_key,
			extra,
			column_default
		from information_schema.columns
		where table_schema='{0}' and table_name='{1}' order by ORDINAL_POSITION"
, as_database, name);
            dr = GetReader(ls_sql);
            while (dr.Read())
            {
                // Values are read by ordinal: 4 name, 8 is_nullable, 10 data_type, 12 length, 14
                // precision, 16 scale, 18 column_key, 19 extra.
                ls_col = dr.IsDBNull(4) ? string.Empty : dr.GetString(4);
                if (ls_col != string.Empty)
                {
                    ls_type = dr.IsDBNull(10) ? string.Empty : dr.GetString(10);
                    ls_null = dr.IsDBNull(8) ? string.Empty : dr.GetString(8);
                    li_length = dr.IsDBNull(12) ? 0 : int.Parse(dr[12].ToString());
                    li_prec = dr.IsDBNull(14) ? 0 : int.Parse(dr[14].ToString());
                    li_scale = dr.IsDBNull(16) ? 0 : int.Parse(dr[16].ToString());
                    ls_key = dr.IsDBNull(18) ? string.Empty : dr.GetString(18);
                    ls_extra = dr.IsDBNull(19) ? string.Empty : dr.GetString(19);
                    ls_default = dr.IsDBNull(20) ? string.Empty : dr.GetString(20);

                    ls_ret = ls_ret + ls_col + " " + ls_type;
                    switch (ls_type.ToLower())
                    {
                        case "varchar":
                        case "char":
                            ls_ret +=  "(" + li_length.ToString() + ")";
                            break;
                        case "decimal":
                        case "numeric":
                        case "double":
                            ls_ret += "(" + li_prec.ToString()
                                        + "," + li_scale.ToString() + ")";
                            break;
                        default:
                            break;
                    }
                    // A non-nullable varchar(20) key column code becomes 'code varchar(20) NOT
                    // NULL  primary key ,'.
                    if (ls_null.ToUpper() == "NO") ls_ret += " NOT NULL "; else ls_ret += " NULL ";
                    if (ls_key.ToUpper() == "PRI") ls_ret += " primary key ";
                    ls_ret += ls_extra + ",";
                }
            }
            dr.Close();
            // The final ',);' is folded to ');' so the last column leaves no trailing comma.
            ls_ret = "create table " + name + "(\r\n" + ls_ret + ");";
            ls_ret = ls_ret.Replace(",);", ");");
            #endregion 获取表中的栏位结构部分

            #region 获取索引部分
            //生成建立索引的SQL语句
            ls_ret+=GetMariaDBTableIndexes(as_database,name);
            #endregion 获取索引部分
            return ls_ret;
        }

        /// <summary>
        /// MariaDB/MySQL read the names from information_schema; other DBMS use the base lookup.
        /// </summary>
        protected override string[] GetProcedureParameterNames(string procname, int length)     
        {
            string[] parameterNames = new string[length];
            switch (DBMS.ToUpper())
            {
                case "MARIADB":
                case "MYSQL":
                    return GetMariaDBProcedureParameterNames(procname, length);
                default:
                    return base.GetProcedureParameterNames(procname, length);
            }
        }
        /// <summary>
        /// Parses 'execute name p1,p2' into a procedure name and string arguments and opens a
        /// reader on the procedure; Sybase-family DBMS run the text as an ordinary query instead.
        /// Runs of spaces and spaces around commas are collapsed first, and the text must then
        /// start with lower-case execute, otherwise Errmsg is set and null returned. Quotes are
        /// removed and the word space stands for one blank: execute  p_a 'x', space gives p_a with
        /// arguments x and a single space.
        /// </summary>
        public IDataReader GetProcReader(string as_sql)
        {
            IDataReader dr = null;
            int li_pos = 1;
            string ls_sql = as_sql;
            switch (DBMS.ToUpper())
            {
                case "SYC":
                case "SYBASE":
                case "ASE":
                    return GetReader(as_sql);
                default:
                    break;
            }
            //构建SPACE参数
            string[] ss = new string[] { "  ",", ", " ," };
            for (int li_i = 0; li_i < ss.Length; li_i++)
            {
                li_pos = 1;
                // Each pattern is replaced until it no longer occurs, so the loop always ends with
                // li_pos at -1.
                while (li_pos >= 0)
                {
                    switch(ss[li_i])
                    {
                        case "  ":
                            ls_sql=ls_sql.Replace("  ", " ");
                            break;
                        default:
                            ls_sql=ls_sql.Replace(ss[li_i], ss[li_i].Trim());
                            break;
                    }
                    li_pos = ls_sql.IndexOf(ss[li_i]);
                }
            }
            ls_sql = ls_sql.Trim();
            //首先获取存储过程名称，加载存储过程
            if (!ls_sql.StartsWith("execute"))
            {
                Errmsg = "存储过程参数错误！";
                return dr;
            }

            string ls_proc = string.Empty;
            // Because li_pos is -1 here, li_pos + 8 is 7, the length of execute, so the keyword is
            // cut off.
            ls_sql = ls_sql.Substring(li_pos + 8).Trim();
            li_pos = ls_sql.IndexOf(" ");
            string[] param = null;
            if (li_pos >= 0)
            {
                ls_proc = ls_sql.Substring(0, li_pos);
                ls_sql = ls_sql.Substring(li_pos);
                // All quotes are removed before splitting, so arguments can contain neither quotes
                // nor commas.
                param = ls_sql.Trim().Replace("'", "").Replace("space", " ").Split(',');
            }
            else
            {
                ls_proc = ls_sql;
            }
            return GetProcReader(ls_proc, param);

        }
        /// <summary>
        /// Hands the name and arguments to the base procedure reader.
        /// </summary>
        public virtual IDataReader GetProcReader(string procname, params object[] args)
        {
            return base.GetProcedureReader(procname, args);
        }
		/// <summary>
		/// Runs the query and returns its rows as newline-delimited JSON objects from
		/// DataReaderToJson, closing the reader afterwards.
		/// </summary>
		public string GetSQLJSon(string ls_sql)
		{
			string ls_ret=string.Empty;
			IDataReader dr=null;
			dr=GetReader(ls_sql);
			ls_ret=DataReaderToJson(dr);
			dr.Close();
			return ls_ret;
		}
        /// <summary>
        /// Runs the query and serialises the reader with JsenTable.Serialize; the using block
        /// disposes the reader even if serialisation throws, and the exception is rethrown
        /// unchanged.
        /// </summary>
        public string GetSQLResult(string ls_sql)
        {
            string as_ret = string.Empty;
            try
            {
                using (IDataReader dr = GetReader(ls_sql))
                {
                    as_ret=Jalmevik.Data.JsenTable.Serialize(dr);
                    dr.Close();
                }
            }
            catch
            {
                throw;
            }
            return as_ret;
        }
        /// <summary>
        /// Runs an execute text through GetProcReader and returns tab-separated rows with CR and LF
        /// turned into spaces and nulls as empty fields; a text that cannot be parsed gives an
        /// empty string.
        /// </summary>
        public string GetProcResult(string ls_sql)
        {
            IDataReader dr = GetProcReader(ls_sql);
            StringBuilder lsb_ret = new StringBuilder();
            if (dr != null)
            {
                while (dr.Read())
                {
                    for (int li_i = 0; li_i < dr.FieldCount; li_i++)
                    {
                        lsb_ret.Append(dr[li_i].ToString().Trim().Replace('\r', ' ').Replace('\n', ' '));
                        if (li_i != dr.FieldCount - 1)
                        {
                            lsb_ret.Append('\t');
                        }
                    }
                    lsb_ret.Append('\n');
                }

                if (dr != null) dr.Close();
            }
            return lsb_ret.ToString();
        }

        /// <summary>
        /// 根据par 读取快速查找字符串，替代 wf_commquicksearch 函数
        /// </summary>
        /// <param name="window_name">窗口名称</param>
        /// <param name="QuickSearch">查找内容</param>
        /// <returns>查询条件</returns>
        public string GetQuickSerach(string window_name,string QuickSearch)
        {
            // The placeholder is turned back into ';' first, then the window name chooses which
            // kind of search string is built, defaulting to commodity.
            QuickSearch = QuickSearch.Replace("xxxxxxxx", ";");
            switch (window_name)
            {
                case "w_datum_batch_client":
                    return GetQuickQueryString("batch_client",QuickSearch);
                case "w_datum_provider":
                    return GetQuickQueryString("provider", QuickSearch);
                default:
                    return GetQuickQueryString("commodity",QuickSearch);
            }
        }
        /// <summary>
        /// Builds a WHERE fragment for a quick commodity search by probing tables in a fixed order
        /// and returning the first probe that finds a row: exact code, exact barcode, exact
        /// comm_uncode entry, provider code, barcode prefix, code prefix, barcode substring, spell
        /// substring, name substring. Fragments start with ' and ' so they can be appended to an
        /// existing condition. No match returns '1&lt;&gt;1' without a leading and; provider and
        /// batch_client always give ' and 1=1'.
        /// </summary>
        public string GetQuickQueryString(string as_item, string as_data)
        {
            string ls_ret = string.Empty;
            string ls_sql = string.Empty;
            IDataReader dr = null;
            bool li_ret = false;
            string param = string.Empty;
            string ls_header = string.Empty;
            // Empty input returns an empty string, adding no condition at all.
            if (as_data == string.Empty) return param;
            switch (as_item)
            {
                case "commodity":
                    {
                        //转义查找内容中的特殊字符
                        if (DBMS.ToUpper() == "MARIADB" || DBMS.ToUpper() == "MYSQL") as_data = as_data.Replace("\\", "\\\\");
                        // Backslashes are doubled on MariaDB/MySQL just before this, and single
                        // quotes are doubled here, so the input can sit inside the quoted literals
                        // below.
                        as_data = as_data.Replace("'", "''");
                        string[] ss = new string[] { "<splitstring>" };
                        string[] strings = as_data.Split(ss, StringSplitOptions.None);
                        string ls_corpid = string.Empty;
                        // Input such as C01<splitstring>690 limits every probe to corpid C01 and
                        // searches for 690; an empty part before the separator adds no corpid
                        // filter.
                        if (strings.Length > 1)
                        {
                            if(strings[0].Trim()!=string.Empty)ls_corpid = " and corpid='" + strings[0] + "' ";
                            as_data = strings[1];
                        }
                        //检索编码、条码等是否为完全匹配
                        ls_sql = string.Format(@"select code from commodity where code='{0}' {1}", as_data, ls_corpid);
                        dr = GetReader(ls_sql);
                        li_ret = dr.Read();
                        dr.Close();
                        if (li_ret) return string.Format(" and commodity.code='{0}' {1} ", as_data, ls_corpid);
                        ls_sql = string.Format(@"select code from comm_barcode where barcode='{0}' {1}", as_data, ls_corpid);
                        dr = GetReader(ls_sql);
                        li_ret = dr.Read();
                        dr.Close();
                        if (li_ret) return string.Format(
                            @" and exists(select 1 from comm_barcode 
					where comm_barcode.barcode='{0}' {1} and comm_barcode.code=commodity.code) ", as_data, ls_corpid);
                        ls_sql = string.Format(@"select code from comm_uncode where uncode='{0}' {1}", as_data, ls_corpid);
                        // The comm_uncode and provider probes run only when those tables exist in
                        // the connection's database.
                        if (this.ExistsTable("comm_uncode")){
                            dr = GetReader(ls_sql);
                            li_ret = dr.Read();
                            dr.Close();
                            if (li_ret) return string.Format(
                                @" and exists(select 1 from comm_uncode 
					where comm_uncode.uncode='{0}' {1} and comm_uncode.code=commodity.code) ", as_data, ls_corpid);
                        }
                        ls_sql = string.Format(@"select code from provider where code='{0}' {1}", as_data, ls_corpid);
                        if (this.ExistsTable("provider")) { 
                            dr = GetReader(ls_sql);
                            li_ret = dr.Read();
                            dr.Close();
                            // A matching provider code selects commodities through provider_price
                            // rather than through provider.
                            if (li_ret) return string.Format(
                                @" and exists(select 1 from provider_price 
						where provider_price.provider='{0}' {1} and provider_price.code=commodity.code) ", as_data, ls_corpid);
                        }
                        ls_sql = string.Format(@"select code from comm_barcode where barcode like '{0}%' {1}", as_data, ls_corpid);
                        dr = GetReader(ls_sql);
                        li_ret = dr.Read();
                        dr.Close();
                        if (li_ret) return string.Format(
                            @" and exists(select 1 from comm_barcode 
					where comm_barcode.barcode like '{0}%' {1} and comm_barcode.code=commodity.code) ", as_data, ls_corpid);
                        ls_sql = string.Format(@"select code from commodity where code like '{0}%' {1}", as_data, ls_corpid);
                        dr = GetReader(ls_sql);
                        li_ret = dr.Read();
                        dr.Close();
                        if (li_ret) return string.Format(
                            @" and commodity.code like'{0}%' {1}", as_data, ls_corpid);
                        ls_sql = string.Format(@"select code from comm_barcode where barcode like '%{0}%' {1}", as_data, ls_corpid);
                        dr = GetReader(ls_sql);
                        li_ret = dr.Read();
                        dr.Close();
                        if (li_ret) return string.Format(
                            @" and exists(select 1 from comm_barcode 
					where comm_barcode.barcode like '%{0}%' {1} and comm_barcode.code=commodity.code) ", as_data, ls_corpid);
                        ls_sql = string.Format(@"select code from commodity where spell like '%{0}%' {1}", as_data,ls_corpid);
                        dr = GetReader(ls_sql);
                        li_ret = dr.Read();
                        dr.Close();
                        if (li_ret) return string.Format(
                            @" and commodity.spell like '%{0}%' {1} ", as_data, ls_corpid);
                        ls_sql = string.Format(@"select code from commodity where name like '%{0}%' {1}", as_data, ls_corpid);
                        dr = GetReader(ls_sql);
                        li_ret = dr.Read();
                        dr.Close();
                        if (li_ret) return string.Format(
                            @" and commodity.name like '%{0}%' {1} ", as_data, ls_corpid);
                        break;
                    }
                case "provider":
                    return @" and 1=1";
                case "batch_client":
                    return @" and 1=1";
            }
            return "1<>1";
        }
        /// <summary>
        /// Every query is first converted for the DBMS by FormatSQLSyntax. If the provider throws a
        /// MySqlException or InvalidOperationException, the connection is closed, reopened and the
        /// query retried once; a failure on the retry, or any other first failure, is rethrown as a
        /// new exception whose message starts with the SQL text.
        /// </summary>
        public override DbDataReader GetReader(string sql)
        {
            // 按数据库类型转换SQL语法
            sql = FormatSQLSyntax(sql);

            DbDataReader ret = null;

            try
            {
                ret = base.GetReader(sql);
                
            }
            catch (MySqlException)
            {
                // Reopening uses the connection's existing settings.
                BaseConnection.Close();
                BaseConnection.Open();
                try
                {
                    ret = base.GetReader(sql);
                }
                catch (Exception e)
                {
                    throw new Exception(sql + "\r\n" + e.Message + "\r\n" + e.StackTrace);
                }

            }
            catch (InvalidOperationException)
            {
                BaseConnection.Close();
                BaseConnection.Open();
                try
                {
                    ret = base.GetReader(sql);
                }
                catch (Exception e)
                {
                    throw new Exception(sql + "\r\n" + e.Message + "\r\n" + e.StackTrace);
                }

            }
            catch (Exception er)
            {
                throw new Exception(sql + "\r\n" + er.Message + "\r\n" + er.StackTrace);
            }
                
            return ret;
        }
        /// <summary>
        /// Returns the names of a Sybase procedure's parameters, read from syscolumns in colid
        /// order; the count must equal length.
        /// </summary>
        protected virtual string[] GetSybaseProcedureParameterNames(string procname, int length)   
        {
            string[] parameterNames = new string[length];  

            string ls_sql = string.Format(
@"select  b.name from {1}..sysobjects a,{1}..syscolumns b 
				where a.id=b.id and a.type='P' and a.name='{0}' order by b.colid",
                procname, Database);
            IDataReader dr = GetReader(ls_sql);
            int li_i = 0;
            while (dr.Read())
            {
                parameterNames[li_i] = dr.GetString(0);
                li_i++;
            }
            dr.Close();
            if (li_i != length) throw new Exception("存储过程参数数量不一致");

            return parameterNames; 
        }
        public virtual string GetTableKeycolumn(string ls_table,string firstcol)
        {
            return GetTableKeycolumn(ls_table, firstcol, Database);
        }
        /// <summary>
        /// 获取表的关键性写入列的信息：
        /// </summary>
        /// <param name="ls_table">表名</param>
        /// <param name="firstcol">第一列名称</param>
        /// <param name="dbname">数据库名</param>
        /// <returns>列出关键字字符，使用,分隔</returns>
        public virtual string GetTableKeycolumn(string ls_table, string firstcol,string dbname)
        {            
            // Key columns come from a fixed map of table names, matched case-insensitively, e.g.
            // comm_barcode gives corpid,barcode and commodity gives code; any other table uses
            // firstcol.
            switch (ls_table.ToLower())
            {
                case "comm_barcode":
                    return "corpid,barcode";
                case "comm_uncode":
                    return "corpid,uncode";
                case "commodity":
                case "sys_depart":
                case "sys_organ":
                case "sh_scale":
                case "receiver":
                case "receiver_pur":
                case "personnel":
                    return "code";
                case "poslist":
                    return "corpid,posid";
                case "posetup":
                    return "posid,item";
                case "pop_info":
                    return "CORPID,BILLID,DEPART,CODE,BILL_TYPE";
                case "d_datadel":
                    return "CORPID,TBNAME,DEPART,CODE";
                case "vip_integral_set":
                    return "organ,sort";
                case "vip_type":
                    return "type";
                case "vip_cards":
                    return "card_id";
                case "sh_tld":
                    return "plu";
                case "code_list":
                    return "corpid,class,code";
                default:
                    return firstcol;
            }            
        }

        public virtual string GetTableSyntax(string name)
        {
            return GetTableSyntax(this.Database, name);
        }
        public virtual string GetTableSyntax(string as_database, string name)
        {
            return GetTableSyntax(this.DBMS, as_database, name);
        }
        //根据表的定义构建表的SQL语句
        public virtual string GetTableSyntax(string as_dbms,string as_database, string name)
        {
            #region 获取表中的栏位结构部分
            // MariaDB/MySQL go to GetMariaDBTableSyntax; other DBMS read
            // information_schema.columns in the same way, write ordinal 19 (extra) after the null
            // clause and add no primary key marker. The index part is always produced by
            // GetMariaDBTableIndexes, whatever the DBMS.
            string ls_ret = string.Empty;
            string ls_sql = string.Empty;

            IDataReader dr = null;

            string ls_col = string.Empty;
            string ls_type = string.Empty;
            int li_prec = 0;
            int li_length = 0;
            int li_scale = 0;
            string ls_null= "YES";
            string ls_key = string.Empty;
            string ls_auto = string.Empty;
            if(!ExistsTable(name,as_database)) return string.Empty;
            // The existence check above runs for every DBMS, so GetMariaDBTableSyntax performs it
            // a second time.
            switch (as_dbms.ToUpper())
            {
                case "MYSQL":
                case "MARIADB":
                    return GetMariaDBTableSyntax(as_database,name);
                default:
                    ls_sql = string.Format(
                        @"select
			table_schema as dbname,
			table_name as id,
			table_name as tbname,
			table_name,
			column_name as name,
			ORDINAL_POSITION as colid,
			ORDINAL_POSITION,
			column_default,
			is_nullable as allow_null,
			is_nullable,
			data_type as coltype,
			data_type,
			character_maximum_length as length,
			character_maximum_length,
			numeric_precision as prec,
			numeric_precision,
			numeric_scale as scale,
			datetime_precision,
			column_key,
			extra,
			column_default
		from information_schema.columns
		where table_schema='{0}' and table_name='{1}' order by ORDINAL_POSITION"
, as_database, name);
                    dr = GetReader(ls_sql);
                    break;


            }
            while (dr.Read())
            {
                ls_col = dr.IsDBNull(4) ? string.Empty : dr.GetString(4);
                if (ls_col != string.Empty)
                {
                    ls_type = dr.IsDBNull(10) ? string.Empty : dr.GetString(10);
                    ls_null = dr.IsDBNull(8) ? string.Empty : dr.GetString(8);
                    li_length = dr.IsDBNull(12) ? 0 : int.Parse(dr[12].ToString());
                    li_prec = dr.IsDBNull(14) ? 0 : int.Parse(dr[14].ToString());
                    li_scale = dr.IsDBNull(16) ? 0 : int.Parse(dr[16].ToString());
                    ls_auto = dr.IsDBNull(19) ? string.Empty : dr.GetString(19);
                    ls_key = dr.IsDBNull(20) ? string.Empty : dr.GetString(20);

                    ls_ret = ls_ret + ls_col + " " + ls_type;
                    switch (ls_type.ToLower())
                    {
                        case "varchar":
                        case "char":
                            ls_ret +=  "(" + li_length.ToString() + ")";
                            break;
                        case "decimal":
                        case "numeric":
                        case "double":
                            ls_ret += "(" + li_prec.ToString()
                                        + "," + li_scale.ToString() + ")";
                            break;
                        default:
                            break;
                    }
                    if (ls_null.ToUpper() == "NO") ls_ret += " NOT NULL "; else ls_ret += " NULL ";
                    ls_ret += ls_auto + ",";
                }
            }
            dr.Close();
            ls_ret = "create table " + name + "(\r\n" + ls_ret + ");";
            ls_ret = ls_ret.Replace(",);", ");");
            #endregion 获取表中的栏位结构部分

            #region 获取索引部分
            //生成建立索引的SQL语句
            ls_ret+=GetMariaDBTableIndexes(as_database,name);
            #endregion 获取索引部分
            // The result is the CREATE TABLE text followed directly by any index statements.
            return ls_ret;
        }
        
        /// <summary>
        /// Type code used by ExistsTable: table for SQLite, U for everything else.
        /// </summary>
        public virtual string GetTableTypeString()
        {
            switch (this.DBMS.ToUpper())
            {
                case "MARIADB":
                case "MYSQL":
                    return "U";
                case "SQLITE":
                    return "table";
                default:
                    return "U";
            }
        }
        /// <summary>
        /// Proposes the next numeric code for the company or operator table: each table has a
        /// prefix digit, the largest all-digit code with that prefix is read and incremented, and
        /// the result is left-padded with zeros to six digits. With no existing code it starts from
        /// the prefix padded to six, so company yields 500001. Other tables, or a code that does
        /// not parse, give an empty string, the latter with Errmsg set.
        /// </summary>
        public string get_billid(string as_tbname)
        {
            int li_billid = 6;
            string comm_type = string.Empty;
            string ls_sql = string.Empty;
            IDataReader dr = null;
            string ls_billid = string.Empty;

            switch (as_tbname.ToLower())
            {
                case "company":
                    comm_type = "5";
                    break;
                case "operator":
                    comm_type = "2";
                    break;
            }
            if (comm_type != string.Empty)
            {
                // The bracket class in '%[^0-9]%' is SQL Server/Sybase LIKE syntax and excludes
                // codes containing non-digits.
                ls_sql = string.Format("select max(code) from {0} where code like '{1}%' and code not like '%[^0-9]%'", as_tbname, comm_type);
                dr = GetReader(ls_sql);
                if (dr.Read())
                {
                    ls_billid = dr.IsDBNull(0) ? string.Empty : dr.GetString(0);
                }
                dr.Close();
                // (comm_type + "00000000").Substring(0, 6) turns prefix 5 into 500000, the base
                // used when no code exists yet.
                if (ls_billid == string.Empty) ls_billid = (comm_type + "00000000").Substring(0, li_billid);
                try
                {
                    // The padding keeps the last six digits: 123 becomes 00000000123 and
                    // Substring(5, 6) gives 000123, while a seven-digit value loses its first
                    // digit.
                    ls_billid = (int.Parse(ls_billid) + 1).ToString();
                    //保证ls_billid不会受科学计数法的影响
                    ls_billid = ("00000000" + ls_billid).Substring(8 + ls_billid.Length - li_billid, li_billid);
                }
                catch (Exception er)
                {
                    // A parse or overflow failure is reported through Errmsg, and the empty result
                    // tells the caller no code was produced.
                    this.Errmsg = er.Message;
                    ls_billid = string.Empty;
                }
            }
            return ls_billid;
        }

        /// <summary>
        /// Counts occurrences of as_str2 in as_str1, overlapping ones included, by comparing at
        /// every start position: ('aaa', 'aa') gives 2, and a search string longer than the text
        /// gives 0.
        /// </summary>
        public int gf_posdegree(string as_str1, string as_str2)
        {
            int i = 0;
            int li_num = 0, li_length = 0;
            li_length = as_str1.Length - as_str2.Length;
            if (li_length < 0) return 0;
            for (i = 0; i <= li_length; i++)
            {
                if (as_str1.Substring(i, as_str2.Length) == as_str2)
                {
                    li_num += 1;
                }
            }
            return li_num;
        }
        /// <summary>
        /// Creates the syscolumns and sysobjects views over information_schema when no view of that
        /// name exists, so the Sybase-style catalog queries used by ExistsObject and
        /// GetMariaDBAddColumnSyntax work on MariaDB. Existence is checked through
        /// information_schema.views, so the check works before sysobjects exists. Returns true; an
        /// error while creating a view propagates.
        /// </summary>
        public virtual bool MariaDBDbInitializtion()
        {
            //检查 syscolumns、sysobjects 视图，不存在则创建
            List<DbTable> l_dbtables = new List<DbTable>();
            DbTable l_dbtable = null;
            //视图syscolumns
            l_dbtable = new DbTable();
            l_dbtable.name = "syscolumns";
            // syscolumns exposes the current database's columns under both Sybase-style aliases
            // and their information_schema names.
            l_dbtable.CreateSQL = @"create view syscolumns
as
select
	table_schema as dbname,
	table_name as id,
	table_name as tbname,
	table_name,
	column_name as name,
	ORDINAL_POSITION as colid,
	ORDINAL_POSITION,
	column_default,
	is_nullable as allow_null,
	is_nullable,
	data_type as coltype,
	data_type,
	character_maximum_length as length,
	character_maximum_length,
	numeric_precision as prec,
	numeric_precision,
	numeric_scale as scale
from information_schema.columns
where table_schema=database();";
            l_dbtables.Add(l_dbtable);
            //视图sysobjects
            l_dbtable = new DbTable();
            l_dbtable.name = "sysobjects";
            // sysobjects unions tables (U for base tables), routines (P or F) and views (V),
            // limited to the current database unless the current database is information_schema.
            l_dbtable.CreateSQL = @"create view sysobjects
as
select 
	table_name as id,
	table_schema as dbname,
	table_name as name,
	(case when table_type = 'BASE TABLE' then 'U' else '' end) as type,
	table_type,
	engine,
	version,
	table_collation
 from information_schema.TABLES sysobjects 
	where table_schema like (case when database() = 'information_schema' then '%' else database() end)
union all
select 
	routine_name as id,
	routine_schema as dbname,
	routine_name as name,
	(case when routine_type ='procedure' then 'P'
		  when routine_type = 'function' then 'F'
		  else routine_type end) as type,
	'' as table_type,
	'' as engine,
	'' as version,
	'' as table_collation
 from information_schema.ROUTINES sysobjects 
	where routine_schema like (case when database() = 'information_schema' then '%' else database() end)
 union all
 select 
	table_name as id,
	table_schema as dbname,
	table_name as name,
	'V' as type,
	'' as table_type,
	'' as engine,
	'' as version,
	'' as table_collation
 from information_schema.views sysobjects 
 where table_schema like (case when database() = 'information_schema' then '%' else database() end);";
            l_dbtables.Add(l_dbtable);

            foreach (DbTable dbtb in l_dbtables)
            {
                // Execute runs the CREATE VIEW text; since it contains no '$$', it goes as one
                // batch.
                if (!ExistsObject(dbtb.name, "V")) Execute(dbtb.CreateSQL);
            }
            return true;
        } 
        /// <summary>
        /// Creates an unopened provider connection: ODBC gives an OdbcConnection, anything else is
        /// chosen from DBMS by GetConnection(string).
        /// </summary>
        protected override DbConnection GetConnection()
		{
            // Setting CommandTimeout and, for SQLite, ConnectionType here are side effects of
            // every connection creation.
            this.CommandTimeout = 120000;
            //SQLITE创建的连接为OLEDB+SQLITE控件的连接，因此将原来的Connection类型改变
            if (this.DBMS.ToUpper() == "SQLITE") this.ConnectionType = "OLEDB";
            switch (ConnectionType)
			{
				case "ODBC":
					return new OdbcConnection();
				case "OLEDB":
                    return GetConnection(this.DBMS);
				default:
                    return GetConnection(this.DBMS);
			}
        }
        /// <summary>
        /// MARIADB maps to MySqlConnection and SQLITE to SQLiteConnection, ASE throws
        /// NotSupportedException, and every other name, MYSQL included, gets an OleDbConnection.
        /// </summary>
        public virtual DbConnection GetConnection(string as_dbms)
        {
            switch (as_dbms.ToUpper())
            {
                case "MARIADB":
                    return new MySqlConnection();
                case "SQLITE":
                    return new System.Data.SQLite.SQLiteConnection();
                case "ASE":
                    throw new NotSupportedException(as_dbms);
            }
            return new System.Data.OleDb.OleDbConnection();
        }
        public virtual void SetMariaDBConnection()
        {
        }

        /// <summary>
        /// Rewrites dateadd(unit,n,expr) calls into date_add(expr, INTERVAL n unit), working from
        /// the last occurrence back to the first; unit dd becomes day and other units pass through
        /// as written. The call's end is found by counting '(' from the call to the end of the text
        /// and stepping through ')' positions, so the result depends on the parentheses that
        /// follow. dateadd(dd,1,getdate()) becomes date_add(getdate(), INTERVAL 1 day).
        /// </summary>
        public virtual string SetMariaDBDateadd(string ls_sql)
        {
            int li_pos = 0;
            int li_len = 0;
            int li_cnts=0;
            int li_middle = 0;
            string ls_check=string.Empty;
            string ls_newsql=string.Empty;
            string ls_old=string.Empty;
            string ls_new=string.Empty;
            string[] ss = null;
            li_pos = ls_sql.ToLower().LastIndexOf("dateadd(");
            while (li_pos >= 0)
            {
                li_len = ls_sql.Length - li_pos;
                // Four spaces are padded so the substring below can reach two characters past the
                // last ')' found without running off the end.
                ls_check = ls_sql.Substring(li_pos, li_len) + "    ";
                li_cnts = base_function.gf_posdegree(ls_check, "(");
                li_pos = ls_check.Length;
                li_middle = 0;
                for (int li_i = 0; li_i < li_cnts; li_i++)
                {
                    if(li_i!=li_cnts-1){
                        li_pos=ls_check.IndexOf(")",li_middle+1);
                        li_middle=li_pos;
                    }else{
                        // In the example the inner ')' of getdate() lies at index 21, so the call
                        // text is the first 23 characters, ending with the call's own ')'.
                        ls_old=ls_check.Substring(0,li_middle==0?ls_check.Length:li_middle+2);
                    }
                }
                ss=ls_old.Split(',');
                ls_new = ss[0].Replace("dateadd(", "");
                ls_newsql = string.Empty;
                // Arguments from the third on are joined back without commas, and the last
                // character, the call's closing ')', is dropped when the new call is built.
                for(int li_i=2;li_i<ss.Length;li_i++){
                    ls_newsql+=ss[li_i];
                }
                ls_newsql=ls_newsql.Trim();
                switch (ls_new)
                {
                    case "dd":
                        ls_new = "day";
                        break;
                    default:
                        break;
                }
                ls_newsql = "date_add(" + ls_newsql.Substring(0,ls_newsql.Length-1) + ", INTERVAL " + ss[1] + " "+ ls_new +")";

                // Every identical call text is replaced at once.
                ls_sql = ls_sql.Replace(ls_old.Trim(), ls_newsql);

                li_pos = ls_sql.LastIndexOf("dateadd(");
            }
            return ls_sql;
        }
        /// <summary>
        /// Converts '+' string concatenation into concat(): the SQL is cut at each ' as ', and a
        /// piece containing '+' next to a quote has its spaces around '+' removed and its
        /// quote-adjacent '+' turned into commas, then is wrapped in concat(). A leading select
        /// keyword stays outside the call, so select 'a'+name as x from t becomes select
        /// concat('a',name)  as x from t.
        /// </summary>
        public virtual string SetMariaDBStringAddtion(string ls_sql)
        {
            string ls_ret = string.Empty;
            string ls_newsql = string.Empty;
            string[] sqlss = new string[] { " as " };
            // Without any ' as ' the SQL is returned unchanged, so unaliased expressions are not
            // converted.
            string[] strs = ls_sql.Split(sqlss, StringSplitOptions.None);
            if (strs.Length > 1)
            {
                int li_i = 0;
                while (li_i < strs.Length)
                {
                    string ls_part = strs[li_i];
                    if (ls_part.IndexOf("+") < 0)
                    {
                        ls_ret += ls_part + (li_i == strs.Length - 1 ? string.Empty : " as ");
                    }
                    else
                    {
                        ls_newsql = ls_part;
                        // Spaces around '+' are removed until none remain, so the quote tests
                        // below see 'a'+name however it was spaced.
                        while (ls_newsql.IndexOf(" +") >= 0 || ls_newsql.IndexOf("+ ") >= 0)
                        {
                            ls_newsql = ls_newsql.Replace(" +", "+"); ls_newsql = ls_newsql.Replace("+ ", "+");
                        }
                        // A piece where no '+' touches a quote, such as a numeric sum, is kept as
                        // it was.
                        if (ls_newsql.IndexOf("+'") < 0 && ls_newsql.IndexOf("'+") < 0)
                        {
                            ls_ret += ls_part + " as ";
                        }
                        else
                        {
                            // The select keyword is emitted separately so it does not end up
                            // inside concat().
                            if (ls_newsql.ToLower().StartsWith("select"))
                            {
                                ls_ret += "select ";
                                ls_newsql = ls_newsql.Substring(6);
                            }
                            ls_newsql = ls_newsql.Replace("\r\n", "");
                            ls_newsql = ls_newsql.Trim();
                            ls_newsql = ls_newsql.Replace("'+", "',");
                            ls_newsql = ls_newsql.Replace("+'", ",'");
                            ls_ret += "concat(" + ls_newsql + ") " + (li_i == strs.Length - 1 ? string.Empty : " as ");
                        }
                    }
                    li_i++;
                }
            }
            else
            {
                ls_ret = ls_sql;
            }
            return ls_ret;
        }
        public virtual void SetSQLiteConnection()
        {
        }
        /// <summary>
        /// Converts date_add(expr, INTERVAL n day) into dateadd(day, n,expr) and
        /// date_format(expr,'%Y-%m-%d') into convert(char(10),expr,102), each time handling the
        /// last occurrence until none remain. When the last occurrence does not end in ' day)' or
        /// in that format the loop stops, leaving earlier occurrences as they are.
        /// date_add(getdate(), INTERVAL 1 day) becomes dateadd(day, 1,getdate()).
        /// </summary>
        public virtual string SetSQLServerDateadd(string ls_sql)
        {
            string ls_old = string.Empty;
            string ls_newsql = string.Empty;
            int li_pos = 0;
            int li_len = 0;
            while (ls_sql.ToLower().IndexOf("date_add(") >= 0)
            {
                li_pos = ls_sql.ToLower().LastIndexOf("date_add(");
                if (li_pos < 0)
                {
                    break;
                }
                ls_old = ls_sql.Substring(li_pos);
                li_len=ls_old.ToLower().IndexOf(" day)");
                // Stopping here keeps the while loop from repeating forever on a call it cannot
                // convert.
                if(li_len<0){
                    break;
                }
                ls_old = ls_old.Substring(0,li_len+5);
                string[] ss = ls_old.Split(',');
                // The split leaves 'date_add(' on the first piece and ' day)' on the second; both
                // are stripped from the assembled text afterwards.
                ls_newsql = "dateadd(day," + Regex.Replace(ss[1], @"\binterval\s+", "", RegexOptions.IgnoreCase) + "," + ss[0] + ")";
                ls_newsql = Regex.Replace(ls_newsql, Regex.Escape("date_add("), "", RegexOptions.IgnoreCase);
                ls_newsql = Regex.Replace(ls_newsql, Regex.Escape(" day)"), "", RegexOptions.IgnoreCase);
                ls_sql = ls_sql.Replace(ls_old, ls_newsql);
            }
            while (ls_sql.ToLower().IndexOf("date_format(") >= 0)
            {
                li_pos = ls_sql.ToLower().LastIndexOf("date_format(");
                if (li_pos < 0)
                {
                    break;
                }
                ls_old = ls_sql.Substring(li_pos);
                li_len = ls_old.ToLower().IndexOf("'%y-%m-%d')");
                if (li_len < 0)
                {
                    break;
                }
                ls_old = ls_old.Substring(0, li_len + 11);
                string[] ss = ls_old.Split(',');
                // The first split piece holds the expression after 'date_format(', so
                // date_format(getdate(),'%Y-%m-%d') becomes convert(char(10),getdate(),102).
                ls_newsql = "convert(char(10)," + Regex.Replace(ss[0], Regex.Escape("date_format("), "", RegexOptions.IgnoreCase) + ",102)";
                ls_sql = ls_sql.Replace(ls_old, ls_newsql);
            }

            return ls_sql;
        }
        public virtual void SetSybaseASEConnection() {
        }

        /// <summary>
        /// Loads the Main section.
        /// </summary>
        public void SqlcaInitializtion(string iniFile)
		{
			SqlcaInitializtion(iniFile,"Main");
		}
		/// <summary>
		/// Fills the connection settings from an INI section through OptionCarry when the file
		/// exists; a missing file leaves every field unchanged, and an empty section means Main.
		/// Login defaults depend on the DBMS family, and two particular server names force a fixed
		/// login pair. An empty ServerPort gets the usual port for the DBMS, e.g. 3306 for
		/// MySQL/MariaDB and 1433 for SQL Server.
		/// </summary>
		public void SqlcaInitializtion(string aIniFile,string section)
		{
            OptionCarry oc = new OptionCarry(aIniFile);

            if (File.Exists(aIniFile))
            {
                if (section == string.Empty)
                {
                    section = "Main";
                }

                ConnectionType = oc.GetString(section, "ConnectionType", "OLEDB");
                // ConnectionType is read first because it decides which driver key fills Driver.
                Driver = oc.GetString(section, ConnectionType.ToUpper() == "OLEDB" ? "OleDBDriver" : "OdbcDriver", "");
                OdbcDriver = oc.GetString(section, "OdbcDriver", "");
                OleDBDriver = oc.GetString(section, "OleDBDriver", "");
                DBMS = oc.GetString(section, "DBMS", "");
                //数据通信接口时会配置为server
                ServerName = oc.GetString(section, "Server", oc.GetString(section, "ServerName", ""));      //数据库服务器名称
                // Server is read before this with ServerName as its fallback key, so either
                // spelling works in the INI.
                Database = oc.GetString(section, "Database", "wumis");         //长度<=511
                switch (DBMS.ToUpper())
                {
                    case "MARIADB":
                    case "MYSQL":
                        Logid = oc.GetString(section, "Logid", "root");          //用户名
                        LogPass = oc.GetString(section, "LogPass", "<password>");     //密码
                        if (ServerName == "db1.example" || ServerName == "db2.example")
                        {
                            Logid = "dbuser";
                            LogPass = "<password>";
                        }
                        break;
                    default:
                        Logid = oc.GetString(section, "Logid", "sa");          //用户名
                        LogPass = oc.GetString(section, "LogPass", "<password>");     //密码
                        break;
                }
                DBParm = oc.GetString(section, "DBParm", "");//参数

                ServerIP = oc.GetString(section, "ServerIP", "");
                ServerPort = oc.GetString(section, "ServerPort", "");                
                // DBMS names not listed keep an empty port.
                if(ServerPort==string.Empty){
                    switch(DBMS.ToUpper()){
                        case "ASA":
                            ServerPort = "2638";
                            break;
                        case "MYSQL":
                        case "MARIADB":
                            ServerPort = "3306";
                            break;
                        case "MSS":
                        case "MSSQL":
                        case "SQLSERVER":
                            ServerPort = "1433";
                            break;
                        case "SYBASE":
                        case "SYC":
                        case "ASE":
                            ServerPort = "5000";
                            break;
                    }
                }
                //加密方式下解密用户名和密码
                if (CryptType.ToLower() == "fenlavel")
                {
                    // When CryptType holds the one value checked just above, Logid and LogPass are
                    // passed through base_function.SetCryption after all other settings are read.
                    Logid = base_function.SetCryption("", Logid, 2);
                    LogPass = base_function.SetCryption("", LogPass, 2);
                }
            }
		}
		/// <summary>
		///		将制表符分隔的文本生成insert语句，首行为列名
		/// </summary>
		/// <param name="atext">制表符分隔的文本</param>
		/// <param name="tbname">写入的表名</param>
		/// <returns>返回插入或更新数据的SQL语句</returns>
		public string TextGenerateSQL(string atext, string tbname)
		{
			return TextGenerateSQL(atext, tbname, "insert");
		}
		public string TextGenerateSQL(string atext, string tbname, string as_type)
		{
			return TextGenerateSQL(atext, tbname, as_type, "");
		}
		/// <summary>
		/// Turns tab-separated text into SQL: the first line names the columns, and an empty query
		/// 'select cols from tbname where 1&lt;&gt;1' supplies their types. Each later non-empty
		/// line becomes an INSERT, preceded in update mode by a 'delete tbname where 1=1 and key =
		/// ...' line when an as_key column is present. Header code, qty, line A1 and 3, update on
		/// code give a delete ending and code = 'A1', then insert into t(code,qty) values('A1',3).
		/// </summary>
		public string TextGenerateSQL(string atext, string tbname, string as_type, string as_key)
		{
			string ls_SQL=string.Empty;
			string[] ls_text = atext.Split('\n');

			IDataReader dr = null;
			StringBuilder lsb_SQL = new StringBuilder();
			as_type = as_type.ToLower();
			as_key = "," + as_key.ToLower().Trim() + ",";
			// The table name provider is redirected to shop_provider.
			if (tbname.ToLower() == "provider") tbname = "shop_provider";

			if (ls_text.Length > 0)
			{
				string columnname = ls_text[0];
				ls_SQL = ls_text[0].Replace("\t", ",");
				// The query returns no rows; it is run only so the reader reports each column's
				// type.
				ls_SQL = "select " + ls_SQL + " from " + tbname + " where 1<>1";
				dr = GetReader(ls_SQL);
				string ls_tmpSQL = string.Empty;
                int li_i = 1;
                while (li_i < ls_text.Length )
                {
                    // The delete prefix is rebuilt for every line, so key filters never carry over
                    // between rows.
                    if (as_type.ToLower() == "update")
                    {
                        ls_tmpSQL = "delete " + tbname + " where 1=1 ";
                    }
                    // Empty lines, such as the one after a final newline, are skipped.
                    if (ls_text[li_i] == string.Empty)
                    {
                        li_i++;
                        continue;
                    }
                    string[] ls_arr = ls_text[li_i].Split('\t');
					ls_SQL = "values(";
					for (int li_j = 0; li_j < ls_arr.Length; li_j++)
					{
						// Fields beyond the queried column count are ignored.
						if (li_j < dr.FieldCount)
						{
							switch (dr.GetFieldType(li_j).ToString().ToLower())
							{
								case "decimal":
                                case "system.decimal":
								case "int":
                                case "system.int":
                                case "int16":
                                case "system.int16":
                                case "int32":
                                case "system.int32":
                                case "int64":
                                case "system.int64":
								case "money":
                                case "system.money":
								case "float":
                                case "system.float":
                                case "double":
                                case "system.double":
                                case "long":
                                case "system.long":
                                case "ulong":
                                case "system.ulong":
								case "single":
                                case "system.single":
                                case "bit":
									if (ls_arr[li_j] == string.Empty || ls_arr[li_j] == null)
									{
										ls_SQL += "null";
									}
									else
									{
										// Numbers pass through as written; text that does not
										// parse as a number is quoted instead, so the statement
										// stays valid.
										ls_SQL += NumericOrQuotedLiteral(ls_arr[li_j]);
									}
									// Key filters use the same literal as the value list; an empty
									// numeric key is filtered with is null.
									if (as_type == "update" && as_key.IndexOf("," + dr.GetName(li_j).ToLower() + ",") >= 0)
									{
										if (ls_arr[li_j] == string.Empty || ls_arr[li_j] == null)
										{
											ls_tmpSQL = ls_tmpSQL + " and " + dr.GetName(li_j) + " is null";
										}
										else
										{
											ls_tmpSQL = ls_tmpSQL + " and " + dr.GetName(li_j) + " = " + NumericOrQuotedLiteral(ls_arr[li_j]);
										}
									}
									break;
								default:
									ls_SQL = ls_SQL + "'" + EscapeStringLiteral(ls_arr[li_j]) + "'";
									if (as_type == "update" && as_key.IndexOf("," + dr.GetName(li_j).ToLower() + ",") >= 0)
									{
										ls_tmpSQL = ls_tmpSQL + " and " + dr.GetName(li_j) + " = '" + EscapeStringLiteral(ls_arr[li_j]) + "'";
									}
									break;
							}
							if (li_j < dr.FieldCount - 1)
							{
								ls_SQL += ",";
							}
						}
					}
					ls_SQL += ")\r\n";
					ls_SQL = "insert into " + tbname + "(" + ls_text[0].Replace("\t", ",") + ") " + ls_SQL + "\r\n";
					// The delete line is written only when at least one key term was added.
					if (as_type == "update" && ls_tmpSQL.IndexOf(" and ") > 0)
					{
						lsb_SQL.Append(ls_tmpSQL + "\r\n");
					}					
					lsb_SQL.Append(ls_SQL);
                    li_i++;
				}
			}
            dr.Close();
            return lsb_SQL.ToString();
		}
        /// <summary>
        /// Escapes text for a single-quoted literal: null becomes empty, backslashes are doubled on
        /// MariaDB/MySQL, where backslash is an escape character in literals, and single quotes are
        /// doubled everywhere, so it's becomes it''s.
        /// </summary>
        private string EscapeStringLiteral(string value)
        {
            string ls_val = value ?? string.Empty;
            if (DBMS.ToUpper() == "MARIADB" || DBMS.ToUpper() == "MYSQL") ls_val = ls_val.Replace("\\", "\\\\");
            return ls_val.Replace("'", "''");
        }
        /// <summary>
        /// Returns the text unchanged when it parses as a floating-point number in the invariant
        /// culture, as 12.5, -3 or 1e3 do, otherwise an escaped quoted literal; in the numeric case
        /// the original untrimmed text is returned.
        /// </summary>
        private string NumericOrQuotedLiteral(string value)
        {
            double ld_val;
            if (double.TryParse(value.Trim(), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out ld_val))
                return value;
            return "'" + EscapeStringLiteral(value) + "'";
        }
        public virtual bool TBColumnExists(string tbname, string colname)
        {
            return TBColumnExists(Database, tbname, colname);
        }
        /// <summary>
        /// Checks whether colname exists in tbname by joining dbname..sysobjects with syscolumns,
        /// using Database when dbname is empty; a query error counts as not found.
        /// </summary>
        public virtual bool TBColumnExists(string dbname, string tbname, string colname)
        {
            string ls_sql = string.Empty;
            bool li_ret = false;
            if (dbname == string.Empty) dbname = Database;
            switch (DBMS.ToUpper())
            {
                case "SQLITE":
                    ls_sql = string.Format(
                        @"select name from sqlite_master 
                        where type='table' and (name='{0}' or name='{1}' or name='{2}') 
                            and (sql like '%{3} %' or sql like '%{4} %' or sql like '%{5} %')",
                            tbname,tbname.ToUpper(),tbname.ToLower(),
                            colname,colname.ToUpper(),colname.ToLower());
                    throw new Exception();
                default:
                    ls_sql = string.Format(
                        @"select 1 from {0}..sysobjects sysobjects,{0}..syscolumns syscolumns 
                            where sysobjects.name='{1}' and syscolumns.id=sysobjects.id and syscolumns.name='{2}'", 
                        dbname, tbname, colname);
                    if (ls_sql == string.Empty) return false;
                    break;
            }
            IDataReader dr = null;
            
            // Errors from the query are swallowed, and closing is attempted even when no reader
            // was opened, that failure being swallowed too.
            try {
                dr = GetReader(ls_sql);
                li_ret = dr.Read();
            }
            catch { }
            finally
            {
                try
                {
                    dr.Close();
                }
                catch { }
            }
            return li_ret;
        }
        /// <summary>
        /// MariaDB/MySQL procedures get no return-value parameter; other DBMS use the base
        /// behaviour.
        /// </summary>
        protected override bool CreateProcedureReturnParameter(DbCommand cmd)
        {
            switch (DBMS.ToUpper())
            {
                case "MYSQL":
                case "MARIADB":
                    return false;
                default :
                    return base.CreateProcedureReturnParameter(cmd);
            }
        }
        #endregion FUNCTION
    }
}
