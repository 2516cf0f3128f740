// Stand-in for the WebView2 runtime's WinForms control, with only what CreatorHub.cs uses. It renders
// no page: it paints the address that its view is on.
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        public CoreWebView2 CoreWebView2 { get; private set; }

        public Color DefaultBackgroundColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        public Uri Source
        {
            get { return new Uri(CoreWebView2.Source); }
            set { CoreWebView2.Navigate(value.AbsoluteUri); }
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            CoreWebView2 = new CoreWebView2();
            CoreWebView2.SourceChanged += delegate { Invalidate(); };
            return Task.FromResult(0);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (CoreWebView2 != null) TextRenderer.DrawText(e.Graphics, CoreWebView2.Source, Font, ClientRectangle, Color.White);
        }
    }
}
