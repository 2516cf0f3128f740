using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class CreatorHubTests
{
    const string Dashboard = "https://community-portal.example/dashboard.html";

    // Runs the program's own Main on an STA thread until find picks a control out of its windows, hands
    // that to use, then closes its window and sees the program end and its temp folder gone. Every wait
    // is bounded, so a dialog that the test does not expect fails it.
    static void RunMain(Func<Form, Control> find, Action<Control> use)
    {
        Func<string[]> folders = () => Directory.GetDirectories(Path.GetTempPath(), "CreatorHub-*");
        var before = folders();
        var main = Assembly.Load("CreatorHub").GetType("CreatorHub").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
        var app = new Thread(() => main.Invoke(null, null)) { IsBackground = true };
        app.SetApartmentState(ApartmentState.STA);
        app.Start();
        Control found = null;
        for (var wait = 0; found == null && wait < 100; wait++)
        {
            Thread.Sleep(100);
            found = Application.OpenForms.Cast<Form>().Select(find).FirstOrDefault(control => control != null);
        }
        Assert.True(found != null, "the window that the test waits for did not show");
        Assert.Single(folders().Except(before));
        use(found);
        found.Invoke((Action)found.FindForm().Close);
        Assert.True(app.Join(10000), "the program did not end");
        Assert.Empty(folders().Except(before));
    }

    static Control OnDashboard(Form form)
    {
        return form.Controls.Cast<Control>().FirstOrDefault(control => control.GetType().Name == "WebView2"
            && OnView(control, view => (string)view?.Source) == Dashboard);
    }

    // Runs act on the WebView2's CoreWebView2, on the window's thread.
    static T OnView<T>(Control web, Func<dynamic, T> act)
    {
        return (T)web.Invoke((Func<T>)(() => act(((dynamic)web).CoreWebView2)));
    }

    [Fact]
    public void StartsOnTheDashboard()
    {
        RunMain(OnDashboard, web =>
        {
            Assert.Equal("Creator Hub", web.FindForm().Text);
            // Loaded from the exe's own resources, not from a file.
            Assert.Equal("", web.GetType().Assembly.Location);
        });
    }

    [Fact]
    public void AsksForTheRuntimeWhenTheProfileFolderCannotBeMade()
    {
        var file = Path.GetTempFileName();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", file);
        try
        {
            // Closing the dialog that the window owns closes the window too.
            RunMain(form => form.Owner?.Text == "Creator Hub" ? form : null, dialog => { });
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            File.Delete(file);
        }
    }

    [Fact]
    public void HandsOnlyTheUsersHttpsLinksToOtherOriginsToTheBrowser()
    {
        // Mono's shell-execute runs a URL as a program on PATH, so each link gets a script at
        // <folder>/<scheme>:/<host>/<path> that logs that it was handed to the browser.
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var log = Path.Combine(folder, "opened");
        foreach (var link in new[] { "https:/elsewhere.example/redirect", "http:/elsewhere.example/plain", "https:/elsewhere.example/link", "https:/elsewhere.example/scripted", "https:/elsewhere.example/popup" })
        {
            var script = Path.Combine(folder, link);
            Directory.CreateDirectory(Path.GetDirectoryName(script));
            File.WriteAllText(script, "#!/bin/sh\necho \"$0\" >> " + log + "\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
        }
        Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));
        RunMain(OnDashboard, web =>
        {
            Func<string, bool, string> navigate = (uri, user) => OnView(web, view => { view.NavigateFromPage(uri, user); return (string)view.Source; });
            const string News = "https://community-portal.example/news.html";
            Assert.Equal(News, navigate(News, true));
            Assert.Equal(News, navigate("https://elsewhere.example/redirect", false));
            Assert.Equal(News, navigate("http://elsewhere.example/plain", true));
            Assert.Equal(News, navigate("https://elsewhere.example/link", true));
            Assert.True(OnView(web, view => (bool)view.RequestNewWindow("https://elsewhere.example/scripted", false)));
            Assert.True(OnView(web, view => (bool)view.RequestNewWindow("https://elsewhere.example/popup", true)));
            for (var wait = 0; (File.Exists(log) ? File.ReadAllLines(log).Length : 0) < 2 && wait < 100; wait++) Thread.Sleep(100);
            Assert.Equal(new[] { "link", "popup" }, File.ReadAllLines(log).Select(Path.GetFileName).OrderBy(name => name));
        });
    }
}
