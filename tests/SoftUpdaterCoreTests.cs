/*
 * Tests the update core: building a version list from a temporary folder, saving and reloading it,
 * fetching it over HTTP from a one-shot local listener, parsing entries and behaviour strings, and
 * the log line format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SoftUpdater.Core;
using Xunit;

namespace Tests
{
    public class SoftUpdaterCoreTests
    {
        /// <summary>
        /// Four files are written, but only a.txt and sub/b.txt are expected in the list; app.pdb
        /// and SoftUpdater2.exe are left out.
        /// </summary>
        private static string MakeFolder()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            // MD5("a") = 0cc175b9...: its first byte is under 0x10.
            File.WriteAllText(Path.Combine(root, "a.txt"), "a");
            File.WriteAllText(Path.Combine(root, "sub", "b.txt"), "b");
            File.WriteAllText(Path.Combine(root, "app.pdb"), "p");
            File.WriteAllText(Path.Combine(root, "sub", "SoftUpdater2.exe"), "s");
            return root;
        }

        private static int FreePort()
        {
            // Binding port zero lets the system choose a free port; it is released before
            // HttpListener claims it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void Build_Save_LoadLocal_GivesTheSameListWithFullMd5()
        {
            var root = MakeFolder();
            var builder = new FileVersionListBuilder();
            int max = 0;
            var got = new List<string>();
            FileVersionList built = null;
            builder.MaxValueGet += n => max = n;
            builder.FileGet += f => got.Add(f);
            builder.BuildOk += l => built = l;

            var list = builder.Build(root);
            list.Save();
            var loaded = builder.LoadLocal(root);

            // MaxValueGet reports all four files found, while FileGet fires only for the two kept.
            Assert.Equal(4, max);
            Assert.Equal(new[] { Path.Combine(root, "a.txt"), Path.Combine(root, "sub", "b.txt") }, got.ToArray());
            Assert.Same(list, built);
            // Entries print as relative folder, name and MD5 joined by bars; the root file's
            // folder is empty, the other starts with the separator, and the full hash keeps its
            // leading zero.
            Assert.Equal(new[] { "|a.txt|0cc175b9c0f1b6a831c399e269772661", Path.DirectorySeparatorChar + "sub|b.txt|92eb5ffee6ae2fec3ad71c777531578f" },
                loaded.List.ConvertAll(f => f.ToString()).ToArray());
            Assert.True(loaded.Equals(list));
            loaded.List[1].Md5 = "0";
            Assert.False(loaded.Equals(list));
            // A trailing separator on the folder still gives paths relative to it.
            Assert.True(builder.Build(root + Path.DirectorySeparatorChar).Equals(builder.Build(root)));
            Directory.Delete(root, true);
        }

        [Fact]
        public async Task LoadServer_ReadsTheListAtTheBehaviourUrl_AndThrowsWhenNothingListens()
        {
            var root = MakeFolder();
            var builder = new FileVersionListBuilder();
            var local = builder.Build(root);
            local.Save();
            var port = FreePort();
            // The fields are server, port, executable, link and update level; the link becomes
            // part of the URL path.
            var behavior = VersionBehavior.CreateVersionBehavior("127.0.0.1|" + port + "|app.exe|link|1");

            using (var http = new HttpListener())
            {
                http.Prefixes.Add("http://127.0.0.1:" + port + "/");
                http.Start();
                // The server answers exactly one request, returning the saved version file only at
                // the expected path and 404 otherwise.
                var serve = Task.Run(() =>
                {
                    var context = http.GetContext();
                    if (context.Request.Url.AbsolutePath.Replace("//", "/") == "/Service/UpdaterRoot/link/FileVersion.txt")
                    {
                        var bytes = File.ReadAllBytes(Path.Combine(root, VersionBehavior.VersionFileName));
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                });
                Assert.True(builder.LoadServer(behavior.Url).Equals(local));
                await serve;
            }

            // With the listener disposed, nothing answers on the port, so LoadServer throws a
            // WebException.
            Assert.ThrowsAny<WebException>(() => builder.LoadServer(behavior.Url));
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Each line must be rejected: a missing MD5 field, parent-folder segments that climb out,
        /// a drive or network root, or a slash inside the file name.
        /// </summary>
        [Theory]
        [InlineData("dir|a.txt")]
        [InlineData("../up|a.txt|m")]
        [InlineData("dir/../..|a.txt|m")]
        [InlineData("C:/dir|a.txt|m")]
        [InlineData("//host/dir|a.txt|m")]
        [InlineData("dir|a/b.txt|m")]
        public void CreateFileVersion_RejectsBadEntries(string line)
        {
            Assert.Null(FileVersion.CreateFileVersion(line));
        }

        [Fact]
        public void CreateFileVersion_ReadsBackslashPathAsSlash()
        {
            Assert.Equal("/sub/dir|a.txt|m", FileVersion.CreateFileVersion("\\sub\\dir|a.txt|m").ToString());
        }

        [Fact]
        public void CreateVersionBehavior_ParsesFieldsWithDefaults()
        {
            // Four fields give null; an empty port defaults to 80 and an empty level to 1.
            Assert.Null(VersionBehavior.CreateVersionBehavior("host|8080|app.exe|link"));

            var behavior = VersionBehavior.CreateVersionBehavior("host||app.exe|link|");
            Assert.Equal(80, behavior.ServerPort);
            Assert.Equal(1, behavior.UpdaterLevel);
            Assert.Equal("http://host:80/Service/UpdaterRoot/link/", behavior.Url);

            Assert.Equal("host|8080|app.exe|link|3", VersionBehavior.CreateVersionBehavior("host|8080|app.exe|link|3").ToString());
        }

        [Fact]
        public void WriteLog_AppendsLineStampedOn24HourClock()
        {
            var message = Guid.NewGuid().ToString();
            var before = DateTime.Now;
            VersionBehavior.WriteLog(message);
            var after = DateTime.Now;

            // The log goes to LogFiles/yyyyMMdd.txt relative to the working directory; the line
            // starts with a 19-character stamp, which parses only if hours use the 24-hour HH
            // form.
            var line = Array.Find(File.ReadAllLines(Path.Combine("LogFiles", before.ToString("yyyyMMdd") + ".txt")), l => l.EndsWith(message));
            var stamp = DateTime.ParseExact(line.Substring(0, 19), "yyyy-MM-dd HH:mm:ss", null);
            // The lower bound is a second early because the stamp drops fractions of a second.
            Assert.InRange(stamp, before.AddSeconds(-1), after);
        }
    }
}
