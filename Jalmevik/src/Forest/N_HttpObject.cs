// 功能: HTTP请求及结果
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using System.Reflection;
using System.Web.Services.Description;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace Jalmevik.Forest
{
    public class n_httpobject
    {
        /// <summary>
        /// Any text after the first '?' becomes the query string passed on separately; a '?' at
        /// index 0 is left in the url.
        /// </summary>
        public static string GetWebMethodResult(string url, string method)
        {
            string as_kv = null;
            int li = url.IndexOf("?");
            if (li > 0) {
                as_kv = url.Substring(li + 1);
                url = url.Substring(0, li);
            }
            return GetWebMethodResult(url, method, as_kv, null);
        }

        public static string GetWebMethodResult(string url, string method, string as_data)
        {
            string as_kv = null;
            int li = url.IndexOf("?");
            if (li > 0) {
                as_kv = url.Substring(li + 1);
                url = url.Substring(0, li);
            }
            return GetWebMethodResult(url, method, as_kv, as_data);
        }

        /// <summary>
        /// http请求外部http服务
        /// </summary>
        /// <param name="url">服务地址</param>
        /// <param name="method">请求方法GET/POST</param>
        /// <param name="qs">查询字符串的指定格式: key=value[&amp;key=value[ ... ]]</param>
        /// <param name="as_data">POST请求的数据</param>
        /// <returns>响应内容</returns>
        public static string GetWebMethodResult(string url, string method, string qs, string as_data)
        {
            return GetWebMethodResult(url, method, qs, as_data, null);
        }

        /// <param name="as_header">格式为"x-req=1&amp;y-req=2"字符串</param>
        public static string GetWebMethodResult(string url, string method, string qs, string as_data, string as_header)
        {
            // The query is joined with '&' if the url already has a '?' past its start, otherwise
            // with '?' unless qs begins with one. Example: /svc and a=1 give /svc?a=1.
            if (qs != null) {
                url = url + (url.IndexOf("?") > 0 ? "&" : qs.StartsWith("?") ? string.Empty : "?") + qs;
            }
            // Every overload ends here. Clearing Proxy sends the request without the default
            // proxy, and the result is the body decoded as UTF-8 whatever charset the server
            // names, error bodies included.
            var http = (HttpWebRequest)WebRequest.Create(url);
            http.Method = method;
            http.Proxy = null;
            if (as_header != null) {
                if (method == "GET") {
                    http.Proxy = null;
                }
                // Headers come as name=value pairs joined by '&'. A pair that does not split into
                // exactly two parts, such as one whose value holds '=', or whose name is under two
                // characters, is skipped.
                var headers = as_header.Split('&');
                foreach (string e in headers) {
                    string[] kv = e.Split('=');
                    if (kv.Length != 2) {
                        continue;
                    }
                    if (kv[0].Length < 2) {
                        continue;
                    }
                    http.Headers.Add(kv[0], kv[1]);
                } // end foreach
            }
            // A body is sent only for POST with data, as form-urlencoded text.
            if (as_data != null && method == "POST") {
                http.ContentType = "application/x-www-form-urlencoded";
                g.xapi.write(http.GetRequestStream(), as_data);
            }
            System.Net.WebResponse obj_resp = null;
            try {
                obj_resp = http.GetResponse();
            } catch (WebException e) {
                // An error status arrives on the WebException and is read like a success; without
                // a response, only the message is kept in a new Exception.
                if (e.Response != null) {
                    obj_resp = e.Response;
                } else {
                    throw new Exception(e.Message);
                }
            }
            var ms = new MemoryStream();
            int b;
            try {
                // Reads one byte at a time until -1, and closes the response even if reading
                // throws.
                while ((b = obj_resp.GetResponseStream().ReadByte()) != -1)
                    ms.WriteByte((byte)b);
            } finally {
                obj_resp.Close();
            }
            // 由原始网页得到UTF-8下的Html代码 结果返回
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }

        public static string urlencode(string str)
        {
            return HttpUtility.UrlEncode(str, System.Text.Encoding.UTF8);
        }


        /// <summary>
        /// 动态调用web服务
        /// </summary>
        /// <param name="url">WSDL服务地址</param>
        /// <param name="methodname">方法名</param>
        /// <param name="args">参数</param>
        public static object InvokeWebService(string url, string methodname, object[] args)
        {
            // Downloads the WSDL from url?WSDL, turns it into proxy source in the client namespace
            // and compiles that in memory. It then instantiates the first service's class, found
            // by case-ignoring lookup, and invokes the named method with args. Compile errors are
            // thrown together, one per line.
            var Namespace = "client";
            ServiceDescription sd;
            using (WebClient wc = new WebClient())
            using (Stream stream = wc.OpenRead(url + "?WSDL"))
                sd = ServiceDescription.Read(stream);
            // Only the first service in the description is used.
            string ClassName = sd.Services[0].Name;
            ServiceDescriptionImporter sdi = new ServiceDescriptionImporter();
            sdi.AddServiceDescription(sd, "", "");
            CodeNamespace cn = new CodeNamespace(Namespace);
            CodeCompileUnit ccu = new CodeCompileUnit();
            ccu.Namespaces.Add(cn);
            sdi.Import(cn, ccu);
            CSharpCodeProvider icc = new CSharpCodeProvider();
            CompilerParameters cp = new CompilerParameters();
            cp.GenerateExecutable = false;
            cp.GenerateInMemory = true;
            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("System.Xml.dll");
            cp.ReferencedAssemblies.Add("System.Web.Services.dll");
            cp.ReferencedAssemblies.Add("System.Data.dll");
            CompilerResults cr = icc.CompileAssemblyFromDom(cp, ccu);
            if (cr.Errors.HasErrors) {
                StringBuilder sb = new StringBuilder();
                foreach (System.CodeDom.Compiler.CompilerError ce in cr.Errors) {
                    sb.Append(ce.ToString());
                    sb.Append(Environment.NewLine);
                }
                throw new Exception(sb.ToString());
            }
            Assembly assembly = cr.CompiledAssembly;
            Type t = assembly.GetType(Namespace + "." + ClassName, true, true);
            object obj = Activator.CreateInstance(t);
            // A lookup by name alone throws AmbiguousMatchException if the generated class has
            // overloads of that name.
            System.Reflection.MethodInfo mi = t.GetMethod(methodname);
            return mi.Invoke(obj, args);
        }
    }
}
