/*
 * Sets up process-wide logging, error catching and WinForms defaults once, then keeps a background
 * timer that moves error logs into a logs folder and posts them over HTTP. A file is deleted only
 * after a 200 reply or when it is missing or blank. Init must run first: it reads debug settings
 * from the default config, registers the exception filter, starts the upload timer and turns on
 * visual styles for non-service apps. ShowWaitBox and HideWaitBox share one lazily built form and
 * a counter under a lock, so nested callers hide it only when the last one finishes. The nested
 * finalizer class disposes the shared timer.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using g;

namespace Jalmevik.Forest
{
    public class F {

        private static bool inited = false;
        /// <summary>
        /// Holds the one Fexit instance, whose finalizer disposes _timer.
        /// </summary>
        private static Fexit fexit = new Fexit();
        public static string TokenKey { get; set; }

        public static void Init()
        {
            F.Init(Log.AppTypeEnum.Form, "Jalmevik Forest");
        }

        public static void Init(string caption)
        {
            F.Init(Log.AppTypeEnum.Form, caption);
        }

        public static void Init(Log.AppTypeEnum apptype, string caption)
        {
            // The flag is set before any setup runs, so a second call throws
            // InvalidOperationException even when the first call failed part way through.
            if (inited) throw new InvalidOperationException();
            inited = true;
            LogLevel log_level;
            var conf_level = g.xcfg.Default.GetString("debug.log.level");
            // Enum.TryParse accepts a member name such as L3 or a numeric string; a missing, empty
            // or unknown value leaves the level at L1.
            if (Enum.TryParse(conf_level, out log_level)) {
                Log.WriteLevel = log_level;
            } else {
                Log.WriteLevel = LogLevel.L1;
            }
            // UDP tracing is on only when the setting is exactly 1.
            Log.UseUdpTracer = g.xcfg.Default.GetInt32("debug.udptracer.enabled") == 1;
            // An app type set earlier is kept; the argument only replaces Unknown.
            if (Log.AppType == Log.AppTypeEnum.Unknown) {
                Log.AppType = apptype;
            }
            MsgBox.Caption = caption;
            xerr.catch_unhandled_exception();
            // The filter returns true for TcpcsClientException, WarningException and socket
            // resets, aborts and NotSocket errors, and false for everything else, including other
            // socket error codes.
            xerr.catch_filter += (state) => {
                if (state.exception is TcpcsClientException) return true;
                if (state.exception is WarningException) return true;
                if (state.exception is SocketException) {
                    var x = state.exception as SocketException;
                    if (x.SocketErrorCode == SocketError.ConnectionReset || x.SocketErrorCode == SocketError.ConnectionAborted) return true;
                    if (x.SocketErrorCode == SocketError.NotSocket) return true;
                }
                return false;
            };
            // Uploading defaults to on when the setting is absent; any value other than 1 means no
            // timer is created.
            if (xcfg.Default.GetInt32("debug.errlog.upload", 1) == 1) {
                // With the single-argument constructor the timer is its own state object, which is
                // why the callback casts state back to Timer. The callback stops the timer before
                // uploading so a slow upload cannot overlap the next tick, saves any exception,
                // then rearms a one-shot run 60 seconds later; the first run comes 5 seconds after
                // Init.
                _timer = new System.Threading.Timer((state) => {
                    var timer = state as System.Threading.Timer;
                    timer.Change(System.Threading.Timeout.Infinite, 0);
                    try {
                        UploadErrorLogToZgServer();
                    } catch (Exception e) {
                        xerr.save_exception(e);
                    }
                    timer.Change(60000, 0);
                });
                _timer.Change(5000, 0);
            }
            // WinForms requires both calls before the first form is created, which is why they sit
            // in Init; services skip them.
            if (Log.AppType != Log.AppTypeEnum.Service) {
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            }
        }
        
        class Fexit
        {
            /// <summary>
            /// Disposes the shared upload timer when this object is finalized, and nulls the field
            /// so the dispose is not repeated.
            /// </summary>
            ~Fexit()
            {
                if (_timer != null) {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private static System.Threading.Timer _timer = null;
        private static System.Windows.Forms.Form wait_form = null;
        private static object wait_form_locker = new object();
        /// <summary>
        /// Counts ShowWaitBox calls not yet matched by HideWaitBox; the form hides only when this
        /// returns to zero.
        /// </summary>
        private static int wait_form_counter = 0;

        public static void ShowWaitBox()
        {
            ShowWaitBox("正在启动, 请稍候...");
        }

        /// <summary>
        /// Builds the form once and reuses it; later calls only replace the label text, which is
        /// Controls[0] because the label is the only control added. Errors while building or
        /// showing are saved instead of thrown.
        /// </summary>
        public static void ShowWaitBox( string title )
        {
            lock (wait_form_locker) {
                try {
                    if (wait_form == null) {
                        wait_form = new System.Windows.Forms.Form();
                        wait_form.Text = MsgBox.Caption;
                        wait_form.Width = 400;
                        wait_form.Height = 100;
                        wait_form.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                        wait_form.MinimizeBox = false;
                        wait_form.MaximizeBox = false;
                        wait_form.ControlBox = false; // 右上角的最小化最大化关闭按钮都去掉
                        wait_form.ShowIcon = false; // 标题左侧的图标去掉
                        wait_form.ShowInTaskbar = false;
                        var label = new System.Windows.Forms.Label();
                        label.Dock = System.Windows.Forms.DockStyle.Fill;
                        label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                        wait_form.Controls.Add(label);
                    }
                    wait_form.Controls[0].Text = title;
                    wait_form.Show();
                    wait_form.Update();
                } catch (Exception ex) {
                    MsgBox.SaveException(ex);
                }
                // The call is counted whenever the form exists, even if showing it failed, so each
                // such call still needs a matching HideWaitBox. Example: two shows then one hide
                // leave the counter at 1 and the form visible.
                if (wait_form != null) System.Threading.Interlocked.Increment(ref wait_form_counter);
            }
        }

        public static void HideWaitBox()
        {
            lock (wait_form_locker) {
                // Before any form exists, the counter is left untouched.
                if (wait_form != null) {
                    System.Threading.Interlocked.Decrement(ref wait_form_counter);
                }
                if (wait_form != null && wait_form_counter == 0) {
                    wait_form.Hide();
                }
            }
        }

        /// <summary>
        /// Runs on the timer thread. err.log is renamed to a tick-stamped .errlog in logs, and
        /// stray .errlog files in the application folder are moved there too. Then each .errlog is
        /// posted as version 2 and each .xerr as version 3. A file that throws is saved as an
        /// exception and kept for the next round while the loop moves on.
        /// </summary>
        static void UploadErrorLogToZgServer()
        {
            var logsdir = xapi.application_path + "\\logs";
            if (!System.IO.Directory.Exists(logsdir)) System.IO.Directory.CreateDirectory(logsdir);
            string[] errlogs;
            var errlog = g.xapi.application_path + "\\err.log";
            if (System.IO.File.Exists(errlog))
                System.IO.File.Move(errlog, logsdir + "\\" + DateTime.Now.Ticks + ".errlog");

            errlogs = System.IO.Directory.GetFiles(g.xapi.application_path, "*.errlog");
            foreach (var filename in errlogs) {
                System.IO.File.Move(filename, logsdir + "\\" + System.IO.Path.GetFileName(filename));
            }

            errlogs = System.IO.Directory.GetFiles(logsdir, "*.errlog");
            foreach (var filename in errlogs) {
                try {
                    if (UploadErrorLogToZgServer(filename)) System.IO.File.Delete(filename);
                } catch (Exception e) {
                    MsgBox.SaveException(e);
                }
            }

            errlogs = System.IO.Directory.GetFiles(logsdir, "*.xerr");
            foreach (var filename in errlogs) {
                try {
                    if (UploadErrorLogToZgServer(filename, 3)) System.IO.File.Delete(filename);
                } catch (Exception e) {
                    MsgBox.SaveException(e);
                }
            }
        }

        static bool UploadErrorLogToZgServer(string filename)
        {
            return UploadErrorLogToZgServer(filename, 2);
        }

        static bool UploadErrorLogToZgServer(string filename, int ver)
        {
            // A missing or blank file reports success, so the caller deletes it rather than
            // retrying it every minute.
            if (!System.IO.File.Exists(filename)) return true;
            var text = string.Empty;
            try {
                text = System.IO.File.ReadAllText(filename);
            } catch (Exception e) {
                // Read failures become WarningException, one of the types the Init catch filter
                // returns true for.
                throw new WarningException(e.Message);
            }
            if (string.IsNullOrWhiteSpace(text)) return true;
            var fname = System.IO.Path.GetFileName(filename);
            var ticks = new System.IO.FileInfo(filename).LastWriteTime.Ticks;
            // The query carries the version, the file name and the file's last-write ticks; the
            // body is the file text as UTF-8.
            var url = "http://reports.example/feed/report.aspx?_v=" + ver + "&_n=" + fname + "&_t=" + ticks;
            var http = (HttpWebRequest)WebRequest.Create(url);
            http.Method = "POST";
            http.Headers["X-FOREST-TOKEN"] = "<FOREST_UPLOAD_TOKEN>";
            var buffer = Encoding.UTF8.GetBytes(text);
            http.ContentLength = buffer.Length;
            System.IO.Stream st = null;
            HttpWebResponse res = null;
            try {
                using (st = http.GetRequestStream())
                    st.Write(buffer, 0, buffer.Length);
                res = (HttpWebResponse)http.GetResponse();
            } catch (WebException e) {
                if (e.Response != null) {
                    res = (HttpWebResponse)e.Response;
                } else {
                    // 目标服务器异常
                }
            } catch {
                // 其他什么异常
            }
            // Only status 200 counts as delivered.
            var success = false;
            if (res != null) {
                if (res.StatusCode == HttpStatusCode.OK) {
                    success = true;
                }
                res.Close();
            }
            return success;
        }

        internal static void check_token()
        {
            // Throws unless TokenKey was set to the one accepted value.
            if (TokenKey != "<TOKEN_KEY>") throw new Exception("拒绝访问。无效门卡。");
        }
    }
}
