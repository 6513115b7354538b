/*
 * Abstract base for a database-specific connection. A subclass supplies the DbConnection and the
 * DbDataAdapter, and this class runs text SQL, transactions and stored procedures over that one
 * lazily created connection. Open stores the connection string and opens BaseConnection. Every
 * Execute/Get method then creates a command from BaseConnection, applies CommandTimeout when it is
 * nonzero, and disposes the command when done. Stored-procedure calls build their command through
 * CreateProcedureCommand, CreateProcedureReturnParameter and CreateProcedureParameters, which
 * subclasses can override. Close drops the cached connection, so the next BaseConnection access
 * asks GetConnection for a new one.
 */
using System;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace Jalmevik.Data
{
    /// <summary>
    /// 给每种数据库提供类似的接口，每个数据库提供一个不同的子类
    /// 
    /// 注意子类必须提供一个带参的构造函数
    /// </summary>
    public abstract class TalderexDbConnection : TalderexDbConnectionBase
    {
        /// <summary>
        /// Null until BaseConnection is first read, and null again after Close.
        /// </summary>
        private DbConnection __BaseConnection = null;

        /// <summary>
        /// 若不使用带参构造函数，则创建成功后必须赋值ConnectionString属性
        /// </summary>
        public TalderexDbConnection()
        {

        }

        /// <summary>
        /// 检查最后得到正常析构
        /// </summary>
        ~TalderexDbConnection()
        {

        }

        #region 打开与关闭连接

        /// <summary>
        /// 获取 数据库连接的一个实例
        /// </summary>
        /// <returns></returns>
        protected abstract DbConnection GetConnection();

        /// <summary>
        /// Used by GetTable and GetProcedureTable to fill a DataTable from a command that is
        /// already prepared.
        /// </summary>
        protected abstract DbDataAdapter GetDataAdapter(DbCommand command);


        /// <summary>
        /// 底层连接对象
        /// </summary>
        public DbConnection BaseConnection
        {
            get
            {
                // GetConnection is called once per open/close cycle, not once per command.
                if (__BaseConnection == null)
                {
                    __BaseConnection = GetConnection();
                }
                return __BaseConnection;
            }
        }
        /// <summary>
        /// 连接字符串
        /// </summary>
        public virtual string ConnectionString { get; set; }
        /// <summary>
        /// 命令超时时间
        /// </summary>
        public int CommandTimeout { get; set; }

        /// <summary>
        /// 连接数据库
        /// </summary>
        public virtual void Open()
        {
            Open(ConnectionString);
        }

        /// <summary>
        /// 连接数据库（必须输入完整的连接字符串）
        /// </summary>
        /// <param name="connstr">连接字符串</param>
        public virtual void Open(string connstr)
        {
            // Closing first means every Open starts from a new connection object, even if the
            // current one is still open.
            Close();
            if (ConnectionString != connstr)
            {
                ConnectionString = connstr;
            }
            // This first read of BaseConnection is where GetConnection creates the object after
            // the Close above.
            BaseConnection.ConnectionString = ConnectionString;
            BaseConnection.Open();
        }

        /// <summary>
        /// 连接数据库
        /// </summary>
        /// <param name="connstr">连接字符串</param>
        public void Open(string format, params object[] args)
        {
            // For example, Open("server={0};database={1}", host, db) formats the string and then
            // opens with it.
            Open(string.Format(format, args));
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public virtual void Close()
        {
            // Reading the field rather than the property avoids creating a connection only to
            // close it.
            if (__BaseConnection == null)
                return;
            if (BaseConnection.State == ConnectionState.Open)
            {
                BaseConnection.Close();
            }
            // Only the reference is dropped here; the old object is closed when open, but not
            // disposed.
            __BaseConnection = null;
        }
        #endregion

        #region 执行操作
        /// <summary>
        /// 执行操作
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>包含作用行数的结果集</returns>
        public override int Execute(string sql)
        {
            using (DbCommand command = BaseConnection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                // Zero leaves the provider's default timeout in place. The same check recurs in
                // each method that builds a command.
                if (CommandTimeout != 0)
                    command.CommandTimeout = CommandTimeout;
                return command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// 创建预处理命令对象
        /// </summary>
        /// <param name="tablename">表名</param>
        /// <returns>预处理命令对象</returns>
        public virtual TalderexDbCommand ExecuteParameter(string tablename)
        {
            TalderexDbCommand command = new TalderexDbCommand(tablename);
            // The command belongs to the current BaseConnection, which must be opened before
            // TalderexDbCommand executes it.
            command.__Command = BaseConnection.CreateCommand();
            command.__Command.CommandType = CommandType.Text;
            if (CommandTimeout != 0)
                command.__Command.CommandTimeout = CommandTimeout;
            return command;
        }
        /// <summary>
        /// 执行操作
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>包含作用行数的结果集</returns>
        public override int ExecuteTransaction(string sql)
        {
            // Declared outside the try so the catch block can roll back. It stays null if
            // BeginTransaction itself throws, and then no rollback is tried.
            DbTransaction trans = null;
            try
            {
                using (trans = BaseConnection.BeginTransaction())
                using (DbCommand command = BaseConnection.CreateCommand())
                {
                    command.Transaction = trans;
                    command.CommandType = CommandType.Text;
                    command.CommandText = sql;
                    if (CommandTimeout != 0)
                        command.CommandTimeout = CommandTimeout;
                    int result = command.ExecuteNonQuery();
                    // Commit runs only after ExecuteNonQuery succeeds. If the statement throws,
                    // the catch block rolls back.
                    trans.Commit();
                    return result;
                }
            }
            catch (Exception e)
            {

                if (trans != null)
                {
                    // A failure during rollback is swallowed, so the exception that propagates is
                    // the one from the statement.
                    try
                    {
                        trans.Rollback();
                    }
                    catch
                    {
                    }
                }
                if (e is MySqlException)
                {
                    // MySQL errors 1234 and 1644 become a WarningException that carries only the
                    // message. Every other MySqlException number and every other exception type is
                    // thrown again.
                    switch ((e as MySqlException).Number)
                    {
                        case 1234:	// 预定义的错误
                        case 1644:	// 存储过程错误
                            throw new WarningException(e.Message);
                        case 1054:
                        case 1146:
                        default:
                            throw e;
                    }
                }
                throw e;
            }
        }
        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>如果被执行的存储过程包含 Return 语句，则返回值为该语句的值，否则返回0</returns>
        public virtual int ExecuteProcedure(string procname, params object[] args)
        {
            using (DbCommand command = CreateProcedureCommand(procname))
            {
                // The return parameter is added before the argument parameters. The default always
                // returns true, so "@result" is read and cast to int after the call. An override
                // that returns false makes the method return 0.
                bool rv = CreateProcedureReturnParameter(command);
                CreateProcedureParameters(command, procname, args);
                command.ExecuteNonQuery();
                return rv ? (int)command.Parameters["@result"].Value : 0;
            }
        }
        /// <summary>
        /// 执行事务处理的存储过程
        /// </summary>
        /// <param name="procname">存储过程名称</param>
        /// <returns>如果被执行的存储过程包含 Return 语句，则返回值为该语句的值，否则返回0</returns>
        public virtual int ExecuteProcedureTransaction(string procname, params object[] args)
        {
            // The transaction is begun before the command exists, and the command joins it below.
            using (DbTransaction trans = BaseConnection.BeginTransaction())
            {
                try
                {
                    using (DbCommand command = CreateProcedureCommand(procname))
                    {
                        command.Transaction = trans;
                        bool rv = CreateProcedureReturnParameter(command);
                        CreateProcedureParameters(command, procname, args);
                        command.ExecuteNonQuery();
                        trans.Commit();
                        return rv ? (int)command.Parameters["@result"].Value : 0;
                    }
                }
                catch (Exception)
                {
                    // Roll back, then rethrow with plain throw, so the caller sees the original
                    // exception.
                    trans.Rollback();
                    throw;
                }
            }
        }
        #endregion

        #region 获取表
        /// <summary>
        /// 获取数据表*通常用途：只读循环* GetCollection是更好的替代
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>数据表</returns>
        public override DataTable GetTable(string sql)
        {
            // The adapter fills a DataTable that holds all rows in memory, so nothing stays tied
            // to the command once it returns.
            using (DbCommand command = BaseConnection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                if (CommandTimeout != 0)
                    command.CommandTimeout = CommandTimeout;
                DataTable dt = new DataTable();
                using (DbDataAdapter adapter = GetDataAdapter(command))
                {
                    adapter.Fill(dt);
                }
                return dt;
            }
        }

        public virtual DataTable GetProcedureTable(string procname, params object[] args)
        {
            // Unlike ExecuteProcedure, no return-value parameter is added here; only the
            // positional arguments are.
            using (DbCommand command = CreateProcedureCommand(procname))
            {
                CreateProcedureParameters(command, procname, args);
                DataTable dt = new DataTable();
                using (DbDataAdapter adapter = GetDataAdapter(command))
                {
                    adapter.Fill(dt);
                }
                return dt;
            }
        }
        #endregion

        #region 获取数据读取器
        /// <summary>
        /// Runs sql and returns a forward-only reader over BaseConnection. Exists relies on it to
        /// test for a first row.
        /// </summary>
        public override DbDataReader GetReader(string sql)
        {
            using (DbCommand command = BaseConnection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                if (CommandTimeout != 0)
                    command.CommandTimeout = CommandTimeout;
                return command.ExecuteReader();
            }
        }
        public virtual DbDataReader GetTableReader(string sql)
        {
            // Loads the whole result through GetTable and then reads it from memory, so the reader
            // does not keep the connection busy.
            return GetTable(sql).CreateDataReader();
        }
        public virtual DbDataReader GetTableReader(string format, params object[] args)
        {
            return GetTableReader(string.Format(format, args));
        }
        /// <summary>
        /// Like GetProcedureTable, this adds only the argument parameters and no return value.
        /// </summary>
        public virtual DbDataReader GetProcedureReader(string procname, params object[] args)
        {
            using (DbCommand command = CreateProcedureCommand(procname))
            {
                CreateProcedureParameters(command, procname, args);
                return command.ExecuteReader();
            }
        }
        #endregion

        #region 获取单值

        public override object GetObject(string sql)
        {
            using (DbCommand command = BaseConnection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                if (CommandTimeout != 0)
                    command.CommandTimeout = CommandTimeout;
                // ExecuteScalar yields the first column of the first row. The typed Get* helpers
                // in the base class convert it.
                return command.ExecuteScalar();
            }
        }
        #endregion

        #region 判断记录是否存在
        public override bool Exists(string sql)
        {
            DbDataReader reader = GetReader(sql);
            // True when the query yields at least one row. The reader is closed right after the
            // first Read.
            bool rv = reader.Read();
            reader.Close();
            return rv;
        }

        #endregion

        #region 内部实现
        /// <summary>
        /// 创建一个存储过程的 Command 对象
        /// </summary>
        /// <param name="procname"></param>
        /// <returns></returns>
        protected virtual DbCommand CreateProcedureCommand(string procname)
        {
            // The caller owns the returned command and must dispose it; every caller here wraps it
            // in using.
            DbCommand command = BaseConnection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = procname;
            if (CommandTimeout != 0)
                command.CommandTimeout = CommandTimeout;
            return command;
        }
        /// <summary>
        /// 默认创建一个存储过程的返回值
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        protected virtual bool CreateProcedureReturnParameter(DbCommand cmd)
        {
            DbParameter para = cmd.CreateParameter();
            para.ParameterName = "@result";
            para.DbType = DbType.Int32;
            para.Direction = ParameterDirection.ReturnValue;
            cmd.Parameters.Add(para);
            return true;
        }
        /// <summary>
        /// 默认的存储过程生成参数方法
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="procname"></param>
        /// <param name="args"></param>
        protected virtual void CreateProcedureParameters(DbCommand cmd, string procname, object[] args)
        {
            // Names and values are paired by position. Args ("x", 5) become @param1="x" and
            // @param2=5, and an empty array adds no parameters.
            string[] names = GetProcedureParameterNames(procname, args.Length);
            for (int i = 0; i < args.Length; ++i)
            {
                DbParameter para = cmd.CreateParameter();
                para.ParameterName = names[i];
                para.Value = args[i];
                cmd.Parameters.Add(para);
            }
        }

        protected virtual string[] GetProcedureParameterNames(string procname, int length)
        {
            string[] name = new string[length];
            for (int i = 0; i < length; ++i)
            {
                // Numbering starts at 1, so index 0 becomes "@param1".
                name[i] = string.Format("@param{0}", i + 1);
            }
            return name;
        }
        #endregion
    }
}
