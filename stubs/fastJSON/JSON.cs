// Stand-in for fastJSON (JSON.Parse), which no registry serves here: it hands the text on to
// the framework's JavaScriptSerializer, giving Dictionary<string, object>, object[] and plain
// values as fastJSON does.
using System.Web.Script.Serialization;

namespace fastJSON
{
    public static class JSON
    {
        public static object Parse(string json)
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(json);
        }
    }
}
