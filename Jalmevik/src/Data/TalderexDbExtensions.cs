/*
 * Adds by-column-name overloads to IDataReader. Each one resolves the name with GetOrdinal and
 * calls the matching typed getter. Only GetInt32Null and GetStringNull check IsDBNull first,
 * returning 0 or an empty string instead.
 */
using System;
using System.Data;

namespace Jalmevik.Data
{
    public static class TalderexDbExtensions
    {
        /// <summary>
        /// GetOrdinal throws when the name is not a column in the current result.
        /// </summary>
        public static int GetInt32(this IDataReader dr, string name)
        {
            return dr.GetInt32(dr.GetOrdinal(name));
        }

        public static int GetInt32Null(this IDataReader dr, string name)
        {
            int ordinal = dr.GetOrdinal(name);
            // The ordinal is looked up once and used for both the null test and the read.
            return dr.IsDBNull(ordinal) ? 0 : dr.GetInt32(ordinal);
        }

        public static long GetInt64(this IDataReader dr, string name)
        {
            return dr.GetInt64(dr.GetOrdinal(name));
        }

        public static float GetFloat(this IDataReader dr, string name)
        {
            return dr.GetFloat(dr.GetOrdinal(name));
        }

        public static double GetDouble(this IDataReader dr, string name)
        {
            return dr.GetDouble(dr.GetOrdinal(name));
        }

        public static decimal GetDecimal(this IDataReader dr, string name)
        {
	        return dr.GetDecimal(dr.GetOrdinal(name));
        }

        public static string GetString(this IDataReader dr, string name)
        {
            return dr.GetString(dr.GetOrdinal(name));
        }

        public static string GetStringNull(this IDataReader dr, string name)
        {
            int ordinal = dr.GetOrdinal(name);
            // A DBNull column gives an empty string; any other value is read with GetString.
            return dr.IsDBNull(ordinal) ? string.Empty : dr.GetString(ordinal);
        }

        public static DateTime GetDateTime(this IDataReader dr, string name)
        {
            return dr.GetDateTime(dr.GetOrdinal(name));
        }
    }
}
