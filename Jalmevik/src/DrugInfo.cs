/*
 * Fetches one drug or material record over HTTP and exposes its JSON fields by name. readinfo
 * makes three requests that share one cookie container. It fetches the login form, submits the
 * login with the flow key taken from that form's body, then queries the record, so the session
 * cookies set at login reach the final query. Load parses the returned JSON into nested
 * dictionaries held in dic, and the indexer, GetString and GetInt32 all resolve keys through Get.
 * Until a Load succeeds, every lookup yields null.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Net;
using System.IO;
using System.Web.Script.Serialization;

namespace Jalmevik
{
    /// <summary>
    /// 药品(材料)管理信息库访问
    /// </summary>
    public class DrugInfo
    {
        /// <summary>
        /// Top-level JSON object from the last Load. It is null before any load, after a failed
        /// fetch, or when the JSON root is not an object.
        /// </summary>
        private Dictionary<string, object> dic = null;

        /// <summary>
        /// 加载药品信息
        /// </summary>
        /// <param name="drugcode">药品或材料的编号</param>
        public bool Load(string drugcode)
        {
            // Cleared first so that a failed load never leaves the previous record readable.
            dic = null;

            string jsonstring = string.Empty;
            try
            {
                // Fetch failures are caught and printed here, including the WebException that
                // GetResponse raises for error statuses; jsonstring then stays empty and Load
                // returns false.
                jsonstring = readinfo(drugcode);
            }
            catch (Exception ex)
            {
                Console.WriteLine("*** 获取信息失败 ***");
                Console.WriteLine(ex.Message);
            }

            // An empty body means failure. Any non-empty body returns true even if deserialization
            // yields something other than an object, which leaves dic null; malformed JSON throws
            // from DeserializeObject and is not caught here.
            if (jsonstring == string.Empty) return false;
            JavaScriptSerializer js = new JavaScriptSerializer();
            dic = js.DeserializeObject(jsonstring) as Dictionary<string, object>;
            return true;

        }

        public object this[string key]
        {
            get
            {
                // Keys compare case-insensitively because both the argument and each stored key
                // are lowercased; a null key throws NullReferenceException.
                return Get(dic, key.ToLower());
            }
        }

        public string GetString(string key)
        {
            return this[key]?.ToString();
        }

        public int GetInt32(string key)
        {
            // Convert.ToInt32 turns a missing key (null) into 0 and throws FormatException for
            // non-numeric text.
            return Convert.ToInt32(this[key]);
        }

        /// <summary>
        /// Searches depth first: each key is compared, then its value is searched if it is itself
        /// an object, before the next sibling is tried. For {"a":{"code":1},"code":2} a lookup of
        /// "code" returns 1. Values that are arrays are not searched.
        /// </summary>
        private static object Get(Dictionary<string, object> dic, string key)
        {
            if (dic == null) return null;
            foreach (var item in dic.Keys)
            {
                if (item.ToLower() == key) return dic[item];
                if (dic[item] is Dictionary<string, object>)
                {
                    object val = Get((dic[item] as Dictionary<string, object>), key);
                    if (val != null) return val;
                }
            }
            return null;
        }

        private static string readinfo(string drugcode)
        {

            CookieContainer cookies = new CookieContainer();
            HttpWebRequest request;
            HttpWebResponse response;

            #region "SSO 登录"

            // 第1次：取登录表单
            request = (HttpWebRequest)WebRequest.Create("http://sso.hisportal.example/login?isCS=true&service=http://hosp.hisportal.example/ssoAction!getUserInfo.action");
            request.UserAgent = "Jakarta Commons-HttpClient/3.1";
            request.CookieContainer = cookies;

            response = (HttpWebResponse)request.GetResponse();
            // A non-200 answer is only printed; the login sequence continues regardless.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Console.WriteLine(response.StatusCode);
                showheaders(response);
            }

            // 取得 flowkey
            string body = readbody(response);
            // Only the text before the first ';' of the login form body is used, and it is passed
            // as the execution parameter of the login request.
            string[] parts = body.Split(';');
            string flowkey = parts[0];
            // 第2次：执行登录
            request = (HttpWebRequest)WebRequest.Create("http://sso.hisportal.example/login?deviceNo=DEVICE_NO_PLACEHOLDER&execution=" + flowkey + "&_eventId=submit");
            request.UserAgent = "Jakarta Commons-HttpClient/3.1";
            request.CookieContainer = cookies;

            response = (HttpWebResponse)request.GetResponse();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Console.WriteLine(response.StatusCode);
                showheaders(response);
            }
            response.Close();
            #endregion

            // 取得信息
            request = (HttpWebRequest)WebRequest.Create("http://hosp.hisportal.example/services/CodeInfoService/getCodeInfo?code=" + drugcode);
            request.UserAgent = "Apache-HttpClient/4.2 (java 1.5)";
            request.Accept = "application/json;charset=\"UTF-8\"";
            request.Headers.Add("Accept-Encoding", "gzip, deflate");
            // Compressed answers are decompressed by the request itself before readbody reads
            // them.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            request.CookieContainer = cookies;

            response = (HttpWebResponse)request.GetResponse();

            string jsonBody = null;
            // A non-200 status yields an empty string, which Load treats as failure.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                jsonBody = string.Empty;
                Console.WriteLine("*** 获取信息失败 ***");
                Console.WriteLine("HTTP/{0} {1} {2}", response.ProtocolVersion, (int)response.StatusCode, response.StatusDescription);
                showheaders(response);
            }
            else
                jsonBody = readbody(response);

            response.Close();

            return jsonBody;
        }

        private static string readbody(HttpWebResponse r)
        {
            Stream receiveStream = r.GetResponseStream();
            // StreamReader reads as UTF-8 unless a byte order mark says otherwise; closing it also
            // closes the response stream.
            StreamReader sr = new StreamReader(receiveStream);
            string body = sr.ReadToEnd();
            sr.Close();

            return body;
        }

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
                     c.Version, (c.Version <= 1 ? "2109" : "2965"));
                    Console.WriteLine("(string): {0}", c.ToString());
                }
            }
        }

        private static void showheaders(HttpWebResponse r)
        {
            // Prints each header name with its value, one per line.
            foreach (string key in r.Headers)
            {
                Console.WriteLine("{0}: {1}", key, r.Headers[key]);
            }
        }

    }
}
