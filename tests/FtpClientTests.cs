/*
 * Exercises FtpClient against a pyftpdlib server on loopback, with a fresh server and folder for
 * each test. The tests cover directory listings, directory creation and reading a file's
 * timestamp. Failures come back as return values or status text, never as exceptions.
 */
using System.IO;
using System.Linq;
using RalleLor.Profiler.FTPOS.Helper;
using Xunit;
using static RalleLor.Profiler.FTPOS.Tests.TestSupport;

namespace RalleLor.Profiler.FTPOS.Tests
{
    public class FtpClientTests
    {
        [Fact]
        public void Listings_end_with_an_empty_entry_and_give_one_empty_entry_for_a_missing_folder()
        {
            using var server = new FtpStandIn("user", "secret");
            server.Put("VehicleImage/12/a.jpg", new byte[] { 1 });
            server.Put("VehicleImage/x.jpg", new byte[] { 2 });
            var client = new FtpClient($"ftp://{server.Address}/", "user", "secret");

            // The listing ends with an empty entry; the other names arrive in no fixed order, so
            // they are sorted before comparing.
            var listed = client.directoryListSimple("VehicleImage");
            Assert.Equal("", listed.Last());
            Assert.Equal(new[] { "12", "x.jpg" }, listed.SkipLast(1).OrderBy(name => name));
            // Listing a folder that holds only files gives just the names, with no trailing empty
            // entry.
            Assert.Equal(new[] { "a.jpg" }, client.directoryListFile("VehicleImage/12"));
            // A missing folder gives a single empty entry instead of an error.
            Assert.Equal(new[] { "" }, client.directoryListSimple("Missing"));
        }

        [Fact]
        public void Failed_download_delete_createDirectory_and_upload_report_it_even_with_no_server()
        {
            using var server = new FtpStandIn("user", "secret");
            server.Put("Upload/old.jpg", new byte[] { 1 });
            var client = new FtpClient($"ftp://{server.Address}/", "user", "secret");
            string local = Path.Combine(NewTempFolder(), "missing.jpg");

            // A failed download returns false and leaves no local file behind.
            Assert.False(client.download("Upload/missing.jpg", local));
            Assert.False(File.Exists(local));
            // The server's 550 reply comes back for a missing file, and for a folder that already
            // exists because Put created it; a successful creation returns "".
            Assert.StartsWith("550", client.delete("Upload/missing.jpg"));
            Assert.StartsWith("550", client.createDirectory("/Upload"));
            Assert.Equal("", client.createDirectory("/Upload/12"));
            Assert.True(Directory.Exists(Path.Combine(server.Root, "Upload", "12")));

            // With no server at all there is no response to read the status from.
            var unreachable = new FtpClient($"ftp://127.0.0.1:{FreePort()}/", "user", "secret");
            // Errors without a server reply still return non-empty text, while the listing falls
            // back to one empty entry.
            Assert.NotEqual("", unreachable.upload("Upload/a.jpg", typeof(FtpClientTests).Assembly.Location));
            Assert.NotEqual("", unreachable.delete("Upload/old.jpg"));
            Assert.Equal(new[] { "" }, unreachable.directoryListSimple("Upload"));
        }

        [Fact]
        public void The_timestamp_of_a_remote_file_is_read_from_the_response()
        {
            using var server = new FtpStandIn("user", "secret");
            var written = new System.DateTime(2025, 3, 4, 5, 6, 7, System.DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(server.Put("Upload/a.jpg", new byte[] { 1 }), written);
            var client = new FtpClient($"ftp://{server.Address}/", "user", "secret");

            // The remote modification time comes back as the local-time DateTime.ToString() text,
            // so it is compared in the same format and culture.
            Assert.Equal(written.ToLocalTime().ToString(), client.getFileCreatedDateTime("Upload/a.jpg"));
        }
    }
}
