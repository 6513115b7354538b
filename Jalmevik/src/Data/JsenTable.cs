/*
 * Converts the rows of an IDataReader into tab-separated text and reads the tagged form back into
 * an in-memory table of typed rows. The tagged Serialize writes a five-line header (version, empty
 * name, row count, option flags, reserved count), then one schema line, then one line per row.
 * Deserialize checks that header, builds a JsenColumnSchema from each schema entry and parses
 * every data line into a JsenRow, using the column's one-letter type code. Rows share their
 * table's column array, and JsenRow looks up names in lowercase, which matches the lowercased
 * names the serializer writes. The two untagged Serialize overloads emit rows only, to a string or
 * to a file, with no header that Deserialize could read.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Data;
using System.Linq;

namespace Jalmevik.Data
{
    /// <summary>
    /// Its constructors are protected, so outside code gets an instance only from Deserialize.
    /// Enumeration walks Rows, and Rows is left unset when the table is read in raw mode.
    /// </summary>
    public class JsenTable : IEnumerable
    {
        /// <summary>
        /// Returns null both for the null marker and for a non-string cell, because GetString casts
        /// with as. An unknown column name resolves to ordinal -1, and the row access then throws.
        /// </summary>
        public string GetItemString(int ai_row, string as_column)
        {
            return this.Rows[ai_row].GetString(as_column);
        }

        public string Name { get; private set; }
        /// <summary>
        /// Left unset in raw mode. In parsed mode it holds one entry per tab-separated field of the
        /// schema line.
        /// </summary>
        public JsenColumnSchema[] Columns { get; private set; }
        /// <summary>
        /// Sized from the header's row count. If the input ends early, the trailing entries stay
        /// null.
        /// </summary>
        public JsenRow[] Rows { get; private set; }
        /// <summary>
        /// Set only when Deserialize is called with getrawdata true. It holds the text after the
        /// schema line, with tab, carriage return and newline restored.
        /// </summary>
        public string RowsRaw { get; private set; }
        public JsenRow this[int index]
        {
            get
            {
                return this.Rows[index];
            }
        }

        protected JsenTable() { }
        protected JsenTable(string name)
        {
            Name = name;
        }

        public IEnumerator GetEnumerator()
        {
            return Rows.GetEnumerator();
        }

        /// <summary>
        /// Starts the builder at 1024 characters and returns the same text that the StringBuilder
        /// overload appends.
        /// </summary>
        public static string Serialize(IDataReader dr, JsenTableSerializeOptionEnum options)
        {
            var builder = new StringBuilder(1024);
            Serialize(dr, options, builder);
            return builder.ToString();
        }

        /// <summary>
        /// Appends at sb's current length, so any text already in the builder stays ahead of this
        /// table. The row count is not known until the reader is drained, so an empty count line is
        /// written first and the number is inserted into it at the end.
        /// </summary>
        public static void Serialize(IDataReader dr, JsenTableSerializeOptionEnum options, StringBuilder sb)
        {
            // 标记位 - 版本信息
            int start = sb.Length;
            // Deserialize rejects any first line other than V1.
            sb.Append("V1\n");

            // 标记位 - 表名
            sb.Append('\n');
            // This is the offset of the empty count line from the start of this table's text:
            // "V1\n" plus the empty name line gives 4. The final Insert places the count just
            // before that line's newline.
            int countOffset = sb.Length - start;

            // 标记位 - 记录数
            sb.Append('\n');

            // 标记位 - 配置
            sb.Append(options);
            // The options value is written as its enum name text, which Enum.TryParse turns back
            // into flags on read.
            sb.Append('\n');

            // 标记位 - 保留行数量
            sb.Append(0);
            // Deserialize rejects any reserved count other than 0.
            sb.Append('\n');

            // 结构信息
            char[] si = new char[] { ':', ',', '\t', '\r', '\n' };
            char[] rp = new char[] { '\x08', '\x0b', '\x07' };
            for (int i = 0; i < dr.FieldCount; i++)
            {
                var name = dr.GetName(i).ToLower();
                // Colons and commas are removed because they separate the name, the type code and
                // the type names in the schema line. If a tab, CR or LF is still present after
                // that, the name cannot be stored and the method throws.
                if (name.IndexOfAny(si) != -1)
                {
                    name = name.Replace(",", "").Replace(":", "");
                    if (name.IndexOfAny(si) != -1)
                        throw new ArgumentException("字段名包含非法字符。");
                }

                if (i != 0) sb.Append('\t');

                sb.Append(name);
                sb.Append(':');

                // Each CLR type maps to one code: int and short to I, string to S, long and ulong
                // to L, float and double to D, decimal to M, DateTime to T and byte[] to B. Any
                // other type, bool included, throws NotSupportedException naming that type.
                var type = dr.GetFieldType(i);
                if (type == typeof(int) || type == typeof(short))
                {
                    sb.Append('I');
                }
                else if (type == typeof(string))
                {
                    sb.Append('S');
                }
                else if (type == typeof(long) || type == typeof(ulong))
                {
                    sb.Append('L');
                }
                else if (type == typeof(float) || type == typeof(double))
                {
                    sb.Append('D');
                }
                else if (type == typeof(decimal))
                {
                    sb.Append('M');
                }
                else if (type == typeof(DateTime))
                {
                    sb.Append('T');
                }
                else if (type == typeof(byte[]))
                {
                    sb.Append('B');
                }
                else
                {
                    throw new NotSupportedException(type.ToString());
                }

                // With dbtype set, the provider type name follows the code after a comma; with
                // clrtype set, the CLR name follows after another comma. Substring(7) drops the
                // leading "System.", so System.Int32 is written as Int32.
                if (options.HasFlag(JsenTableSerializeOptionEnum.dbtype))
                {
                    sb.Append(',');
                    sb.Append(dr.GetDataTypeName(i));
                }

                if (options.HasFlag(JsenTableSerializeOptionEnum.clrtype))
                {
                    sb.Append(',');
                    sb.Append(dr.GetFieldType(i).ToString().Substring(7));
                }
            }

            // 数据行
            int len = dr.FieldCount;
            // One array is reused for every row, and GetValues overwrites it each time.
            object[] values = new object[len];
            int rowcount = 0;
            // Each row starts with a newline, so zero rows leave the schema as the last line, with
            // no trailing blank line.
            while (dr.Read())
            {
                sb.Append('\n');
                dr.GetValues(values);
                for (int i = 0; i < len; i++)
                {
                    if (i != 0) sb.Append('\t');
                    var value = values[i];
                    // DBNull is written as a single backtick, which Deserialize turns back into
                    // null.
                    if (value is DBNull)
                    {
                        sb.Append('`');
                    }
                    else if (value is string)
                    {
                        var str = value as string;
                        if (str.IndexOfAny(rp) != -1)
                        {
                            str = str.Replace("\x08", "").Replace("\x0b", "").Replace("\x07", "");
                        }
                        sb.Append(str.Replace('\t', '\x07').Replace('\n', '\x08').Replace('\r', '\x0b'));
                    }
                    else if (value is byte[])
                    {
                        // Bytes become uppercase hex with the dashes removed, two characters per
                        // byte: { 0x0A, 0xFF } is written as 0AFF.
                        sb.Append(BitConverter.ToString(value as byte[]).Replace("-", ""));
                    }
                    else
                    {
                        // Numbers and dates are written with their current-culture ToString, and
                        // Deserialize reads them back with the matching culture-sensitive Parse.
                        sb.Append(value);
                    }
                }
                rowcount++;
            }
            // Inserting the count shifts all the later text. For three rows the header lines then
            // read V1, an empty line, 3.
            sb.Insert(start + countOffset, rowcount);
        }

        /// <summary>
        /// Writes rows only, with no header or schema, and ends each row with a newline. DBNull
        /// becomes an empty field and bool becomes 1 or 0. Tab is encoded as 0x07, CR as 0x08 and
        /// LF as 0x0B. A float, a byte[] or any other unlisted type throws, with the type name as
        /// the message.
        /// </summary>
        public static string Serialize(IDataReader dr)
        {
            var builder = new StringBuilder(4096000);
            var values = new object[dr.FieldCount];
            while (dr.Read())
            {
                dr.GetValues(values);

                bool first = true;
                foreach (var value in values)
                {
                    // The separator is written before the DBNull check, so a null still takes up
                    // its field as an empty string.
                    if (first) { first = false; }
                    else { builder.Append('\t'); }

                    if (value is DBNull)
                    {
                        continue;
                    }
                    else if (value is int)
                    {
                        builder.Append(value);
                    }
                    else if (value is string)
                    {
                        builder.Append((value as string).Replace('\t', '\x07').Replace('\r', '\x08').Replace('\n', '\x0b'));
                    }
                    else if (value is bool)
                    {
                        builder.Append((bool)value ? "1" : "0");
                    }
                    else if (value is decimal || value is double || value is DateTime ||
                        value is long || value is ulong || value is uint ||
                        value is short || value is ushort ||
                        value is byte || value is sbyte)
                    {
                        builder.Append(value);
                    }
                    else
                    {
                        throw new Exception(value.GetType().ToString());
                    }
                }

                builder.Append('\n');
            }

            return builder.ToString();
        }

        /// <summary>
        /// Uses the same line format as the string overload, written to a file that File.Create
        /// makes new or truncates.
        /// </summary>
        public static void Serialize(IDataReader dr, string filename)
        {
            var builder = new StringBuilder(4096000);
            using var fs = File.Create(filename);
            var values = new object[dr.FieldCount];
            while (dr.Read())
            {
                dr.GetValues(values);

                bool first = true;
                foreach (var value in values)
                {
                    if (first) { first = false; }
                    else { builder.Append('\t'); }

                    if (value is DBNull)
                    {
                        continue;
                    }
                    else if (value is int)
                    {
                        builder.Append(value);
                    }
                    else if (value is string)
                    {
                        builder.Append((value as string).Replace('\t', '\x07').Replace('\r', '\x08').Replace('\n', '\x0b'));
                    }
                    else if (value is bool)
                    {
                        builder.Append((bool)value ? "1" : "0");
                    }
                    else if (value is decimal || value is double || value is DateTime ||
                        value is long || value is ulong || value is uint ||
                        value is short || value is ushort ||
                        value is byte || value is sbyte)
                    {
                        builder.Append(value);
                    }
                    else
                    {
                        throw new Exception(value.GetType().ToString());
                    }
                }

                builder.Append('\n');

                // Once the buffer passes 4,000,000 characters, it is passed to xapi.write with the
                // stream and Encoding.Default and then cleared, which keeps memory bounded for
                // large readers. Whatever remains after the last row is written at the end.
                if (builder.Length > 4000000)
                {
                    g.xapi.write(fs, builder.ToString(), Encoding.Default);
                    builder.Length = 0;
                }
            }

            if (builder.Length > 0)
            {
                g.xapi.write(fs, builder.ToString(), Encoding.Default);
            }
        }

        public static JsenTable Deserialize(TextReader reader)
        {
            return Deserialize(reader, false);
        }

        /// <summary>
        /// Reads the header lines in the fixed order that Serialize writes them, and any missing or
        /// malformed line throws NotSupportedException. With getrawdata true the schema is not
        /// parsed and the rest of the text goes to RowsRaw; otherwise Columns and Rows are filled.
        /// </summary>
        public static JsenTable Deserialize(TextReader reader, bool getrawdata)
        {
            if (reader.ReadLine() != "V1") throw new NotSupportedException("无法识别的版本信息。");

            string name = reader.ReadLine();
            if (name == null) throw new NotSupportedException("无效的表名。");

            int length;
            if (!int.TryParse(reader.ReadLine(), out length)) throw new NotSupportedException("无效的记录长度。");

            // 配置信息
            JsenTableSerializeOptionEnum options;
            if (!Enum.TryParse<JsenTableSerializeOptionEnum>(reader.ReadLine(), out options)) throw new NotSupportedException("无效的配置信息。");

            int rv;
            // The reserved line must both parse as an integer and equal 0.
            if (!(int.TryParse(reader.ReadLine(), out rv) && rv == 0)) throw new NotSupportedException("无效的保留行长度。");

            var table = new JsenTable();
            table.Name = name;

            var line = reader.ReadLine();
            // Input that ends right after the header gives an empty table: an empty RowsRaw in raw
            // mode, or zero columns and zero rows in parsed mode.
            if (line == null) // rows is empty
            {
                if (getrawdata)
                {
                    table.RowsRaw = string.Empty;
                }
                else
                {
                    table.Columns = new JsenColumnSchema[0];
                    table.Rows = new JsenRow[0];
                }
                return table;
            }
            else // structure bytes
            {
                // 结构信息
                if (!getrawdata)
                {
                    // Each schema entry has the form name:code, optionally followed by ,dbtype and
                    // ,clrtype. With both flags set, "id:I,INT,Int32" gives name id, code I,
                    // DbTypeName INT and ClrTypeName Int32. The CLR name is taken from the last
                    // position, so it is found whether or not a dbtype entry comes before it.
                    var fields = line.Split('\t');
                    var fieldcount = fields.Length;
                    table.Columns = new JsenColumnSchema[fieldcount];
                    JsenColumnSchema column;
                    string[] f, t;
                    int i = 0;
                    foreach (var field in fields)
                    {
                        column = new JsenColumnSchema();
                        f = field.Split(':');
                        column.Name = f[0];
                        t = f[1].Split(',');
                        column.JsenTypeName = t[0];
                        if (t.Length > 1 && options.HasFlag(JsenTableSerializeOptionEnum.dbtype)) column.DbTypeName = t[1];
                        if (t.Length > 1 && options.HasFlag(JsenTableSerializeOptionEnum.clrtype)) column.ClrTypeName = t[t.Length - 1];

                        table.Columns[i++] = column;
                    }
                }
                if (getrawdata)
                {
                    // Restores tab, CR and LF across all the text after the schema line and leaves
                    // it unparsed.
                    table.RowsRaw = reader.ReadToEnd().Replace('\x0b', '\r').Replace('\x07', '\t').Replace('\x08', '\n');
                }
                else
                {
                    // 数据行
                    table.Rows = new JsenRow[length];
                    JsenRow row;
                    string[] datafields;
                    int rowindex = 0;
                    // Reading stops at the end of input or once the header's count is reached. A
                    // line whose field count differs from the schema's throws.
                    while ((line = reader.ReadLine()) != null && rowindex < length)
                    {
                        datafields = line.Split('\t');
                        if (!(table.Columns.Length == datafields.Length)) throw new ArgumentOutOfRangeException("datafields.Length");

                        // Every row shares the table's Columns array rather than holding a copy.
                        row = new JsenRow(table.Columns);
                        table.Rows[rowindex++] = row;

                        for (int i = 0; i < datafields.Length; i++)
                        {
                            // Each field is unescaped before it is typed, so a string cell gets
                            // back its tabs and line breaks.
                            var datafield = datafields[i].Replace('\x0b', '\r').Replace('\x07', '\t').Replace('\x08', '\n');
                            // A lone backtick is the null marker, and IsDBNull reports such a cell
                            // as true.
                            if (datafield == "`")
                            {
                                row._dataFields[i] = null;
                            }
                            else
                            {
                                // The value is parsed according to the column's type code, and an
                                // unknown code throws NotSupportedException.
                                switch (table.Columns[i].JsenTypeName)
                                {
                                    case "I": row._dataFields[i] = int.Parse(datafield); break;
                                    case "S": row._dataFields[i] = datafield; break;
                                    case "D": row._dataFields[i] = double.Parse(datafield); break;
                                    case "M": row._dataFields[i] = decimal.Parse(datafield); break;
                                    case "L": row._dataFields[i] = long.Parse(datafield); break;
                                    case "T": row._dataFields[i] = DateTime.Parse(datafield); break;
                                    case "B":
                                        // Hex pairs are decoded into bytes, so "0AFF" gives 0x0A
                                        // and 0xFF. The integer division leaves an odd trailing
                                        // character unread.
                                        var bin = new byte[datafield.Length / 2];
                                        for (int k = 0; k < bin.Length; k++)
                                        {
                                            bin[k] = byte.Parse(datafield.Substring(k * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                                        }
                                        row._dataFields[i] = bin;
                                        break;
                                    default: throw new NotSupportedException();
                                }
                            }
                        }
                    }
                }
                return table;
            }
        }
    }

    /// <summary>
    /// Describes one column as read from the schema line, with internal setters filled by
    /// Deserialize. DbTypeName and ClrTypeName stay null unless the matching option flag was set
    /// when the data was written.
    /// </summary>
    public class JsenColumnSchema
    {
        public string Name { get; internal set; }
        public string JsenTypeName { get; internal set; }
        public string DbTypeName { get; internal set; }
        public string ClrTypeName { get; internal set; }
        protected internal JsenColumnSchema() { }
    }

    /// <summary>
    /// _dataFields holds the boxed values by column position, with null for the backtick marker.
    /// _schemaColumns is the table's shared column array, used for name lookup. Each name-based
    /// accessor resolves the ordinal and then calls its index-based counterpart.
    /// </summary>
    public class JsenRow
    {
        internal JsenColumnSchema[] _schemaColumns { get; set; }
        internal object[] _dataFields { get; set; }
        public int FieldCount { get { return _dataFields.Length; } }
        public object this[int index] { get { return this.GetValue(index); } }
        public object this[string name] { get { return this.GetValue(name); } }

        protected internal JsenRow(JsenColumnSchema[] columns)
        {
            _schemaColumns = columns;
            _dataFields = new object[columns.Length];
        }

        /// <summary>
        /// Lowercases the argument and compares it exactly with the stored names. Returns -1 when
        /// no column matches, and the index-based getters then throw on that index.
        /// </summary>
        public int GetOrdinal(string name)
        {
            name = name.ToLower();
            return Array.FindIndex<JsenColumnSchema>(_schemaColumns, f => f.Name == name);
        }

        public string GetName(int index)
        {
            return _schemaColumns[index].Name;
        }

        public string GetJsenTypeName(int index)
        {
            return _schemaColumns[index].JsenTypeName;
        }

        public string GetJsenTypeName(string name)
        {
            return this.GetJsenTypeName(this.GetOrdinal(name));
        }

        public string GetDbTypeName(int index)
        {
            return _schemaColumns[index].DbTypeName;
        }

        public string GetDbTypeName(string name)
        {
            return this.GetDbTypeName(this.GetOrdinal(name));
        }

        public string GetClrTypeName(int index)
        {
            return _schemaColumns[index].ClrTypeName;
        }

        public string GetClrTypeName(string name)
        {
            return this.GetClrTypeName(this.GetOrdinal(name));
        }

        public bool IsDBNull(int index)
        {
            return _dataFields[index] == null;
        }

        public bool IsDBNull(string name)
        {
            return this.IsDBNull(this.GetOrdinal(name));
        }

        public int GetInt32(int index)
        {
            return (int)_dataFields[index];
        }

        public int GetInt32(string name)
        {
            return this.GetInt32(this.GetOrdinal(name));
        }

        public long GetInt64(int index)
        {
            if (_dataFields[index].GetType().ToString().ToLower() == "system.int32")
                return (int)_dataFields[index];
            else
                return (long)_dataFields[index];
        }

        public long GetInt64(string name)
        {
            return this.GetInt64(this.GetOrdinal(name));
        }

        /// <summary>
        /// Only M columns hold decimal; a D column's double fails this unbox.
        /// </summary>
        public decimal GetDecimal(int index)
        {
            return (decimal)_dataFields[index];
        }

        public decimal GetDecimal(string name)
        {
            return this.GetDecimal(this.GetOrdinal(name));
        }

        /// <summary>
        /// Returns null for the null marker and for a non-string value alike, because of the as
        /// cast.
        /// </summary>
        public string GetString(int index)
        {
            return _dataFields[index] as string;
        }

        public string GetString(string name)
        {
            return this.GetString(this.GetOrdinal(name));
        }

        /// <summary>
        /// Succeeds only for T columns, which DateTime.Parse filled.
        /// </summary>
        public DateTime GetDateTime(int index)
        {
            return (DateTime)_dataFields[index];
        }

        public DateTime GetDateTime(string name)
        {
            return this.GetDateTime(this.GetOrdinal(name));
        }

        /// <summary>
        /// Returns null for the null marker or for a non-B column.
        /// </summary>
        public byte[] GetBytes(int index)
        {
            return _dataFields[index] as byte[];
        }

        public byte[] GetBytes(string name)
        {
            return this.GetBytes(this.GetOrdinal(name));
        }

        public object GetValue(int index)
        {
            return _dataFields[index];
        }

        public object GetValue(string name)
        {
            return this.GetValue(this.GetOrdinal(name));
        }
    }
}
