/*
 * Declares the abstract query surface a concrete connection implements, and builds typed helpers
 * on top of it. The abstract members take finished SQL text. Each params overload only runs
 * string.Format on its format and arguments and passes the result on. Every Get* single-value
 * method calls GetObject, maps null or DBNull to a fixed default, and otherwise converts or casts
 * the value. ET, ETNull and EV turn values into text or numbers for splicing into SQL strings.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Jalmevik.Data
{
    public abstract class TalderexDbConnectionBase
    {
        #region 核心接口

        /// <summary>
        /// 执行操作
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>包含作用行数的结果集</returns>
        public abstract int Execute(string sql);

        /// <summary>
        /// Runs the SQL inside a transaction; TalderexDbConnection commits on success and rolls
        /// back on failure.
        /// </summary>
        public abstract int ExecuteTransaction(string sql);
        /// <summary>
        /// 获取数据表*通常用途：只读循环* GetCollection是更好的替代
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>数据表</returns>
        public abstract DbDataReader GetReader(string sql);
        /// <summary>
        /// 获取数据表*通常用途：只读循环* GetCollection是更好的替代
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>数据表</returns>
        public abstract DataTable GetTable(string sql);

        public abstract object GetObject(string sql);

        public abstract bool Exists(string sql);

        /// <summary>
        /// TalderexDbConnection does not implement this, so each concrete subclass must.
        /// </summary>
        public abstract bool ExistsObject(string name, string type);

        #endregion

        #region 统一的常用接口
        /// <summary>
        /// Arguments are spliced in as text, not sent as parameters. Execute("DELETE FROM t WHERE
        /// id={0}", 5) runs "DELETE FROM t WHERE id=5", and literal braces in the SQL must be
        /// doubled.
        /// </summary>
        public int Execute(string format, params object[] args)
        {
            return Execute(string.Format(format, args));
        }

        public int ExecuteTransaction(string format, params object[] args)
        {
            return ExecuteTransaction(string.Format(format, args));
        }

        /// <summary>
        /// 获取数据表*通常用途：只读循环* GetCollection是更好的替代
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>数据表</returns>
        public DbDataReader GetReader(string format, params object[] args)
        {
            return GetReader(string.Format(format, args));
        }
        /// <summary>
        /// 获取数据表*通常用途：只读循环* GetCollection是更好的替代
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>数据表</returns>
        public DataTable GetTable(string format, params object[] args)
        {
            return GetTable(string.Format(format, args));
        }
        public object GetObject(string format, params object[] args)
        {
            return GetObject(string.Format(format, args));
        }
        public bool Exists(string format, params object[] args)
        {
            return Exists(string.Format(format, args));
        }
        #endregion

        #region 获取单值
        /// <summary>
        /// 获取整形单值
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>整形结果</returns>
        public int GetInt32(string sql)
        {
            object obj = GetObject(sql);
            // Handles long and short results explicitly. Any other type is unboxed straight to
            // int, which throws InvalidCastException for a decimal or a string.
            if (obj == null || obj is DBNull)
                return 0;
            else if (obj is Int64)
                return (int)(long)obj;
            else if (obj is Int16)
            {
                return (short)obj;
            }
            else
            {
                return (int)obj;
            }
        }

        public int GetInt32(string format, params object[] args)
        {
            return GetInt32(string.Format(format, args));
        }

        /// <summary>
        /// 获取长整形单值
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>长整形结果</returns>
        public long GetInt64(string sql)
        {
            object obj = GetObject(sql);
            if (obj == null || obj is DBNull)
                return 0;
            else
                return Convert.ToInt64(obj);
        }

        public long GetInt64(string format, params object[] args)
        {
            return GetInt64(string.Format(format, args));
        }
        /// <summary>
        /// 获取单精度浮点单值
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>单精度浮点结果</returns>
        public float GetFloat(string sql)
        {
            object obj = GetObject(sql);
            // Null and DBNull both give 0.0f; anything else goes through Convert.ToSingle.
            if (obj == null || obj is DBNull)
                return 0.0f;
            else
                return Convert.ToSingle(obj);
        }

        public float GetFloat(string format, params object[] args)
        {
            return GetFloat(string.Format(format, args));
        }
        /// <summary>
        /// 获取双精度浮点单值
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>双精度浮点结果</returns>
        public double GetDouble(string sql)
        {
            object obj = GetObject(sql);
            // A decimal is converted explicitly. Any other type is unboxed straight to double, so
            // a boxed float or int throws InvalidCastException.
            if (obj == null || obj is DBNull)
                return 0.0;
            else if (obj is decimal)
                return (double)(decimal)obj;
            else
                return (double)obj;
        }

        public double GetDouble(string format, params object[] args)
        {
            return GetDouble(string.Format(format, args));
        }
        /// <summary>
        /// 获取高精度浮点单值
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>高精度浮点结果</returns>
        public decimal GetDecimal(string sql)
        {
            object obj = GetObject(sql);
            // Null and DBNull both give decimal.Zero; anything else goes through
            // Convert.ToDecimal.
            if (obj == null || obj is DBNull)
                return decimal.Zero;
            else
                return Convert.ToDecimal(obj);
        }

        public decimal GetDecimal(string format, params object[] args)
        {
            return GetDecimal(string.Format(format, args));
        }

        /// <summary>
        /// 获取字符串单值
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>字符串结果</returns>
        public string GetString(string sql)
        {
            object obj = GetObject(sql);
            // Null and DBNull both give an empty string, so callers cannot tell them from a real
            // empty value.
            if (obj == null || obj is DBNull)
                return string.Empty;
            else
                return obj.ToString();
        }

        public string GetString(string format, params object[] args)
        {
            return GetString(string.Format(format, args));
        }
        /// <summary>
        /// 获取日期单值
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>日期结果</returns>
        public DateTime GetDateTime(string sql)
        {
            object obj = GetObject(sql);
            // Null or DBNull gives a fixed placeholder date. Any non-DateTime value throws when
            // unboxed.
            if (obj == null || obj is DBNull)
                return new DateTime(1900, 1, 1);
            else
                return (DateTime)obj;
        }
        /// <summary>
        /// 获取任意类型的单值
        /// </summary>
        /// <param name="sql">Sql命令</param>
        /// <returns>任意结果</returns>
        public virtual object GetValue(string sql)
        {
            // Returns the raw GetObject result, null or DBNull included. It is virtual so
            // subclasses can post-process it.
            object value = GetObject(sql);
            return value;
        }

        public virtual object GetValue(string format, params object[] args)
        {
            return GetValue(string.Format(format, args));
        }
        #endregion

        #region 辅助方法
        /// <summary>
        /// 根据变量的值生成可直接用于SQL语句连接的变体字符串
        /// </summary>
        /// <param name="obj">变量</param>
        /// <returns>SQL中可直接使用的字符串格式</returns>
        public string ET(object obj)
        {
            // Wraps the value in single quotes and doubles any embedded quotes, so O'Brien becomes
            // 'O''Brien'. Null becomes '' (an empty quoted string).
            if (obj == null)
                return "''";
            else
                return "'" + obj.ToString().Replace("'", "''") + "'";
        }
        /// <summary>
        /// 根据变量的值生成可直接用于SQL语句连接的变体字符串
        /// </summary>
        /// <param name="obj">变量</param>
        /// <returns>SQL中可直接使用的字符串格式</returns>
        public string ETNull(object obj)
        {
            // Same quoting as ET, but null becomes the bare NULL keyword. DBNull.Value is not
            // null, so it goes through ToString and comes out as ''.
            if (obj == null)
                return "NULL";
            else
                return "'" + obj.ToString().Replace("'", "''") + "'";
        }

        public int EV(object obj)
        {
            if (obj == null)
                return 0;
            else
            {
                int nValue = 0;
                // Parses the value's text as an int. "12" gives 12, while "1.5" or "abc" gives 0.
                if (int.TryParse(obj.ToString(), out nValue))
                    return nValue;
                else
                    return 0;
            }
        }
        #endregion
    }
}
