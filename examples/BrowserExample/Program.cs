using System;
using System.Windows.Forms;
using Ellenor;
using Jalmevik;

static class Program
{
    /// <summary>
    /// Windows Forms needs a single-threaded apartment on the UI thread for the form and its
    /// message boxes.
    /// </summary>
    [STAThread]
    static void Main()
    {
        // KadoveWebBrowser.Initialize registers the res:// scheme for every browser.
#pragma warning disable CS0618
        new g.KadoveWebBrowser().Initialize(new CSharpBrowserSettings());
#pragma warning restore CS0618
        var form = new ForestBrowserForm { Text = "BrowserExample" };
        form.OpenUrl("res://BrowserExample.exe/index.html");
        Application.Run(form);
    }
}
