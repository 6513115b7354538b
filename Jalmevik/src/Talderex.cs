using System.Text;

namespace Jalmevik
{
    public static class Talderex
    {
        /// <summary>The program folder: logs\ and temp\ lie there.</summary>
        public static string ModuleDirectoryName { get { return NoName.ApplicationPath; } }

        /// <summary>GBK (code page 936), the encoding of the bulk data files.</summary>
        public static Encoding DefaultEncoding { get { return Encoding.GetEncoding(936); } }
    }
}
