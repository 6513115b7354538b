/*
 * Holds and converts the JSON used by the Forest code. ForestJson parses a string with fastJSON
 * and keeps a top-level object twice: dic with the parsed values, and Member with escaped key and
 * value strings. A top-level array goes only into diclist. String and type lookups read Member,
 * while numeric lookups and ExportString read dic; SetItem and ClearData write both so they stay
 * in step. JsonArray and JsonObject serialize themselves through the static ForestJson.Serialize,
 * and DictionaryExtensions and ForestDictionary give case-insensitive lookups that return an empty
 * string for missing keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using g;

namespace Jalmevik.Forest
{
    public class JsonItem
    {
        public string Item = string.Empty;
        public string Value = string.Empty;
        //如果数据类型是int或double或boolean需要用到Type来组SQL语句时是否加''的判断
        public string Type = "string";
        public void Add()
        {

        }
    }

    public class ForestJson
    {
        public string InStr = string.Empty;
        public string OutStr = string.Empty;
        public List<JsonItem> Member = new List<JsonItem>();
        /// <summary>
        /// Raw parsed values keyed by the JSON names; feeds GetItemInt32, GetItemDouble and
        /// ExportString.
        /// </summary>
        Dictionary<string, object> dic = null;
        /// <summary>
        /// Each array element cast to a dictionary; an element that is not an object becomes a null
        /// entry.
        /// </summary>
        Dictionary<string, object>[] diclist = null;

        public int Module = 2;//1: square bracket; 2: brace
        public string ItemQuote = string.Empty;
        public string ValueQuote = string.Empty;

        /// <summary>
        /// Module is still its initial 2 when this body runs, so both quotes become double quotes.
        /// </summary>
        public ForestJson() {
            switch (Module) {
            case 1:
                ItemQuote = string.Empty;
                ValueQuote = "'";
                break;
            case 2:
                //json {
                ItemQuote = "\"";
                ValueQuote = "\"";
                break;
            }
            dic = new Dictionary<string, object>();
        }
        
        public void InitFromString()
        {
            InitFromString(InStr);
        }

        /// <summary>
        /// Input not starting with '[' or '{' is wrapped in braces, so a bare "a":1 parses as an
        /// object. For an object, dic and Member are replaced and each pair goes into Member with
        /// key and value passed through json_encode_string. The value is turned into text by
        /// Convert.ToString first, so a nested object becomes its type name and null becomes empty.
        /// Array input fills only diclist and leaves dic and Member as they were.
        /// </summary>
        public bool InitFromString( string as_str )
        {
            if (as_str.StartsWith("[")) { // json [ {} ,{}]
                diclist = (fastJSON.JSON.Parse(as_str) as List<object>).Select(x => x as Dictionary<string, object>).ToArray();
            } else { // json {  }
                if (!as_str.StartsWith("{")) as_str = "{" + as_str + "}";
                dic = null; // clear before assignment
                Member.Clear();
                dic = fastJSON.JSON.Parse(as_str) as Dictionary<string, object>;

                foreach (var x in dic) {
                    JsonItem obj = new JsonItem();
                    obj.Item = xapi.json_encode_string(x.Key);
                    obj.Value = xapi.json_encode_string(Convert.ToString(x.Value));
                    Member.Add(obj);
                }
            }
            return true;
        }

        public static object Parse(string json)
        {
            return fastJSON.JSON.Parse(json);
        }
        /// <summary>
        /// Unlike to_json_string, numbers stay unquoted and bools are lowercased: 5 stays 5, true
        /// is written true, and only strings get quotes.
        /// </summary>
        public static void Serialize(StringBuilder sb, object obj)
        {
            if (obj == null) {
                sb.Append("null");
            } else if (obj is JsonArray) {
                (obj as JsonArray).Serialize(sb);
            } else if (obj is JsonObject) {
                (obj as JsonObject).Serialize(sb);
            } else if (obj is string) {
                sb.Append('"').Append(xapi.json_encode_string(obj as string)).Append('"');
            } else if (obj is bool) {
                sb.Append(obj.ToString().ToLower());
            } else {
                sb.Append(obj.ToString());
            }
        }

        /// <summary>
        /// Matches the key exactly and case-sensitively, unlike GetItem, against the escaped key
        /// stored by InitFromString; returns null when absent.
        /// </summary>
        public JsonItem this[string key]
        {
            get {
                foreach (JsonItem obj in this.Member) {
                    if (obj.Item == key) return obj;
                }
                return null;
            }
        }

        /// <summary>
        /// Matching ignores case and updates every match; the stored spelling then replaces as_item
        /// so dic gets the same key. Example: with Member holding Name, SetItem("NAME", "x") sets
        /// that item and dic["Name"], not dic["NAME"]. A new key is added to both as given, and the
        /// value is stored unescaped in both.
        /// </summary>
        public bool SetItem(string as_item, string as_value)
        {
            bool ib_exist = false;
            foreach (JsonItem obj in Member) {
                if (obj.Item.ToLower() == as_item.ToLower()) {
                    obj.Value = as_value;
                    ib_exist = true;
                    as_item = obj.Item;
                }
            }
            if (!ib_exist) {
                JsonItem newObj = new JsonItem();
                newObj.Item = as_item;
                newObj.Value = as_value;
                Member.Add(newObj);
            }
            dic[as_item] = as_value;
            return true;
        }

        /// <summary>
        /// Returns the escaped string kept in Member, or empty when no key matches ignoring case.
        /// </summary>
        public string GetItem(string as_item)
        {
            foreach (JsonItem obj in Member) {
                if (obj.Item.ToLower() == as_item.ToLower()) return obj.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads dic through the case-insensitive extension. A missing or empty value gives 0, int
        /// and long are cast, and other text goes through int.Parse, which throws on non-numeric
        /// text.
        /// </summary>
        public int GetItemInt32(string item) {
            return dic.GetInt32(item);
        }

        public double GetItemDouble(string item) {
            return dic.GetDouble(item);
        }

        /// <summary>
        /// Sets Type on every case-insensitive match and adds nothing for an unknown key; the
        /// result is always true.
        /// </summary>
        public bool SetItemType(string as_item, string as_type)
        {
            foreach (JsonItem obj in Member) {
                if (obj.Item.ToLower() == as_item.ToLower()) {
                    obj.Type = as_type;
                }
            }
            return true;
        }

        public string GetItemType(string as_item)
        {
            foreach (JsonItem obj in Member) {
                if (obj.Item.ToLower() == as_item.ToLower()) {
                    return obj.Type;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Blanks every value in Member and writes an empty string under the same keys in dic,
        /// keeping the keys.
        /// </summary>
        public bool ClearData()
        {
            foreach (JsonItem obj in Member) {
                obj.Value = string.Empty;
                dic[obj.Item] = string.Empty;
            }
            return true;
        }

        public string ExportString()
        {
            return ExportString("");
        }

        /// <summary>
        /// Serializes dic with to_json_string, so every System-type value, numbers and bools
        /// included, comes out as a quoted string.
        /// </summary>
        public string ExportString(string exstr)
        {
            return to_json_string(dic);
        }

        /// <summary>
        /// Every value is single-quoted with embedded quotes doubled, whatever its Type, every
        /// column name is backtick-quoted, and tbname is used as given. Example: items a=x'y and
        /// b=1 give insert into t(`a`,`b`) values('x''y','1');. With no members, both lists are
        /// empty.
        /// </summary>
        public string JsonToInsertSQL(string tbname)
        {
            string item = string.Empty;
            string value = string.Empty;
            string sql = string.Empty;
            for (int i = 0; i < Member.Count; i++) {
                item += QuoteIdentifier(Member[i].Item);
                value = value + "'" + (Member[i].Value ?? string.Empty).Replace("'", "''") + "'";
                if (i != Member.Count - 1) {
                    item += ",";
                    value += ",";
                }
            }
            sql = "insert into " + tbname + "(" + item + ") values(" + value + ");";
            return sql;
        }

        /// <summary>
        /// Doubles any backtick inside the name so it cannot close the quoting early; null becomes
        /// an empty name.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "`" + (name ?? string.Empty).Replace("`", "``") + "`";
        }

        /// <summary>
        /// Any value whose type sits directly in the System namespace, such as string, int, bool or
        /// DateTime, is written as an escaped quoted string, so 5 becomes "5" and true becomes
        /// "True". Arrays and lists become JSON arrays and dictionaries become objects with escaped
        /// keys, recursing into each value. Null yields null, and a type matching no branch yields
        /// an empty string.
        /// </summary>
        public static string to_json_string(object obj)
        {
            if (obj == null) return "null";
            var s = new StringBuilder();
            var cs_type = obj.GetType().Namespace;
            if (cs_type == "System") {
                s.Append('"').Append(xapi.json_encode_string(obj.ToString())).Append('"');
            } else if (obj is object[]) {
                s.Append('[');
                var x = obj as object[];
                var first = true;
                foreach (var e in x) {
                    if (first) first = false;
                    else s.Append(',');
                    s.Append(to_json_string(e));
                }
                s.Append(']');
            } else if (obj is System.Collections.IDictionary) {
                s.Append('{');
                var x = obj as System.Collections.IDictionary;
                var first = true;
                foreach (System.Collections.DictionaryEntry un in x) {
                    if (first) first = false;
                    else s.Append(',');
                    var key = xapi.json_encode_string(un.Key.ToString());
                    s.Append('"').Append(key).Append("\":");
                    var value = to_json_string(un.Value);
                    s.Append(value);
                }
                s.Append('}');
            } else if (obj is System.Collections.Generic.IDictionary<string, object>) {
                s.Append('{');
                var x = obj as System.Collections.Generic.IDictionary<string, object>;
                var first = true;
                foreach (System.Collections.Generic.KeyValuePair<string, object> un in x) {
                    if (first) first = false;
                    else s.Append(',');
                    var key = xapi.json_encode_string(un.Key);
                    s.Append('"').Append(key).Append("\":");
                    var value = to_json_string(un.Value);
                    s.Append(value);
                }
                s.Append('}');
            } else if (obj is System.Collections.Generic.List<object>) {
                s.Append('[');
                var x = obj as System.Collections.Generic.List<object>;
                var first = true;
                foreach (var e in x) {
                    if (first) first = false;
                    else s.Append(',');
                    s.Append(to_json_string(e));
                }
                s.Append(']');
            } else if (obj.GetType().Name == "JsonArray") {
                s.Append('[');
                var x = obj as JsonArray;
                var first = true;
                foreach (var e in x) {
                    if (first) first = false;
                    else s.Append(',');
                    s.Append(to_json_string(e));
                }
                s.Append(']');
            }
            return s.ToString();
        }
    }

    public class JsonArray : System.Collections.Generic.List<object>
    {
        public string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            Serialize(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Elements go through ForestJson.Serialize, so nested JsonArray and JsonObject values
        /// recurse and numbers stay unquoted.
        /// </summary>
        public void Serialize(StringBuilder sb)
        {
            sb.Append('[');
            bool first = true;
            foreach (var obj in this) {
                if (first) {
                    first = false;
                } else {
                    sb.Append(',');
                }
                ForestJson.Serialize(sb, obj);
            }
            sb.Append(']');
        }
    }

    public class JsonObject : System.Collections.Generic.Dictionary<string, object>
    {
        public string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            Serialize(sb);
            return sb.ToString();
        }
        /// <summary>
        /// Keys are escaped and quoted; each value goes through ForestJson.Serialize.
        /// </summary>
        public void Serialize(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (var kv in this) {
                if (first) {
                    first = false;
                } else {
                    sb.Append(',');
                }
                sb.Append('"').Append(xapi.json_encode_string(kv.Key)).Append("\":");
                ForestJson.Serialize(sb, kv.Value);
            }
            sb.Append('}');
        }
    }

    public class ForestDictionary
    {
        public Dictionary<string, string> dic = null;

        public ForestDictionary() {
            dic = new Dictionary<string, string>();
        }

        /// <summary>
        /// Updates the first key equal to as_key ignoring case, keeping its original spelling, or
        /// else adds a new entry; the result is true in every case. A null dic is recreated first.
        /// </summary>
        public bool Add(string as_key, string as_value) {
            bool try_set = false;
            if (dic == null) dic = new Dictionary<string, string>();
            foreach (var obj in dic) {
                if (obj.Key.ToLower() == as_key.ToLower()) { // 存在
                    dic[obj.Key] = as_value;
                    try_set = true;
                    break;
                }
            }
            if (!try_set) { //不存在
                dic.Add(as_key, as_value);
            }
            return true;
        }
        /// <summary>
        /// A missing key gives string.Empty, not null, so GetString returns empty and the numeric
        /// getters return 0 for it.
        /// </summary>
        public object GetValue(string key)
        {
            foreach (var obj in dic) {
                if (obj.Key.ToLower() == key.ToLower()) return dic[obj.Key];
            }
            return string.Empty;
        }

        public string GetString(string key)
        {
            object obj = GetValue(key);
            return obj == null ? string.Empty : obj.ToString();
        }

        /// <summary>
        /// int and long values are cast directly; empty text gives 0, and other text goes through
        /// int.Parse, which throws FormatException on non-numeric input.
        /// </summary>
        public int GetInt32(string key)
        {
            object obj = GetValue(key);
            if (obj is int) return (int)obj;
            if (obj is long) return (int)(long)obj;
            if (obj == null || obj.ToString() == String.Empty) return 0;
            return int.Parse(obj.ToString());
        }

        /// <summary>
        /// Numeric types convert directly and empty text gives 0; anything else goes through
        /// double.Parse with the current culture.
        /// </summary>
        public double GetDouble(string key)
        {
            object obj = GetValue(key);
            if (obj is int) return (int)obj;
            if (obj is long) return (long)obj;
            if (obj is double) return (double)obj;
            if (obj is decimal)  return (double)(decimal)obj;
            if (obj == null || obj.ToString() == String.Empty) return 0;
            return double.Parse(obj.ToString());
        }
    }
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Scans all entries for a key equal ignoring case, so each lookup is one pass;
        /// string.Empty marks a missing key.
        /// </summary>
        public static object GetValue(this Dictionary<string, object> dic, string key)
        {
            foreach (var obj in dic) {
                if (obj.Key.ToLower() == key.ToLower()) return dic[obj.Key];
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike GetValue, the lookup is exact-case, and a missing key returns the key itself.
        /// </summary>
        public static object GetValueOrKey(this Dictionary<string, object> dic, string key)
        {
            if (dic.ContainsKey(key)) return dic[key];
            return key;
        }

        public static string GetString(this Dictionary<string, object> dic, string key)
        {
            object obj = GetValue(dic, key);
            return obj == null ? string.Empty : obj.ToString();
        }

        public static int GetInt32(this Dictionary<string, object> dic, string key)
        {
            object obj = GetValue(dic, key);
            if (obj is int) return (int)obj;
            if (obj is long) return (int)(long)obj;
            if (obj == null || obj.ToString() == String.Empty) return 0;
            return int.Parse(obj.ToString());
        }

        public static double GetDouble(this Dictionary<string, object> dic, string key)
        {
            object obj = GetValue(dic, key);
            if (obj is int) return (int)obj;
            if (obj is long) return (long)obj;
            if (obj is double) return (double)obj;
            if (obj is decimal) return (double)(decimal)obj;
            if (obj == null || obj.ToString() == String.Empty) return 0;
            return double.Parse(obj.ToString());
        }
    }

    /// <summary>
    /// Json and JSon add nothing to ForestJson and are built the same way.
    /// </summary>
    public class Json : ForestJson
    {
        public Json() : base() { }
    }
    public class JSon : ForestJson
    {
        public JSon() : base() { }
    }
}
