/*
 * Runs the launcher's web-service calls and its download against the PatchService program, started
 * once per test class as a separate mono process. The fixture picks a free loopback port and sets
 * PATCH_SERVICE_URL to the service address. Each test adds zips to the service folder through
 * AddPatch, then checks the update answer, the download callback, or that reports reach
 * reports.log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Patch_Launcher;
using Zip = Patch_Launcher.Util.Zip;
using Soap = Patch_Launcher.Util.Soap;
using Patch_Launcher.WebServices;
using Xunit;

namespace PatchLauncher.Tests
{
    // Starts the patch service stand-in on 127.0.0.1 and points the launcher at it.
    public class PatchServiceFixture : IDisposable
    {
        /// <summary>
        /// A unique folder for each fixture, so separate runs don't see each other's zips or
        /// reports.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "patch-service-" + Guid.NewGuid().ToString("N"));
        private readonly Process _service;

        public PatchServiceFixture()
        {
            Directory.CreateDirectory(Folder);
            var prefix = "http://127.0.0.1:" + FreePort() + "/";
            // Both paths are quoted because they may contain spaces.
            _service = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" {2}",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PatchService.exe"), Folder, prefix))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the service prints its first line, so no request is sent before it is
            // listening.
            _service.StandardOutput.ReadLine(); // "Listening on ..."
            // The path under the prefix is served too, because HttpListener accepts any path below
            // a registered prefix.
            Environment.SetEnvironmentVariable("PATCH_SERVICE_URL", prefix + "launcher/PatchService");
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back and then released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATCH_SERVICE_URL", null);
            _service.Kill();
        }
    }

    public class PatchServiceTests : IClassFixture<PatchServiceFixture>
    {
        private readonly PatchServiceFixture _service;

        public PatchServiceTests(PatchServiceFixture service)
        {
            _service = service;
        }

        private byte[] AddPatch(string channel, string version)
        {
            var bytes = InstallTests.MakeZip("Data/" + version + ".xml", new byte[] { 1, 2, 3 }, "RM3/");
            Directory.CreateDirectory(Path.Combine(_service.Folder, channel));
            File.WriteAllBytes(Path.Combine(_service.Folder, channel, version + ".zip"), bytes);
            return bytes;
        }

        [Fact]
        public void UpdateCheckAnswersTheNewestPatchOfTheChannel()
        {
            AddPatch("Beta", "4.2.0.9");
            var newest = AddPatch("Beta", "4.2.0.10");

            var webService = new LatestPatchVersion();
            webService.Request.ReleaseType = "Beta";
            webService.DoRequest();
            Assert.Equal("4.2.0.10", webService.Response.Version);
            Assert.Equal("Beta/4.2.0.10.zip", webService.Response.FileName);
            // FileSize comes back as the zip's byte count, written as a string.
            Assert.Equal(newest.Length.ToString(), webService.Response.FileSize);

            webService.Request.ReleaseType = "No Such Channel";
            webService.DoRequest();
            // An unknown channel still produces an answer rather than a failure, so Response
            // exists with null fields.
            Assert.NotNull(webService.Response);
            Assert.Null(webService.Response.Version);

            var url = Environment.GetEnvironmentVariable("PATCH_SERVICE_URL");
            try
            {
                // Nothing listens on a port that was just freed, so the request fails and Response
                // becomes null. The finally block restores the address for the other tests.
                Environment.SetEnvironmentVariable("PATCH_SERVICE_URL", "http://127.0.0.1:" + PatchServiceFixture.FreePort() + "/");
                webService.DoRequest();
                Assert.Null(webService.Response);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATCH_SERVICE_URL", url);
            }
        }

        /// <summary>
        /// Soap.Download reports its result through a callback. The event holds the test until that
        /// callback runs, for at most 30 seconds, and the progress callback is ignored.
        /// </summary>
        private static Tuple<int, object> Download(string fileName, double fileSize)
        {
            Tuple<int, object> result = null;
            var done = new ManualResetEventSlim();
            Soap.Download(fileName, fileSize, (code, downloadData) => {
                result = Tuple.Create(code, (object)downloadData);
                done.Set();
            }, (percent, speed, transferred, remaining) => { });
            Assert.True(done.Wait(30000));
            return result;
        }

        [Fact]
        public void DownloadHandsOnTheZipOrAnError()
        {
            var bytes = AddPatch("Download", "4.2.0.1");

            // Passes about the zip's base64 length as fileSize, at four characters for every three
            // bytes.
            var result = Download("Download/4.2.0.1.zip", bytes.Length * 4 / 3);
            // Code 0 hands on a MemoryStream that holds exactly the zip's bytes and reads as the
            // two-entry archive.
            Assert.Equal(0, result.Item1);
            var stream = (Stream)result.Item2;
            Assert.Equal(bytes, ((MemoryStream)stream).ToArray());
            Assert.Equal(2, Zip.Open(stream, FileAccess.Read).ReadCentralDir().Count);

            // The file does not exist, so the service answers with a fault, and Download reports
            // code 1.
            result = Download("Download/4.2.0.2.zip", 1000);
            Assert.Equal(1, result.Item1);
            Assert.Equal(Texts.Soap.ErrorWhileDownloadFile, ((dynamic)result.Item2).textHeader);
        }

        [Fact]
        public void ReportsReachTheService()
        {
            // The message contains "<" and "&", so this also checks escaping: the log must show
            // the text exactly as sent.
            new ReportPatchError {
                Request = { Service = "age3f", Message = "if(a < b && c) failed", PatchVersion = "4.2.0.1" }
            }.DoRequest();
            new ReportHackingIncident {
                Request = {
                    Details = "details", EsoName = "Player", FilePath = "Data/protoy.xml", Flag = "File, Forbidden",
                    Guid = "{00000000-0000-0000-0000-000000000001}", IpAddress = "0.0.0.0", MacAddress = "000000000000", PatchVersion = "4.2.0.1"
                }
            }.DoRequest();

            // The service appends to the log before it answers, and DoRequest waits for that
            // answer, so both reports are already written here.
            var log = File.ReadAllText(Path.Combine(_service.Folder, "reports.log"));
            // Field names appear in lower camel case, as LowerCamelCase produces them from the
            // property names.
            foreach (var line in new[] { "reportPatchError", "service: age3f", "message: if(a < b && c) failed", "patchVersion: 4.2.0.1",
                "reportHackingIncident", "details: details", "esoName: Player", "filePath: Data/protoy.xml", "flag: File, Forbidden",
                "guid: {00000000-0000-0000-0000-000000000001}", "ipAddress: 0.0.0.0", "macAddress: 000000000000" })
                Assert.Contains(line, log);
        }
    }
}
