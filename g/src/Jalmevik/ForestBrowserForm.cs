/*
 * Hosts one ForestBrowser in a form. The constructor lets subclasses adjust settings through
 * OnBrowserInit before the browser is initialized, and it sends new-window events to
 * OnBrowserNewWindow on the UI thread. OnLoad then adds the browser to BrowserContainer. MsgBox
 * shows a message box chosen by a type string.
 */
using System;
using System.Windows.Forms;

using Ellenor;

namespace Jalmevik
{
	public class ForestBrowserForm: Form
	{
        public static string Title { get; set; }

        public ForestBrowser Browser { get { return _browser; } }

        protected Control BrowserContainer { get; set; }
        ForestBrowser _browser = null;
        Action<string> open_new_browser = null;

        public ForestBrowserForm()
		{
            _browser = new ForestBrowser();

            var settings = new CSharpBrowserSettings();
            // This virtual call runs during the base constructor, so an override runs before the
            // subclass constructor body and cannot rely on fields that body sets.
            OnBrowserInit(settings);

            _browser.Initialize(settings);

            // The event can arrive off the UI thread, so Invoke marshals the call. The field is
            // read when the event fires, which is why assigning it below still takes effect.
            _browser.BrowserNewWindow += (object s, NewWindowEventArgs e) => 
            {
                if (this.InvokeRequired)
                    this.Invoke(open_new_browser, e.NewUrl);
                else 
                    open_new_browser(e.NewUrl);
            };

            _browser.Dock = DockStyle.Fill;
            open_new_browser = OnBrowserNewWindow;

            // Defaults to the form itself. A subclass can point it at another control before
            // OnLoad, which is where the browser is finally added.
            BrowserContainer = this;
		}

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            BrowserContainer.Controls.Add( _browser );
        }

        protected virtual void OnBrowserInit(CSharpBrowserSettings settings)
        {
        }

        protected virtual void OnBrowserNewWindow(string url)
        {
        }

        public void OpenUrl(string url)
        {
            _browser.OpenUrl(url);
        }

        /// <summary>
        /// Returns "YES" or "NO" for "confirm" and an empty string for every other type. The
        /// caption is Title when it is set, otherwise a built-in caption for that type. Unknown
        /// types fall back to an information box.
        /// </summary>
        public string MsgBox(string text, string type)
        {
            switch (type)
            {
                case "warn": { MessageBox.Show(text, string.IsNullOrEmpty(Title) ? "警告" : Title, MessageBoxButtons.OK, MessageBoxIcon.Warning); } break;
                case "error": { MessageBox.Show(text, string.IsNullOrEmpty(Title) ? "错误" : Title, MessageBoxButtons.OK, MessageBoxIcon.Error); } break;
                case "confirm": { return MessageBox.Show(text, string.IsNullOrEmpty(Title) ? "确认" : Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes ? "YES" : "NO"; }
                default: { MessageBox.Show(text, string.IsNullOrEmpty(Title) ? "信息" : Title, MessageBoxButtons.OK, MessageBoxIcon.Information); } break;
            }

            return string.Empty;
        }
   }
}
