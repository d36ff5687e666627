/*
 * The launch report and the record upload: Title against the real report server (stubs/ReportServer,
 * started as a process on port 8888, where Title posts in the editor), and Title's shown-once rule.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Game;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs Title against a live report server process and also against replies passed straight
    /// into its non-public receive handler. StartServer launches the server with dotnet run, blocks
    /// until its output says it is listening, and returns a disposable that kills it, so the server
    /// test keeps all its checks inside a using block. Before each Title start NewLaunch clears the
    /// static entry flag, and the shown-once test turns Runtime.IsEditor off for its checks and on
    /// again at the end.
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// Path of the notification popup's title text in the shown scene.
        /// </summary>
        private const string POPUP = "Canvas/Notification(Clone)/Title";

        [Fact]
        public void TitleShowsTheServersNotificationAndUploadsARecord()
        {
            // A unique temp folder keeps this run's server files apart from others.
            var dir = Path.Combine(Path.GetTempPath(), "report-tests-" + Guid.NewGuid().ToString("N"));
            var notification = Path.Combine(dir, "notification.json");
            Directory.CreateDirectory(dir);
            File.WriteAllText(notification, "{\"Id\":\"1\",\"Title\":\"开服\",\"Content\":\"第一条\"}");
            // The server writes entries.jsonl and records.jsonl under dir/data, which the checks
            // below read.
            using (var server = StartServer(notification, Path.Combine(dir, "data")))
            {
                NewLaunch();
                // Opens Title, which posts the launch entry, and keeps the data folder for the
                // second launch.
                var data = Play.Start();
                Assert.Contains(POPUP + " \"开服\"", Play.Run("show"));
                Assert.Contains("\"EntryTime\":", File.ReadAllText(Path.Combine(dir, "data", "entries.jsonl")));

                // An index line and a three-byte save in slot 0 give the upload something to send;
                // bytes 1, 2, 3 are AQID in Base64, as the record must show.
                File.WriteAllText(GameData.GetSaveIndexFilePath(0), "1. 记录");
                File.WriteAllBytes(GameData.GetSaveFilePath(0), new byte[] { 1, 2, 3 });
                Play.Run("click Canvas/palBack/Functions/ReportRecord", "click Canvas/palSave(Clone)/save0", "wait 10");
                var records = File.ReadAllText(Path.Combine(dir, "data", "records.jsonl"));
                Assert.Contains("\"Title\":\"1. 记录\"", records);
                Assert.Contains("\"ContentBase64\":\"AQID\"", records);

                // A changed notification reaches the next launch.
                File.WriteAllText(notification, "{\"Id\":\"2\",\"Title\":\"新公告\",\"Content\":\"第二条\"}");
                // The flag is cleared and Title restarted on the same data folder, so only the
                // server's reply differs.
                NewLaunch();
                Player.Program.Start(true, data);
                Assert.Contains(POPUP + " \"新公告\"", Play.Run("show"));
            }
        }

        [Fact]
        public void OutsideTheEditorTheSameReplyIsShownOnce()
        {
            // With the server down, Title still starts.
            NewLaunch();
            Play.Start();
            Assert.Contains("Canvas/palBack/Functions/NewGame [button]", Play.Run("show"));

            // Outside the editor the shown-once rule applies; the flag is set back at the end of
            // the test.
            Runtime.IsEditor = false;
            // Title is the Canvas component, and its reply handler is called directly with
            // hand-made JSON.
            var title = Player.Program.FindPath("Canvas").GetComponent<Title>();
            var receive = typeof(Title).GetMethod("_receiveEntryResult", BindingFlags.NonPublic | BindingFlags.Instance);
            // Feeds one reply and returns how many popup titles the shown scene then holds.
            Func<string, int> popupsAfter = reply =>
            {
                receive.Invoke(title, new object[] { reply });
                return Regex.Matches(Play.Run("show"), Regex.Escape(POPUP)).Count;
            };
            var first = popupsAfter("{\"NotificationId\":\"1\",\"NotificationTitle\":\"A\",\"NotificationContent\":\"a\"}");
            // The same NotificationId again must add no popup, and a new id must add exactly one.
            Assert.Equal(first, popupsAfter("{\"NotificationId\":\"1\",\"NotificationTitle\":\"A\",\"NotificationContent\":\"a\"}"));
            Assert.Equal(first + 1, popupsAfter("{\"NotificationId\":\"2\",\"NotificationTitle\":\"B\",\"NotificationContent\":\"b\"}"));
            Runtime.IsEditor = true;
        }

        /// <summary>Clears the session's entry flag (GameInstance is internal), so that the next Title reports again.</summary>
        private static void NewLaunch()
        {
            typeof(Title).Assembly.GetType("Game.GameInstance").GetField("FirstEntry").SetValue(null, false);
        }

        /// <summary>Starts the built report server on port 8888 and waits until it listens; disposing stops it.</summary>
        private static Server StartServer(string notification, string data, [CallerFilePath] string source = "")
        {
            // CallerFilePath gives this source file's path at compile time; two folders up, then
            // stubs/ReportServer, is the server project.
            var project = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(source)), "stubs", "ReportServer");
            // --no-build needs the server built beforehand; output is redirected so the listening
            // line can be read.
            var info = new ProcessStartInfo("dotnet", $"run --no-build --project \"{project}\" -- --port 8888 --data \"{data}\" --notification \"{notification}\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            var listening = new ManualResetEventSlim();
            var process = new Process { StartInfo = info, EnableRaisingEvents = true };
            // Either the listening line or the process exiting releases the wait, so a crash does
            // not block for the full minute; HasExited then tells the two apart.
            process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("Now listening")) listening.Set(); };
            process.Exited += (s, e) => listening.Set();
            process.Start();
            // Both streams are read asynchronously so a full pipe cannot stall the server.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            var server = new Server(process);
            // Waits up to 60 seconds; on failure the process is stopped before Assert.Fail throws.
            if (!listening.Wait(TimeSpan.FromSeconds(60)) || process.HasExited)
            {
                server.Dispose();
                Assert.Fail("report server did not start (port 8888 in use?)");
            }
            return server;
        }

        private sealed class Server : IDisposable
        {
            private readonly Process _process;

            public Server(Process process) { _process = process; }

            public void Dispose()
            {
                // Kill(true) ends the whole process tree, since dotnet run starts the server as a
                // child, and WaitForExit holds Dispose until it is gone.
                if (!_process.HasExited) _process.Kill(true);
                _process.WaitForExit();
            }
        }
    }
}
