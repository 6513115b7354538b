/*
 * Holds a file's names, path, times, size and version as public fields. It has no logic of its own
 * and is filled in by whatever builds it.
 */
using System;

namespace Jalmevik.Forest
{
    /// <summary>What base_function.GetFileInfo tells of a file.</summary>
    public class zgFile
    {
        public string Fullname;
        public string path;
        public string FileName;
        public string extension;
        public string WithoutExtension;
        public string Name;
        public DateTime CreateTime;
        public DateTime moditime;
        public long FileSize;
        public string Version;
    }
}
