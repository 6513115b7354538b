/*
 * Handles requests through the Reader and Writer inherited from g.ustps: a session gate on string
 * methods, and a direct-method dispatch that either sends a file or calls an overridable hook. The
 * file transfer reads a zip flag, a folder and a file name, and keeps the path inside the
 * application folder. It copies the file to a temporary name, optionally packs it into a zip, and
 * streams it back after a status byte and a length. For files in the TEMP folder it then reads one
 * more byte, which can ask for the source file to be deleted.
 */
using System;
using System.IO;

using g;

namespace Jalmevik.Forest
{
    public class ForestToken : g.ustps
    {
        /// <summary>
        /// On success it replies 0x00, the length and the bytes. A rejected request, or an error
        /// before the reply has started, sends 0xFF through write_error instead.
        /// </summary>
        private void DGetFile()
        {
            // Only bit 0 of the first byte is used; when set, it asks for the file packed in a
            // zip.
            var zipEncode = ((Reader.ReadByte() & 0x01) != 0);
            string distpath = xapi.read_string_x1(Reader);
            var tempZipFileName = string.Empty;
            string filename = xapi.read_string_x1(Reader);
            Log.Write(LogLevel.L1, "{0}::{1}", distpath, filename);

            // The folder must be a single non-empty segment with no slash or backslash, and the
            // file name must contain neither.
            if (!(distpath.Length >= 1 && !distpath.Contains(@"\")) || distpath.Contains("/"))
            {
                write_error("无效文件路径。");
                return;
            }

            if (filename.Contains(@"\") || filename.Contains("/"))
            {
                write_error("无效文件名。");
                return;
            }

            var fullname = NoName.ApplicationPath + @"\" + distpath + @"\" + filename;
            // The name checks still let through segments such as "..", so the resolved path must
            // also lie under ApplicationPath.
            if (!IsUnderFolder(NoName.ApplicationPath, fullname))
            {
                write_error("无效文件路径。");
                return;
            }

            if (!File.Exists(fullname))
            {
                write_error("指定的文件不存在。");
                return;
            }

            var buffer = new byte[0x10000];
            // Sending from a tick-stamped copy keeps the source file from being held open during
            // the transfer; the copy is deleted in finally.
            var tempFileName = fullname + "." + DateTime.Now.Ticks + ".tmp";
            var answered = false;
            try
            {
                if (zipEncode)
                {
                    // The source is first copied to a .sdt name, and the zip is built from that
                    // copy into the .tmp file.
                    tempZipFileName = tempFileName.Replace(".tmp", ".sdt");
                    File.Copy(fullname, tempZipFileName, true);
                    zip(tempZipFileName, tempFileName);

                }
                else
                {
                    File.Copy(fullname, tempFileName);
                }

                using (var fs = new FileStream(tempFileName, FileMode.Open, FileAccess.Read))
                {
                    // Once this success byte is written, answered is true, and a later error can
                    // no longer be reported with 0xFF, so it is only logged.
                    Writer.WriteByte(0x00);
                    answered = true;
                    // The length is sent as an int ahead of the content, which follows in 64 KB
                    // chunks.
                    xapi.write(Writer, (int)fs.Length);
                    int len;
                    while ((len = fs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        Writer.Write(buffer, 0, len);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc.Message);
                xerr.save_exception(exc, true);
                if (!answered)
                {
                    write_error(exc.Message);
                    return;
                }
            }
            finally
            {
                try { File.Delete(tempFileName); }
                catch { }

                try
                {
                    if (File.Exists(tempZipFileName))
                        File.Delete(tempZipFileName);
                }
                catch { }
            }

            // Early returns skip this step, so the trailing byte is read only after a transfer has
            // started. A value of 1 deletes the source file, and a failed delete is recorded but
            // not reported.
            if (distpath == "TEMP")
            {
                int isClear = Reader.ReadByte();
                if (isClear == 1)
                {
                    try { File.Delete(fullname); }
                    catch (Exception exc) { xerr.save_exception(exc, true); }
                }
            }
        }

        /// <summary>
        /// Adding a backslash before resolving stops a sibling folder such as App2 from passing as
        /// inside App. The comparison ignores case, and any path that GetFullPath rejects counts as
        /// outside.
        /// </summary>
        private static bool IsUnderFolder(string folder, string path)
        {
            try
            {
                var root = Path.GetFullPath(folder + @"\");
                var full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the whole input into memory and stores it as a single entry named "0".
        /// </summary>
        private void zip(string fnin, string fnout)
        {
            using (var fs = new FileStream(fnout, FileMode.Create, FileAccess.Write))
            {
                using (var archive = new Ionic.Zip.ZipFile())
                {
                    archive.AddEntry("0", File.ReadAllBytes(fnin));
                    archive.Save(fs);
                }
            }
        }

        /// <summary>
        /// The error reply is status byte 0xFF, then the int 1 via xapi.write, then the message via
        /// xapi.write_string_x4.
        /// </summary>
        private void write_error(string message)
        {
            Writer.WriteByte(0xFF);
            xapi.write(Writer, 1);
            xapi.write_string_x4(Writer, message);
        }

        protected string sessionkey { get; set; }

        /// <summary>
        /// Without a session key, only AUTHEN, GetUpdatePackage and GetRemoteMac may run. With a
        /// key, its length must be 32 unless the method is GetUpdatePackage or GetRemoteMac, and
        /// any other case throws.
        /// </summary>
        protected override void OnPreStringMethod(string method)
        {
            if (sessionkey == null)
            {
                if (method != "AUTHEN" && method != "GetUpdatePackage" && method != "GetRemoteMac") throw new Exception("拒绝访问。" + method);
            }
            else
            {
                if (sessionkey.Length != 32 && method != "GetUpdatePackage" && method != "GetRemoteMac") throw new Exception("无效会话。");
            }
        }

        /// <summary>
        /// Reads the method name and dispatches DGetFile or DPay. Any other name is ignored, and
        /// true is returned in every case.
        /// </summary>
        protected override bool OnDirectMethod()
        {
            var signal = xapi.read_string_x1(Reader);
            if (signal == "DGetFile")
            {
                this.DGetFile();
            }
            else if (signal == "DPay")
            {
                this.GetDllRequest();
            }
            return true;
        }

        /// <summary>
        /// An empty hook run for DPay, which subclasses can override.
        /// </summary>
        protected virtual void GetDllRequest()
        {
        }
    }
}
