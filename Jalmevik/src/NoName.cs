/*
 * Process-wide static helpers: lazily cached paths derived from the main module's file name, a
 * bracketed-key extractor, text-file encoding detection, MD5-to-hex hashing, and a reversible
 * byte-scrambling pair with Base64 wrappers. Encoding detection checks the first three bytes for a
 * byte order mark and falls back to a full UTF-8 validity scan. The scrambling pair shares one
 * layout, so whatever BYEEncrypt writes, BYEDecrypt reads back.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;

using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace Jalmevik
{
    public class NoName
    {
        /// <summary>
        /// Read once when the type initialises; every path property is derived from it.
        /// </summary>
        private static string _MainModuleFileName = Process.GetCurrentProcess().MainModule.FileName;
        private static string _ApplicationPath = null;
        private static string _ModuleFileName = null;

        public static string ApplicationFullPath
        {
            get
            {
                return _MainModuleFileName;
            }
        }

        public static string ApplicationPath
        {
            get
            {
                if (_ApplicationPath == null)
                {
                    _ApplicationPath = Path.GetDirectoryName(_MainModuleFileName);
                    // Strips a leading "file:\" prefix (6 characters) so the result is a plain
                    // directory path; the value is cached after the first call.
                    if (_ApplicationPath.StartsWith(@"file:\"))
                    {
                        _ApplicationPath = _ApplicationPath.Substring(6);
                    }
                }
                return _ApplicationPath;
            }
        }

        public static string ModuleFileName
        {
            get
            {
                if (_ModuleFileName == null)
                {
                    _ModuleFileName = Path.GetFileNameWithoutExtension(_MainModuleFileName);
                }
                return _ModuleFileName;
            }
        }

        public static string GetStorageCardPath()
        {
            return ApplicationPath;
        }

        /// <summary>
        /// 取得自动工作凭证的主键，前提是首字母一定是方template。
        /// </summary>
        /// <param name="text">要查询的字串2008-05-14 创建</param>
        /// <returns>主键</returns>
        public static string GetQuoteID(string text)
        {
            // Treats the '[' as the first character: "[AB12]rest" gives "AB12". Text without '['
            // is returned unchanged, and a '[' with no ']' makes Substring throw
            // ArgumentOutOfRangeException.
            if (text.IndexOf('[') != -1)
                return text.Substring(1, text.IndexOf(']') - 1);
            return text;
        }

        /// <summary>
        /// 输出脚印 
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void DebugPrint(string format, params object[] args)
        {
            // Debug.Write is compiled only into DEBUG builds, and the formatting call is dropped
            // along with it.
            System.Diagnostics.Debug.Write(string.Format(format, args));
        }

        #region 判断文件的编码格式
        /// <summary> 
        /// 给定文件的路径，读取文件的二进制数据，判断文件的编码类型 
        /// </summary> 
        /// <param name=“FILE_NAME“>文件路径</param> 
        /// <returns>文件的编码类型</returns> 
        public static System.Text.Encoding GetType(string filename)
        {
            FileStream fs = new FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.Text.Encoding r = GetType(fs);
            fs.Close();
            // A BOM-less result (Default) triggers a full scan of the file, and a file that passes
            // IsUTF8Byte is reported as UTF-8.
            if (r == Encoding.Default)
            {
                if (IsUTF8Byte(filename))
                    r = Encoding.UTF8;
            }
            return r;
        }

        /// <summary> 
        /// 通过给定的文件流，判断文件的编码类型 
        /// </summary> 
        /// <param name=“fs“>文件流</param> 
        /// <returns>文件的编码类型</returns> 
        public static System.Text.Encoding GetType(FileStream fs)
        {
            BinaryReader br = new BinaryReader(fs, System.Text.Encoding.Default);
            // Only the first three bytes matter, so files shorter than three bytes report Default.
            Byte[] buffer = br.ReadBytes(3);
            br.Close();
            if (buffer.Length >= 3)
            {
                // The >= 0xEF guard admits the three possible mark lead bytes EF, FE and FF, and
                // anything lower is Default.
                if (buffer[0] >= 0xEF)
                {
                    if (buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF)
                    {
                        return System.Text.Encoding.UTF8;
                    }
                    else if (buffer[0] == 0xFE && buffer[1] == 0xFF)
                    {
                        return System.Text.Encoding.BigEndianUnicode;
                    }
                    else if (buffer[0] == 0xFF && buffer[1] == 0xFE)
                    {
                        return System.Text.Encoding.Unicode;
                    }
                    else
                    {
                        return System.Text.Encoding.Default;
                    }
                }
                else
                {
                    return System.Text.Encoding.Default;
                }
            }
            else
            {
                return System.Text.Encoding.Default;
            }
        }
        /// <summary>
        /// Reads the whole file and checks lead and continuation bytes in order; an empty or
        /// all-ASCII file returns true.
        /// </summary>
        public static Boolean IsUTF8Byte(string filename)
        {
            byte[] utf8 = System.IO.File.ReadAllBytes(filename);
            int charByteCounter = 1; //计算当前正分析的字符应还有的字节数 
            byte curByte; //当前分析的字节. 
            for (int i = 0; i < utf8.Length; i++)
            {
                curByte = utf8[i];
                if (charByteCounter == 1)
                {
                    // For a lead byte, the count becomes its number of leading 1 bits. For 0xE4
                    // (1110 0100), the shifts give 0xC8, 0x90 and 0x20, so the count is 3 and two
                    // continuation bytes must follow.
                    if (curByte >= 0x80)
                    {
                        //判断当前 
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            charByteCounter++;
                        }
                        //标记位首位若为非0 则至少以2个1开始 如:110XXXXX...........1111110X 
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            // A 10xxxxxx byte in lead position (count 1), or more than six leading
                            // ones, means the file is not UTF-8.
                            return false;
                        }
                    }
                }
                else
                {
                    //若是UTF-8 此时第一位必须为1 
                    if ((curByte & 0x80) == 0)
                    {
                        // A continuation byte only needs its top bit set, and each one brings the
                        // count back toward 1.
                        return false;
                    }
                    charByteCounter--;
                }
            }
            // A multi-byte sequence cut off at the end of the file throws instead of returning
            // false.
            if (charByteCounter > 1)
            {
                throw new System.Exception("非预期的byte格式");
            }
            return true;
        }
        #endregion


        #region MD5算法
        public static string MD5EncodeString(string password)
        {
            // Hashes the UTF-16 little-endian bytes of the text, so "a" hashes the bytes 61 00;
            // the result is 32 lowercase hex digits.
            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(password);
            MD5 mD = new MD5CryptoServiceProvider();
            bytes = mD.ComputeHash(bytes);
            return BytesToHexString(bytes);
        }
        #endregion

        #region 将byte数组转换为16进制的字符串
        public static string BytesToHexString(byte[] bytes)
        {
            return BytesToHexString(bytes, 0, bytes.Length);
        }
        public static string BytesToHexString(byte[] bytes, int nstart, int ncount)
        {
            StringBuilder sb = new StringBuilder();
            // Covers bytes[nstart] through bytes[nstart+ncount-1] at two lowercase digits each, so
            // {0x0A, 0xFF} gives "0aff".
            for (int i = nstart, n = nstart + ncount; i < n; i++)
            {
                sb.Append(bytes[i].ToString("x2"));
            }
            return sb.ToString();
        }
        #endregion

        #region 类似与最初版本的加密解密
        public static byte[] BYEEncrypt(int value, string text)
        {
            // Any value other than the fixed constant, or empty text, yields null.
            if (value != 19960901)
                return null;
            if (text.Length == 0)
                return null;

            byte[] bData = System.Text.Encoding.Default.GetBytes(text);
            // The output is two bytes longer than the data. Slot 0 holds the first data byte, slot
            // 1 a random byte with bit 0x08 set as a marker, slot 2 a random key, and slots 3
            // onward the remaining data bytes.
            byte[] bReal = new byte[bData.Length + 2];
            bReal[1] = (byte)(new Random().Next(0, 255) | 0x08);
            bReal[2] = (byte)new Random().Next(0, 255);
            for (int i = 0; i < bData.Length; i++)
            {
                // 产生一段简单的变形公式
                byte temp = bData[i];
                // Swaps the two nibbles, so 0x41 becomes 0x14, then XORs the result with the key
                // minus the byte's index. The swap is its own inverse, which BYEDecrypt relies on.
                byte by = (byte)((((temp >> 2) & (0x03)) << 6) + ((temp & (0x03)) << 4) + (((temp >> 6) & (0x03)) << 2) + ((temp >> 4) & (0x03)));
                by ^= (byte)(bReal[2] - i);
                if (i == 0)
                    bReal[i] = by;
                else
                    bReal[i + 2] = by;
            }
            // The key is stored masked with a fixed byte, and BYEDecrypt removes the mask with the
            // same byte.
            bReal[2] ^= (byte)0xBD;
            return bReal;
        }
        public static string BYEDecrypt(int value, byte[] bytes)
        {
            if (value != 19960901)
                return null;
            if (bytes.Length < 3)
                return null;
            // Inputs shorter than three bytes, or lacking the 0x08 marker in slot 1, yield null.
            if ((bytes[1] & 0x08) != 0x08)
                return null;
            byte[] bReal = new byte[bytes.Length - 2];
            byte bWay = (byte)(bytes[2] ^ 0xBD);
            int i = 0;
            while (i < bytes.Length)
            {
                // Slots 1 and 2 carry the marker and the key, not data.
                if (i == 1 || i == 2)
                {
                    i++;
                    continue;
                }
                byte bTemp = bytes[i];
                // 解密
                bTemp ^= (byte)(bWay - (i == 0 ? 0 : (i - 2)));
                // The XOR is undone first, using the key minus the original index (0 for slot 0,
                // i-2 for slots 3 onward), then the nibble swap restores the byte.
                byte by = (byte)((((bTemp >> 2) & (0x03)) << 6) + ((bTemp & (0x03)) << 4) + (((bTemp >> 6) & (0x03)) << 2) + ((bTemp >> 4) & (0x03)));

                if (i == 0)
                    bReal[i] = by;
                else
                    bReal[i - 2] = by;
                i++;
            }
            // Decoded with Encoding.Default, the same encoding BYEEncrypt used to produce the
            // bytes.
            return System.Text.Encoding.Default.GetString(bReal, 0, bReal.Length);
        }

        public static string SetEncrypt(int value, string text)
        {
            byte[] bData = BYEEncrypt(value, text);
            // On empty text or a mismatched value, BYEEncrypt returns null and
            // Convert.ToBase64String throws ArgumentNullException.
            string sValue = Convert.ToBase64String(bData);
            return sValue;
        }

        public static string DecEncrypt(int value, string text)
        {
            byte[] bData = Convert.FromBase64String(text);
            // Invalid Base64 makes FromBase64String throw FormatException, and a missing marker
            // gives null.
            string sReplay = BYEDecrypt(19960901, bData);
            return sReplay;
        }
        #endregion
    }
}
