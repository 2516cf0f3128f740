// Stand-in for the WebView2 runtime's Core assembly, with only what CreatorHub.cs uses. The runtime is
// a browser and is not rebuilt: nothing is fetched or rendered, the view only keeps its address.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions
    {
    }

    public class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            // The runtime makes its user data folder first, so one that cannot be made fails here.
            Directory.CreateDirectory(userDataFolder);
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2Settings
    {
        public bool IsWebMessageEnabled { get; set; }
        public bool AreHostObjectsAllowed { get; set; }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public bool IsUserInitiated { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public bool IsUserInitiated { get; internal set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2
    {
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public string Source { get; private set; } = "about:blank";
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler SourceChanged;

        // The host's own navigation, which the runtime never marks as the user's.
        public void Navigate(string uri)
        {
            NavigateFromPage(uri, false);
        }

        // What a page raises for a link or a script's redirect.
        public void NavigateFromPage(string uri, bool isUserInitiated)
        {
            var navigation = new CoreWebView2NavigationStartingEventArgs { Uri = uri, IsUserInitiated = isUserInitiated };
            NavigationStarting?.Invoke(this, navigation);
            if (navigation.Cancel) return;
            Source = uri;
            SourceChanged?.Invoke(this, EventArgs.Empty);
        }

        // What a page raises for a pop-up; whether it was handled. With no windows here, none opens.
        public bool RequestNewWindow(string uri, bool isUserInitiated)
        {
            var request = new CoreWebView2NewWindowRequestedEventArgs { Uri = uri, IsUserInitiated = isUserInitiated };
            NewWindowRequested?.Invoke(this, request);
            return request.Handled;
        }
    }
}
