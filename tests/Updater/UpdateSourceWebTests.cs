/*
 * Runs UpdateSource_WEB against a loopback HttpListener that serves the bytes in files by request
 * path and answers 404 for anything else. The constructor finds a free port with a throwaway
 * TcpListener and starts the listener and its serving loop. It then points the static BaseDir at a
 * fresh temp directory before creating the source. Tests fill files, call the source and check the
 * returned XML, the files written and the list passed in.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using item.Shared;
using SymeZa;
using Xunit;

namespace item.Tests.Updater
{
    // UpdateSource_WEB (008) against a loopback HttpListener that serves the files below.
    public class UpdateSourceWebTests : IDisposable
    {
        private readonly HttpListener server = new HttpListener();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly UpdateSource_WEB source;
        private readonly string url;

        public UpdateSourceWebTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.Prefixes.Add(url + "/");
            server.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var ctx = await server.GetContextAsync();
                    // The path is looked up without its leading slash, matching the keys in files.
                    if (files.TryGetValue(ctx.Request.Url.AbsolutePath.Substring(1), out var body)) ctx.Response.OutputStream.Write(body);
                    else ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                }
            });
            // The trailing slash lets BaseDir be joined to a relative path by plain concatenation,
            // as the checks below do.
            SymeZaApp.BaseDir = Directory.CreateTempSubdirectory().FullName + "/";
            source = new UpdateSource_WEB(new SymeZaApp(), url);
        }

        public void Dispose() => server.Close();

        [Fact]
        public async Task VersionListIsDownloaded()
        {
            files["versionlist.xml"] = Encoding.UTF8.GetBytes("<VersionList><Version Name=\"SDK\" Type=\"SDK\"><File>SDK/a.dll</File></Version></VersionList>");
            Assert.Equal("SDK/a.dll", (await source.DownloadUpdateInfoAsync()).SelectSingleNode("/VersionList/Version/File").InnerText);
            Assert.Null(await new UpdateSource_WEB(new SymeZaApp(), url + "/missing").DownloadUpdateInfoAsync());
        }

        [Fact]
        public async Task FileIsDeobfuscatedIntoBaseDir()
        {
            byte[] key = { 1, 2, 3, 4, 5, 6, 7 }, data = Encoding.UTF8.GetBytes("new manual");
            files["doc/manual.txt.upd"] = key.Concat(Encryptor.ObfuscateDataStream(data, key)).Concat(new byte[8]).ToArray();
            var list = new List<string> { "doc/manual.txt.upd" };
            Assert.True(await source.DownloadUpdatesAsync(list));
            Assert.Equal(data, File.ReadAllBytes(SymeZaApp.BaseDir + "doc/manual.txt"));
            Assert.Empty(list);
        }

        [Theory]
        [InlineData("../outside.txt.upd")]
        [InlineData("doc/missing.txt.upd")]
        public async Task FailedFileStaysInList(string file)
        {
            files["outside.txt.upd"] = new byte[20]; // served: only the path check stops it
            var list = new List<string> { file };
            Assert.False(await source.DownloadUpdatesAsync(list));
            // On failure, whether from a path leaving BaseDir or from a 404, the entry stays in
            // the list and no file is written.
            Assert.Equal(new[] { file }, list);
            Assert.False(File.Exists(Path.Combine(SymeZaApp.BaseDir, file.Replace(".upd", ""))));
        }
    }
}
