/*
 * Shows one web dashboard in a WinForms window through WebView2, taking the WebView2 managed
 * assemblies and native loader from embedded resources. Main copies the native loader into a new
 * temporary folder and loads it, and hooks assembly resolution so the managed WebView2 assemblies
 * load from resources when first needed. It then calls Run, which builds the form and sets up the
 * browser once the form is shown. Afterwards Main frees the loader and deletes the temporary
 * folder.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

internal static class CreatorHub
{
    private static readonly Uri Dashboard = new Uri("https://community-portal.example/dashboard.html");

    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // The handler is registered before Run is compiled, because Run is the first method that
        // uses WebView2 types.
        AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

        // Each launch gets its own GUID-named folder, so instances running at the same time never
        // share or delete each other's loader.
        var resources = Path.Combine(Path.GetTempPath(), "CreatorHub-" + Guid.NewGuid().ToString("N"));
        var module = IntPtr.Zero;
        try
        {
            Directory.CreateDirectory(resources);
            var loader = Path.Combine(resources, "WebView2Loader.dll");
            using (Stream copy = Resource("WebView2Loader.dll"))
            using (var file = File.Open(loader, FileMode.CreateNew)) copy.CopyTo(file);
            // A zero handle means loading failed, and the last Win32 error code becomes the
            // exception shown at 39.
            module = LoadLibrary(loader);
            if (module == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
            Run();
        }
        catch (Exception problem)
        {
            MessageBox.Show("Creator Hub could not start.\n\n" + problem.Message, "Creator Hub", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            if (module != IntPtr.Zero) FreeLibrary(module);
            // Failures while deleting are ignored, so the folder can remain if a file in it is
            // still locked.
            try { Directory.Delete(resources, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    private static Stream Resource(string name)
    {
        return Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
    }

    private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
    {
        var name = new AssemblyName(args.Name).Name;
        // Returning null for any other name leaves resolution of that assembly to the runtime's
        // normal rules.
        if (name != "Microsoft.Web.WebView2.Core" && name != "Microsoft.Web.WebView2.WinForms") return null;
        // A second copy's types would not match the first's.
        foreach (var loaded in AppDomain.CurrentDomain.GetAssemblies()) if (loaded.GetName().Name == name) return loaded;
        // The whole resource is copied into memory and the assembly is loaded from those bytes.
        using (var input = Resource(name + ".dll"))
        using (var output = new MemoryStream())
        {
            input.CopyTo(output);
            return Assembly.Load(output.ToArray());
        }
    }

    /// <summary>
    /// Kept out of line so the WebView2 types are resolved only when Run is compiled, after the
    /// handler at 23 is registered.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Run()
    {
        using (var form = new Form())
        using (var web = new WebView2())
        {
            form.Text = "Creator Hub";
            form.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            form.StartPosition = FormStartPosition.CenterScreen;
            form.ClientSize = new Size(1120, 740);
            form.MinimumSize = new Size(520, 430);

            web.Dock = DockStyle.Fill;
            web.DefaultBackgroundColor = Color.FromArgb(16, 16, 21);
            form.Controls.Add(web);

            form.Shown += async delegate
            {
                try
                {
                    var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CreatorHub", "WebView2");
                    // Browser data goes under local application data, so it persists across
                    // launches, unlike the temporary folder.
                    var environment = await CoreWebView2Environment.CreateAsync(null, data, null);

                    // The form can close during an await, and then the remaining setup is skipped.
                    if (form.IsDisposed) return;

                    await web.EnsureCoreWebView2Async(environment);
                    if (form.IsDisposed) return;

                    // With web messages and host objects disabled, page script has no channel into
                    // this process.
                    web.CoreWebView2.Settings.IsWebMessageEnabled = false;
                    web.CoreWebView2.Settings.AreHostObjectsAllowed = false;
                    web.CoreWebView2.NavigationStarting += delegate(object view, CoreWebView2NavigationStartingEventArgs navigation)
                    {
                        if (IsCreatorHub(navigation.Uri)) return;
                        navigation.Cancel = true;
                        // Script-driven navigations away from the dashboard are cancelled without
                        // opening anything.
                        if (navigation.IsUserInitiated) OpenInBrowser(navigation.Uri);
                    };
                    web.CoreWebView2.NewWindowRequested += delegate(object view, CoreWebView2NewWindowRequestedEventArgs popup)
                    {
                        // Marking the request handled stops WebView2 from opening its own popup
                        // window.
                        popup.Handled = true;
                        if (popup.IsUserInitiated) OpenInBrowser(popup.Uri);
                    };
                    web.Source = Dashboard;
                }
                catch (Exception problem)
                {
                    if (form.IsDisposed) return;
                    MessageBox.Show(form, "Creator Hub needs the Microsoft Edge WebView2 Runtime.\n\n" + problem.Message, "Creator Hub", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    form.Close();
                }
            };

            Application.Run(form);
        }
    }

    private static bool IsCreatorHub(string value)
    {
        Uri target;
        return Uri.TryCreate(value, UriKind.Absolute, out target) && target.GetLeftPart(UriPartial.Authority) == Dashboard.GetLeftPart(UriPartial.Authority);
    }

    private static void OpenInBrowser(string value)
    {
        Uri target;
        // Only absolute HTTPS addresses are handed to the shell, and anything else is dropped
        // without notice.
        if (!Uri.TryCreate(value, UriKind.Absolute, out target) || target.Scheme != Uri.UriSchemeHttps) return;
        // Shell execution opens the address with the system's default handler. A Win32Exception
        // from a failed launch is ignored.
        try { Process.Start(new ProcessStartInfo(target.AbsoluteUri) { UseShellExecute = true }); }
        catch (Win32Exception) { }
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr LoadLibrary(string path);

    [DllImport("kernel32.dll")]
    private static extern bool FreeLibrary(IntPtr module);
}
