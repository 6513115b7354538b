/*
 * Fetches a JSON record for a drug code over HTTP and exposes its fields by name. Load calls
 * readinfo, which sends three requests in order through one shared cookie container: a login page,
 * a submit request that carries a value taken from that page's body, and then the code lookup,
 * whose body is returned as JSON text. Load parses the text into a nested dictionary kept in dic.
 * The indexer and the typed getters search that dictionary, so they give null, or 0 for GetInt32,
 * until a Load has produced one.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Web.Script.Serialization;


namespace druglibs
{
    public class DrugInfo
    {
        /// <summary>
        /// Clears dic first so a failed load leaves no fields from an earlier call; any exception
        /// from the HTTP steps is printed and leaves the body empty, so Load returns false.
        /// </summary>
        public Boolean Load(string drugcode) {
            dic = null;
            string readbodystr = string.Empty;
            try {
                readbodystr = readinfo(drugcode);
            } catch (Exception e) { 
                Console.WriteLine("*** 获取信息失败 ***");
                Console.WriteLine(e.Message);
            }
            if (readbodystr == string.Empty) return false;

            JavaScriptSerializer jss = new JavaScriptSerializer();
            // A top-level JSON object becomes a Dictionary; a top-level array or scalar fails the
            // as cast, and dic stays null, which later lookups treat as having no data.
            dic = jss.DeserializeObject(readbodystr) as Dictionary<string, object>;
            return true;
        }

        public Object this[string key] {
            get
            {
                // Lowercases the key so the lookup ignores case; key must not be null.
                return Get(dic, key.ToLower());
            }
        }
        public String GetString(string key)
        {
            return this[key]?.ToString();
        }

        public int GetInt32(string key)
        {
            // A missing key yields null, which Convert.ToInt32 turns into 0; a non-numeric string
            // throws FormatException.
            return Convert.ToInt32(this[key]);
        }

        private Dictionary<string, Object> dic = null;

        /// <summary>
        /// Depth-first search in key enumeration order, where key must already be lowercase: a
        /// matching key at this level wins before that entry's nested dictionary is searched, so
        /// with {"a":{"name":1},"name":2} a lookup of "name" returns 1 when "a" comes first. Only
        /// nested dictionaries are searched, so objects inside JSON arrays, which deserialize as
        /// object[], are never reached.
        /// </summary>
        private static Object Get(Dictionary<string, Object> dic, String key)
        {
            if (dic == null) return null;

            foreach (var k in dic.Keys)
            {
                if (k.ToLower() == key) return dic[k];
                if (dic[k] is Dictionary<string, Object>)
                {
                    Object obj = Get(dic[k] as Dictionary<string, Object>, key);
                    if (obj != null) return obj;
                }
            }
            return null;
        }



        private static String readinfo(string drugcode)
        {
            HttpWebRequest httpReq;
            HttpWebResponse httpRes;
            CookieContainer cookieContainer = new CookieContainer();

            httpReq = WebRequest.Create("http://sso.95001111.com/login?isCS=true&service=http://hosp.95001111.com/ssoAction!getUserInfo.action") as HttpWebRequest;
            httpReq.UserAgent = "Jakarta Commons-HttpClient/3.1"; //为了取得同样的结果 
            // All three requests share this container, so cookies set during login are sent with
            // the lookup.
            httpReq.CookieContainer = cookieContainer;
            httpRes = httpReq.GetResponse() as HttpWebResponse;
            if (httpRes.StatusCode != HttpStatusCode.OK)
            {
                Console.WriteLine(httpRes.StatusCode);
                showheaders(httpRes);
            }


            // The login body is read as semicolon-separated text, and its first field becomes the
            // execution parameter of the submit request.
            String lt = readbody(httpRes).Split(';')[0];


            httpReq = WebRequest.Create("http://sso.95001111.com/login?deviceNo=YOUR_DEVICE_NO&execution=" + lt + "&_eventId=submit") as HttpWebRequest;
            httpReq.UserAgent = "Jakarta Commons-HttpClient/3.1"; //为了取得同样的结果 
            httpReq.CookieContainer = cookieContainer;
            httpRes = httpReq.GetResponse() as HttpWebResponse;
            if (httpRes.StatusCode != HttpStatusCode.OK)
            {
                Console.WriteLine(httpRes.StatusCode);
                showheaders(httpRes);
            }
            httpRes.Close();



            httpReq = WebRequest.Create("http://hosp.95001111.com/services/CodeInfoService/getCodeInfo?code=" + drugcode) as HttpWebRequest;
            httpReq.UserAgent = "Apache-HttpClient/4.2 (java 1.5)";
            httpReq.Accept = "application/json;charset=\"UTF-8\"";
            httpReq.Headers.Add("Accept-Encoding", "gzip, deflate");
            // Set so that readbody gets plain text even though gzip and deflate are advertised in
            // Accept-Encoding.
            httpReq.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            httpReq.CookieContainer = cookieContainer;
            httpRes = httpReq.GetResponse() as HttpWebResponse;

            String jsonBody = null;
            if (httpRes.StatusCode == HttpStatusCode.OK)
            {
                jsonBody = readbody(httpRes);
            }
            else
            {
                // The empty string tells Load that the lookup failed.
                jsonBody = string.Empty;
                Console.WriteLine("*** 获取信息失败 ***");
                Console.WriteLine("HTTP/{0} {1} {2}",
                                httpRes.ProtocolVersion, (int)httpRes.StatusCode, httpRes.StatusDescription);
                showheaders(httpRes);
            }
            httpRes.Close();
            return jsonBody;
        }


        private static String readbody(HttpWebResponse r)
        {
            // StreamReader defaults to UTF-8 unless a byte order mark says otherwise.
            StreamReader s = new StreamReader(r.GetResponseStream());
            string b = s.ReadToEnd();
            s.Close();
            return b;
        }

    

        /// <summary>
        /// Prints each cookie's name, value, domain and path; verbose adds expiry, port, flags and
        /// version, labelling version 0 or 1 as RFC 2109 and higher versions as RFC 2965.
        /// </summary>
        private static void showcookies(CookieCollection cookies, bool verbose)
        {
            foreach (Cookie c in cookies)
            {
                Console.WriteLine("Cookie:");
                Console.WriteLine("{0}={1}", c.Name, c.Value);
                Console.WriteLine("Domain: {0}", c.Domain);
                Console.WriteLine("Path: {0}", c.Path);
                if (verbose)
                {
                    Console.WriteLine("Expires: {0} (expired? {1})", c.Expires, c.Expired);
                    Console.WriteLine("Port: {0}", c.Port);
                    Console.WriteLine("Secure: {0}", c.Secure);
                    Console.WriteLine("When issued: {0}", c.TimeStamp);
                    Console.WriteLine("Do not save: {0}", c.Discard);
                    Console.WriteLine("Comment: {0}", c.Comment);
                    Console.WriteLine("Uri for comments: {0}", c.CommentUri);
                    Console.WriteLine("Version: {0} (RFC {1})",
                           c.Version,
                           (c.Version <= 1 ? "2109" : "2965"));
                    Console.WriteLine("(string): {0}", c.ToString());
                }                
            }
        }

        /// <summary>
        /// Prints every response header as name: value, and is called when a status is not OK.
        /// </summary>
        private static void showheaders(HttpWebResponse r)
        {
            foreach (string key in r.Headers)
            {
                Console.WriteLine("{0}: {1}", key, r.Headers[key]);
            }
        }
    }
}
