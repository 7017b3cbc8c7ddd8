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

            var listed = client.directoryListSimple("VehicleImage");
            Assert.Equal("", listed.Last());
            Assert.Equal(new[] { "12", "x.jpg" }, listed.SkipLast(1).OrderBy(name => name));
            Assert.Equal(new[] { "a.jpg" }, client.directoryListFile("VehicleImage/12"));
            Assert.Equal(new[] { "" }, client.directoryListSimple("Missing"));
        }

        [Fact]
        public void Failed_download_delete_and_createDirectory_report_it()
        {
            using var server = new FtpStandIn("user", "secret");
            server.Put("Upload/old.jpg", new byte[] { 1 });
            var client = new FtpClient($"ftp://{server.Address}/", "user", "secret");
            string local = Path.Combine(NewTempFolder(), "missing.jpg");

            Assert.False(client.download("Upload/missing.jpg", local));
            Assert.False(File.Exists(local));
            Assert.StartsWith("550", client.delete("Upload/missing.jpg"));
            Assert.StartsWith("550", client.createDirectory("/Upload"));
            Assert.Equal("", client.createDirectory("/Upload/12"));
            Assert.True(Directory.Exists(Path.Combine(server.Root, "Upload", "12")));
        }
    }
}
