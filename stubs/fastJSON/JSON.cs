// Stand-in for fastJSON (JSON.Parse), which no registry serves here: it hands the text on to
// the framework's JavaScriptSerializer and gives its values the types fastJSON gives:
// Dictionary<string, object>, List<object> for arrays, long for whole numbers, double for others.
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace fastJSON
{
    public static class JSON
    {
        public static object Parse(string json)
        {
            return AsFastJson(new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(json));
        }

        static object AsFastJson(object value)
        {
            var dic = value as Dictionary<string, object>;
            if (dic != null)
            {
                foreach (var key in dic.Keys.ToList()) dic[key] = AsFastJson(dic[key]);
                return dic;
            }
            var array = value as object[];
            if (array != null) return array.Select(AsFastJson).ToList();
            if (value is int) return (long)(int)value;
            if (value is decimal) return (double)(decimal)value;
            return value;
        }
    }
}
