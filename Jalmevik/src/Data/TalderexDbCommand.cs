/*
 * Builds and runs one parameterised INSERT or UPDATE against one table.
 * TalderexDbConnection.ExecuteParameter creates the object with a table name and a DbCommand
 * already bound to its connection. The caller adds column/value pairs with AddParameter, then
 * calls Execute, ExecuteInsert or ExecuteUpdate. Those methods turn the pairs into column text,
 * positional '?' placeholders and DbParameters on that same command. Each Execute* path disposes
 * the command after it runs, so one object serves one statement.
 */
using System.Text;
using System.Data.Common;
using System.Collections.Generic;

namespace Jalmevik.Data
{
    /// <summary>
    /// 预处理命令类型
    /// </summary>
    public class TalderexDbCommand
    {
        #region 类成员

        /// <summary>
        /// Set by TalderexDbConnection.ExecuteParameter. A command runs once only, because Execute*
        /// disposes it.
        /// </summary>
        internal DbCommand __Command = null;
        /// <summary>
        /// Goes into the SQL text exactly as given, with no quoting.
        /// </summary>
        private string __TableName = null;
        /// <summary>
        /// Keys are column names and also DbParameter names. Dictionary.Add throws
        /// ArgumentException on a duplicate name, so a column can be set only once per command.
        /// </summary>
        private Dictionary<string, object> __Parameters = new Dictionary<string, object>();

        #endregion

        #region 构造函数

        internal TalderexDbCommand(string tablename)
        {
            __TableName = tablename;
        }
        #endregion

        #region 成员方法

        public virtual void AddParameter(string name, object value)
        {
            __Parameters.Add(name, value);
        }

        public virtual int Execute(int pkid)
        {
            // A pkid of 0 means a new row. Any other value, negative ones included, updates the
            // row whose id equals it.
            if (pkid == 0)
            {
                return ExecuteInsert();
            }
            else
            {
                return ExecuteUpdate(pkid);
            }
        }

        public virtual int ExecuteInsert()
        {
            return ExecuteInsert(false);
        }

        public virtual int ExecuteInsert(bool orreplace)
        {
            StringBuilder bname = new StringBuilder(256);
            StringBuilder bvalue = new StringBuilder(256);
            // Names, placeholders and DbParameters are built in one loop, so the positional '?'
            // markers line up with the parameters. For a=1 and b=2 this gives "a,b", "?,?" and
            // parameters a then b.
            foreach (var parameter in __Parameters)
            {
                if (bname.Length != 0)
                {
                    bname.Append(',');
                }
                bname.Append(parameter.Key);

                if (bvalue.Length != 0)
                {
                    bvalue.Append(',');
                }
                bvalue.Append('?');

                DbParameter para = __Command.CreateParameter();
                para.ParameterName = parameter.Key;
                para.Value = parameter.Value;
                __Command.Parameters.Add(para);
            }

            // With orreplace false the text reads "INSERT  INTO t(a,b) VALUES(?,?)". With true, "
            // OR REPLACE" sits between INSERT and INTO. If no parameters were added, the lists
            // come out empty, as "t()" and "VALUES()".
            __Command.CommandText = string.Format("INSERT {3} INTO {0}({1}) VALUES({2})", __TableName, bname, bvalue, orreplace ? " OR REPLACE" : "");

            // Disposing here ends the object's one use, because __Command is not recreated.
            using (__Command)
                return __Command.ExecuteNonQuery();
        }

        public virtual int ExecuteUpdate(int pkid)
        {
            StringBuilder bset = new StringBuilder(256);
            foreach (var parameter in __Parameters)
            {
                if (bset.Length != 0)
                {
                    bset.Append(',');
                }
                bset.Append(parameter.Key);
                bset.Append("=?");

                DbParameter para = __Command.CreateParameter();
                para.ParameterName = parameter.Key;
                para.Value = parameter.Value;
                __Command.Parameters.Add(para);
            }

            // For a=1, b=2 and pkid 7 this gives "UPDATE t SET a=?,b=? WHERE id=7". The key is
            // written into the text as a number, and the key column is always named id.
            __Command.CommandText = string.Format("UPDATE {0} SET {1} WHERE id={2}", __TableName, bset, pkid);

            using (__Command)
                return __Command.ExecuteNonQuery();
        }
        #endregion
    }
}
