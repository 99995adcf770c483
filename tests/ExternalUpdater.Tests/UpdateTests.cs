/*
 * Runs the built ExternalUpdater.exe under mono against a local HttpListener site, passing the
 * site's address in PUBGTOOL_UPDATE_URL. Each test then checks the files the updater leaves
 * behind. A good download replaces PubgTool.exe, keeps the old bytes in a .update-backup file and
 * restarts the new program, whose started.log shows it ran. A failed or invalid download must
 * leave the folder as it was. Each test gets a fresh temp folder, created in the constructor and
 * deleted in Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PubgTool;
using Xunit;

namespace ExternalUpdater.Tests
{
    public class UpdateTests : IDisposable
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// StandIn is the PubgTool.exe built beside the tests, and it is the only payload these
        /// tests expect to pass validation.
        /// </summary>
        static readonly byte[] StandIn = File.ReadAllBytes(Path.Combine(Bin, "PubgTool.exe"));
        /// <summary>
        /// 3000 bytes of 7 mark the target's content before the update, so replacement and backup
        /// can be told apart.
        /// </summary>
        static readonly byte[] Old = Enumerable.Repeat((byte)7, 3000).ToArray();
        /// <summary>
        /// An HTML body of about 2 KB, served as if it were the program and expected to be
        /// rejected.
        /// </summary>
        static readonly byte[] Page = Encoding.UTF8.GetBytes("<html>" + new string(' ', 2000) + "</html>");
        readonly string folder = Path.Combine(Path.GetTempPath(), "updater-tests-" + Guid.NewGuid().ToString("N"));

        public UpdateTests() { Directory.CreateDirectory(folder); }
        /// <summary>
        /// Deletion errors of type IOException are ignored so that cleanup cannot fail a test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(folder, true); } catch (IOException) { } }

        /// <summary>The update site: answers every request for PubgTool.exe from a free loopback port.</summary>
        sealed class Site : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly string Url;
            public int Requests;

            public Site(int status, byte[] body)
            {
                // Binding to port 0 makes the OS pick a free loopback port. The probe is stopped
                // right away so that HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        // The loop ends when Dispose closes the listener and GetContext throws,
                        // which the catch swallows.
                        while (true)
                        {
                            HttpListenerContext context = listener.GetContext();
                            // Only /PubgTool.exe gets the configured status and any other path
                            // gets 404, but the body is written in both cases.
                            context.Response.StatusCode = context.Request.Url.AbsolutePath == "/PubgTool.exe" ? status : 404;
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                            // Interlocked is used because the test thread polls Requests while
                            // this thread updates it.
                            Interlocked.Increment(ref Requests);
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() { listener.Close(); }
        }

        static Process Run(string updater, string argument, Site site)
        {
            // The updater runs under mono with one quoted argument, the target path, or a single
            // space in the blank case.
            var info = new ProcessStartInfo("mono", "\"" + updater + "\" \"" + argument + "\"") { UseShellExecute = false };
            info.EnvironmentVariables["PUBGTOOL_UPDATE_URL"] = site.Url;
            return Process.Start(info);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void UpdateReplacesTheTargetKeepsABackupAndRestartsIt(bool blankArgument)
        {
            string updater = Path.Combine(Bin, "ExternalUpdater.exe"), target = Path.Combine(folder, "PubgTool.exe");
            // In the blank case the updater is copied next to the target and given " ". A pass
            // therefore shows that it falls back to the PubgTool.exe in its own folder.
            if (blankArgument) File.Copy(updater, updater = Path.Combine(folder, "ExternalUpdater.exe"));
            File.WriteAllBytes(target, Old);
            using (var site = new Site(200, StandIn))
            using (Process run = Run(updater, blankArgument ? " " : target, site))
                Assert.True(run.WaitForExit(60000));
            Assert.Equal(StandIn, File.ReadAllBytes(target));
            Assert.Equal(Old, File.ReadAllBytes(target + ".update-backup"));
            string log = Path.Combine(folder, "started.log");
            // The restarted program writes its log on its own, so the test polls up to 100 times
            // at 200 ms, which is about 20 seconds.
            for (int i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(200);
            // The logged version comes from the downloaded file, which shows that the new program
            // is the one that started.
            Assert.Equal("PubgTool 2.0.0 started", File.ReadAllText(log).Trim());
        }

        [Theory, InlineData(404), InlineData(200)]
        public void FailedOrInvalidDownloadLeavesTheTarget(int status)
        {
            string target = Path.Combine(folder, "PubgTool.exe");
            File.WriteAllBytes(target, Old);
            using (var site = new Site(status, Page))
            using (Process run = Run(Path.Combine(Bin, "ExternalUpdater.exe"), target, site))
            {
                // Kill runs in finally because the updater keeps waiting on its dialog.
                try
                {
                    // The test polls up to 300 times at 100 ms for the first request before
                    // asserting that exactly one arrived.
                    for (int i = 0; i < 300 && site.Requests == 0; i++) Thread.Sleep(100);
                    Assert.Equal(1, site.Requests);
                    // The updater stays open on its error dialog until the user closes it.
                    Assert.False(run.WaitForExit(3000));
                    Assert.Equal(Old, File.ReadAllBytes(target));
                    // Only the original file remains, with no backup and no leftover download in
                    // the folder.
                    Assert.Equal(new[] { target }, Directory.GetFiles(folder));
                }
                finally { run.Kill(); }
            }
        }

        [Fact]
        public void ValidateAcceptsOnlyAVersionedPubgToolAssembly()
        {
            string file = Path.Combine(folder, "download.exe");
            // A file that does not exist is also rejected with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => WebsiteUpdatePayload.Validate(file));
            byte[] mz = new byte[2048];
            mz[0] = 0x4D; mz[1] = 0x5A;
            // The rejected cases are a 1000-byte file starting with MZ, the HTML page, a 2048-byte
            // buffer with only an MZ header, and ExternalUpdater.exe, which is an assembly but not
            // the expected one.
            foreach (byte[] content in new[] { mz.Take(1000).ToArray(), Page, mz, File.ReadAllBytes(Path.Combine(Bin, "ExternalUpdater.exe")) })
            {
                File.WriteAllBytes(file, content);
                Assert.Throws<InvalidDataException>(() => WebsiteUpdatePayload.Validate(file));
            }
            File.WriteAllBytes(file, StandIn);
            WebsiteUpdatePayload.Validate(file);
        }

        [Fact]
        public void ReplaceApplicationMovesANewTargetInAndKeepsItOnInvalidDownloads()
        {
            string download = Path.Combine(folder, "download.exe"), target = Path.Combine(folder, "app", "PubgTool.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllBytes(download, StandIn);
            // The target does not exist yet, so this covers a first install into an empty folder.
            Program.ReplaceApplication(download, target);
            Assert.Equal(StandIn, File.ReadAllBytes(target));
            File.WriteAllBytes(download, Page);
            // A bad download throws, leaves the target's bytes as they were, and leaves no backup
            // or temporary file in the target folder.
            Assert.Throws<InvalidDataException>(() => Program.ReplaceApplication(download, target));
            Assert.Equal(StandIn, File.ReadAllBytes(target));
            Assert.Equal(new[] { target }, Directory.GetFiles(Path.GetDirectoryName(target)));
        }
    }
}
