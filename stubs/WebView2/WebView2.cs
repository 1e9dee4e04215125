// Stand-in for the WebView2 browser (the Microsoft.Web.WebView2 package), which IxraNex references
// instead when it is not built on Windows: the real control needs Edge and answers every paint
// through user32, so under Mono the window stays black. Only what BridgeWindow calls. It loads no
// page: it paints, as plain text, the address it was last sent to and the scripts it would run on
// each new document.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public sealed class CoreWebView2Environment
    {
        CoreWebView2Environment() { }

        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null)
            => Task.FromResult(new CoreWebView2Environment());
    }

    public sealed class CoreWebView2
    {
        readonly Control _view;
        readonly Dictionary<string, string> _scripts = new Dictionary<string, string>();
        int _next;

        internal CoreWebView2(Control view) { _view = view; }

        internal string Source { get; private set; } = "about:blank";
        internal IEnumerable<string> Scripts => _scripts.Values;

        public void Navigate(string uri)
        {
            Source = uri;
            _view.Invalidate();
        }

        public void Reload() => _view.Invalidate();

        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            var id = (++_next).ToString();
            _scripts[id] = javaScript;
            _view.Invalidate();
            return Task.FromResult(id);
        }

        public void RemoveScriptToExecuteOnDocumentCreated(string id)
        {
            _scripts.Remove(id);
            _view.Invalidate();
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        public Core.CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async(Core.CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 == null) CoreWebView2 = new Core.CoreWebView2(this);
            return Task.CompletedTask;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.White);
            var text = CoreWebView2 == null ? "(no page yet)"
                : "WebView2 stand-in - would show " + CoreWebView2.Source + "\n\nScripts run on each new document:\n\n"
                  + string.Join("\n\n", CoreWebView2.Scripts.DefaultIfEmpty("(none)"));
            TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, Color.DimGray, TextFormatFlags.WordBreak);
        }
    }
}
