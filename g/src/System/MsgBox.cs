using System.IO;
using System.Windows.Forms;

namespace System
{
    /// <summary>
    /// Message boxes under the program's caption, and err.log in the program folder (F uploads
    /// it). Where no box can be shown, the text goes to the error output.
    /// </summary>
    public static class MsgBox
    {
        static readonly object locker = new object();

        public static string Caption { get; set; }

        public static void SaveException(Exception e)
        {
            var text = "---- " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ----\r\n" + e + "\r\n";
            lock (locker)
                File.AppendAllText(Path.Combine(g.xapi.application_path, "err.log"), text);
        }

        public static void ShowError(string text)
        {
            Show(text, MessageBoxIcon.Error);
        }

        public static void ShowException(Exception e)
        {
            SaveException(e);
            Show(e.Message, MessageBoxIcon.Error);
        }

        static void Show(string text, MessageBoxIcon icon)
        {
            try
            {
                MessageBox.Show(text, Caption ?? string.Empty, MessageBoxButtons.OK, icon);
            }
            catch (Exception)
            {
                Console.Error.WriteLine(text);
            }
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>The innermost InnerException, or the exception itself.</summary>
        public static Exception GetMostInnerException(this Exception e)
        {
            while (e.InnerException != null) e = e.InnerException;
            return e;
        }
    }
}
