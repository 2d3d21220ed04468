/*
 * Covers small shared utilities, one per test: the logger's console and file output, cron minute
 * matching, the machine fingerprint and hash helper, HTTP request parsing and coordinate
 * conversion. The logger is process-wide and may already have been initialized elsewhere.
 */
using item.Shared;
using item.Shared.CronNET;
using item.Shared.Logger;
using Xunit;

namespace item.Tests.Shared
{
    public class SharedJobTests
    {
        [Fact]
        public void LogWritesToConsoleAndRollingFile()
        {
            // As ControllerCore starts it: only when nobody has yet.
            if (!Log.IsInitialized)
                Log.Initialize();
            string message = "log test " + Guid.NewGuid();
            var console = new StringWriter();
            TextWriter stdout = Console.Out;
            // Console output is redirected only around the call and restored in finally, so later
            // output is not captured.
            Console.SetOut(console);
            try { Log.Info(message); } finally { Console.SetOut(stdout); }
            Assert.Contains(message, console.ToString());
            // ReadWrite sharing lets the file open while the logger may still hold it for writing.
            using var file = new FileStream(Path.Combine(AppContext.BaseDirectory, "logs", "app.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            Assert.Contains(message, new StreamReader(file).ReadToEnd());
        }

        [Fact]
        public async Task CronJobRunsOncePerMatchingMinute()
        {
            int runs = 0;
            var job = new CronJob(j => { runs++; return Task.CompletedTask; }, "job", null, "*/5 * * * *");
            await job.ExecuteAsync(new DateTime(2024, 1, 1, 10, 4, 0), default);
            await job.ExecuteAsync(new DateTime(2024, 1, 1, 10, 5, 0), default);
            await job.ExecuteAsync(new DateTime(2024, 1, 1, 10, 5, 30), default);
            Assert.Equal(1, runs);
            await job.ExecuteAsync(new DateTime(2024, 1, 1, 10, 10, 0), default);
            Assert.Equal(2, runs);
        }

        [Fact]
        public void FingerprintAndShaHash()
        {
            Assert.Matches("^([0-9A-F]{4}-){7}[0-9A-F]{4}$", MachineIdentity.GetFingerprint());
            Assert.NotEqual("0000-0000-0000-0000-0000-0000-0000-0000", MachineIdentity.GetFingerprint());
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", ShaHash.Get("abc"));
            // Get returns lowercase hex, while Verify accepts the same digest in uppercase.
            Assert.True(ShaHash.Verify("abc", "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD"));
        }

        [Theory]
        [InlineData("POST /set HTTP/1.1\r\nContent-Length: 3\r\n\r\nabc", 1)]
        [InlineData("GET /status HTTP/1.1\r\nHost: x", 0)]
        [InlineData("POST /set HTTP/1.1\r\nContent-Length: 10\r\n\r\nabc", 0)]
        [InlineData("POST /set HTTP/1.1\r\nContent-Length: 3", 0)]
        [InlineData("PUT /set HTTP/1.1\r\n\r\nabc", -1)]
        [InlineData("GET /a b HTTP/1.1\r\n\r\n", -1)]
        public void HttpRequestParse(string buffer, int expected)
        {
            // Parse returns 1 for a complete request. It returns 0 while headers are unterminated
            // or the body is shorter than Content-Length, and -1 for a request it rejects, such as
            // PUT or a path with a space.
            Assert.Equal(expected, HttpStructure.Parse(buffer, out HttpStructure request));
            if (expected == 1)
                Assert.Equal(buffer.StartsWith("POST") ? "abc" : "", request.Body);
        }

        [Fact]
        public void CoordinatesParseAndFormat()
        {
            // Degrees come before two-digit minutes: 5130.500 N is 51 + 30.5 / 60 = 51.508333, and
            // W turns the value negative.
            Assert.Equal(51.508333, Coordinates.ParseLatitude("5130.500 N"), 4);
            Assert.Equal(-7.508333, Coordinates.ParseLongitude("00730.500 W"), 4);
            Assert.Equal(12.568717, Coordinates.ParseLongitude("1234.123 E"), 4);
            Assert.Equal(12.568667, Coordinates.ParseLongitude("1234.12 E"), 4);
            Assert.Equal(12.568717, Coordinates.ParseLongitude("1234.1234 E"), 4);
            Assert.Equal("51°30.500 N", Coordinates.ConvertLatitudeToString_DecimalMinutes(51.508333));
            // The first argument is the longitude, yet the pair's key holds the latitude. 0.508333
            // degrees is 30.5 minutes, printed as 30'30.
            Assert.Equal(new KeyValuePair<string, string>("51°30'30 N", "007°30'30 W"), Coordinates.OutputCoordinateAsString_DegreeMinutesSeconds(-7.508333, 51.508333));
        }
    }
}
