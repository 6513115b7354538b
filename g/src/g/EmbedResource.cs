/*
 * Holds one loaded resource: its request path, its data stream, and a MIME type worked out from
 * the path's extension whenever the path is set.
 */
using System;

using System.IO;

namespace g
{
    class EmbedResource
    {
        /// <summary>
        /// The MIME type is recomputed here, so data and path can be set in any order.
        /// </summary>
        public string path {get {return _path;} set { _path = value; _mimetype = getmimetype(_path); } }
        public string mimetype { get { return _mimetype; } }
        public Stream data { get; set; }
        public int length { get { return (int)data.Length; } }
        string _path = null;
        string _mimetype = null;

        /// <summary>
        /// The match ignores case, so "a.HTML" gives text/html. Any extension not listed gives
        /// application/octet-stream.
        /// </summary>
        private static string getmimetype(string path)
        {
            switch (Path.GetExtension(path).ToLower())
            {
                case ".htm":
                case ".html": return "text/html";
                case ".css": return "text/css";
                case ".js": return "text/javascript";
                default: return "application/octet-stream";
            }
        }
    }
}
