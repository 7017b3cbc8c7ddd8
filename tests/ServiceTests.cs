using System.IO;
using Xunit;
using static RalleLor.Profiler.FTPOS.Tests.TestSupport;

namespace RalleLor.Profiler.FTPOS.Tests
{
    /// <summary>The built service run as a child process against pyftpdlib stand-ins.</summary>
    public class ServiceTests
    {
        [Fact]
        public void ServerMode_moves_each_active_lanes_files_under_Drive_and_UploadPath()
        {
            // FTPConnection logs in to every profiler as admin/admin.
            using var device = new FtpStandIn("admin", "admin");
            byte[] car = RandomBytes(300000), bus = RandomBytes(1000);
            string carOnDevice = device.Put("Belroto/Profiler/VehicleImage/Car/c1.jpg", car);
            string busOnDevice = device.Put("Belroto/Profiler/VehicleImage/Bus/b1.jpg", bus);

            Execute("DELETE FROM mlaneconfigurationdtl");
            const string insert = "INSERT INTO mlaneconfigurationdtl (LaneConfigDtlID, TollLaneID, Description, DefaultValue1, Active) VALUES (140, @lane, 'test', @address, @active)";
            Execute(insert, ("@lane", "7"), ("@address", device.Address), ("@active", 1));
            Execute(insert, ("@lane", "8"), ("@address", ""), ("@active", 1));
            Execute(insert, ("@lane", "9"), ("@address", device.Address), ("@active", 0));

            string drive = NewTempFolder() + "/";
            string profiler = drive + "Upload/Profiler/";
            int service = StartService("--IsServer=1", "--Drive=" + drive, "--UploadPath=Upload");
            try
            {
                WaitUntil(() => !File.Exists(carOnDevice) && !File.Exists(busOnDevice), "the device's files to be moved");
            }
            finally
            {
                StopService(service);
            }

            Assert.Equal(car, File.ReadAllBytes(profiler + "Car/7/c1.jpg"));
            Assert.Equal(bus, File.ReadAllBytes(profiler + "Bus/7/b1.jpg"));
            Assert.False(Directory.Exists(profiler + "Car/8"));
            Assert.False(Directory.Exists(profiler + "Car/9"));
            string log = ReadLogs(drive);
            Assert.Contains("Profiler Get Lane..." + device.Address + ", Status=Success", log);
            Assert.Contains("Profiler Lane Connected:" + device.Address + ", Status=Success", log);
        }
    }
}
