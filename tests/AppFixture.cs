/*
 * Sets up a controlled run of the whole program, shared by a test class. It writes a fresh log and
 * settings with two cameras, plus an Anydesk config under a temporary XDG_CONFIG_HOME. It compiles
 * a setup.exe that only creates a file named installed, and starts a Python update server whose
 * output lines are collected. Main runs on its own STA background thread. The constructor waits
 * for the form and the first query line, then reads the private updater by reflection. Release and
 * NoRelease write or delete release-1.json in the server's folder. AutoCheck runs one check and
 * waits for its query.
 */
using Microsoft.CSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObdeNix.ALPR.Interface.AutoUpdater;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ObdeNix.ALPR.Interface.Tests
{
    // The program as Program starts it, with an Anydesk id and two cameras (the first answers), and the update server
    public class AppFixture : IDisposable
    {
        /// <summary>
        /// Holds every stdout line of the server. Lines are added on a thread-pool thread, so both
        /// reading and adding lock the list.
        /// </summary>
        private readonly List<string> _serverLines = new List<string>();
        private readonly Process _server;

        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public readonly Thread UiThread;
        public readonly MainForm Form;
        public readonly AutoUpdaterApplication Updater;

        public AppFixture()
        {
            // These relative paths are meant to be the files the app reads beside its executable,
            // so the working directory must be that directory.
            File.Delete("Log.txt");
            Directory.CreateDirectory("Settings");
            File.Delete("Settings/AppSetting.json");
            var cameras = new[] { new { Id = 1, CameraName = "Gate", IpDomain = "127.0.0.1:19178" }, new { Id = 2, CameraName = "Lane", IpDomain = "127.0.0.1:1" } };
            File.WriteAllText("Settings/CameraSetting.json", JsonConvert.SerializeObject(new { Cameras = cameras }));

            Directory.CreateDirectory(Path.Combine(Folder, "Anydesk"));
            File.WriteAllText(Path.Combine(Folder, "Anydesk", "system.conf"), "ad.anynet.id=123-456-789\n");
            // Set before the app starts, so any lookup of XDG_CONFIG_HOME in this process sees the
            // temporary folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);

            var installer = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(Folder, "setup.exe") };
            // The compiled installer only writes an empty file named installed into the folder;
            // tests poll for that file to see that it ran.
            new CSharpCodeProvider().CompileAssemblyFromSource(installer, $"class Setup {{ static void Main() {{ System.IO.File.WriteAllText(@\"{Folder}/installed\", \"\"); }} }}");

            // The script path is relative to the working directory; the folder is the server's
            // only argument.
            _server = Process.Start(new ProcessStartInfo("python3", $"../../../../stubs/update_server.py {Folder}") { UseShellExecute = false, RedirectStandardOutput = true });
            // e.Data is null when the stream closes; that case is stored as an empty line.
            _server.OutputDataReceived += (sender, e) => { lock (_serverLines) { _serverLines.Add(e.Data ?? string.Empty); } };
            _server.BeginOutputReadLine();

            try
            {
                // Invoking the entry point runs Main as at launch. The thread is background and
                // STA, as WinForms requires, so a running message loop will not keep the test
                // process alive.
                UiThread = new Thread(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, null)) { IsBackground = true };
                UiThread.SetApartmentState(ApartmentState.STA);
                UiThread.Start();
                WaitFor(() => Application.OpenForms.Count > 0);
                Form = (MainForm)Application.OpenForms[0];
                // Reads the private _autoUpdater field so tests can call the updater directly.
                Updater = (AutoUpdaterApplication)typeof(MainForm).GetField("_autoUpdater", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
                // Waits until the server has logged a query, so tests start after the startup
                // check reached it.
                WaitFor(() => Lines("query").Count > 0);
            }
            catch
            {
                // xUnit does not dispose a fixture whose constructor throws, so the server is
                // killed here before rethrowing.
                _server.Kill();
                throw;
            }
        }

        public List<JObject> Lines(string kind)
        {
            lock (_serverLines)
            {
                // A line such as "query {...}" with kind "query" yields the JSON after the tag.
                // Substring keeps the leading space, which JObject.Parse skips.
                return _serverLines.Where(line => line.StartsWith(kind + " ")).Select(line => JObject.Parse(line.Substring(kind.Length))).ToList();
            }
        }

        public JObject Saved(string settingFile)
        {
            // The path is relative to the working directory, as in the constructor.
            return JObject.Parse(File.ReadAllText("Settings/" + settingFile));
        }

        public void Release(string version, bool mandatory, int? width = null, int? height = null)
        {
            File.WriteAllText(Path.Combine(Folder, "release-1.json"), JsonConvert.SerializeObject(new { version, installer = "setup.exe", mandatory, mode = 1, width, height }));
        }

        public void NoRelease()
        {
            File.Delete(Path.Combine(Folder, "release-1.json"));
        }

        public void AutoCheck()
        {
            var count = Lines("query").Count;
            // Runs on the test thread with the parameter's default value, not through the form's
            // button.
            Updater.CheckForUpdateProc();
            WaitFor(() => Lines("query").Count > count);
            // Waits a further second so the app can act on the server's answer after the query was
            // logged.
            Thread.Sleep(1000);
        }

        public static void WaitFor(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                // Fails the test once 40 seconds have passed; the condition is polled every 100
                // ms.
                Assert.True(stopwatch.Elapsed.TotalSeconds < 40, "timed out");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // Stops the server; the app's thread is background and ends with the process.
            _server.Kill();
        }
    }
}
