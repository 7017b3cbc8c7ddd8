/*
 * Runs the built service as a child process, with its settings on the command line and pyftpdlib
 * servers standing in for devices. Each test starts the service, waits until the device's files
 * are gone, and kills the process even on timeout. It then compares bytes at the destination and
 * checks what was logged. In server mode the lanes come from the database table; in lane mode one
 * device and an upload server come from the settings.
 */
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
            // Random contents make the byte-for-byte comparison prove that each whole file was
            // copied.
            byte[] car = RandomBytes(300000), bus = RandomBytes(1000);
            string carOnDevice = device.Put("Belroto/Profiler/VehicleImage/Car/c1.jpg", car);
            string busOnDevice = device.Put("Belroto/Profiler/VehicleImage/Bus/b1.jpg", bus);

            // Leaves exactly three lanes: 7 is active with the device address, 8 is active with an
            // empty address, and 9 is inactive with an address.
            Execute("DELETE FROM mlaneconfigurationdtl");
            const string insert = "INSERT INTO mlaneconfigurationdtl (LaneConfigDtlID, TollLaneID, Description, DefaultValue1, Active) VALUES (140, @lane, 'test', @address, @active)";
            Execute(insert, ("@lane", "7"), ("@address", device.Address), ("@active", 1));
            Execute(insert, ("@lane", "8"), ("@address", ""), ("@active", 1));
            Execute(insert, ("@lane", "9"), ("@address", device.Address), ("@active", 0));

            string drive = NewTempFolder() + "/";
            // Server mode places files under Drive, UploadPath and "Profiler", then by vehicle
            // folder and lane id.
            string profiler = drive + "Upload/Profiler/";
            int service = StartService("--IsServer=1", "--Drive=" + drive, "--UploadPath=Upload");
            try
            {
                // Deletion from the device is the only sign of completion the test can watch from
                // outside.
                WaitUntil(() => !File.Exists(carOnDevice) && !File.Exists(busOnDevice), "the device's files to be moved");
            }
            finally
            {
                StopService(service);
            }

            Assert.Equal(car, File.ReadAllBytes(profiler + "Car/7/c1.jpg"));
            Assert.Equal(bus, File.ReadAllBytes(profiler + "Bus/7/b1.jpg"));
            // Neither the lane without an address nor the inactive lane gets a folder.
            Assert.False(Directory.Exists(profiler + "Car/8"));
            Assert.False(Directory.Exists(profiler + "Car/9"));
            string log = ReadLogs(drive);
            // The log shows that the lane address was read from the database and that the
            // connection to it succeeded.
            Assert.Contains("Profiler Get Lane..." + device.Address + ", Status=Success", log);
            Assert.Contains("Profiler Lane Connected:" + device.Address + ", Status=Success", log);
        }
        [Fact]
        public void LaneMode_uploads_each_file_under_its_LaneId_folder_and_deletes_it_on_the_device_only_once_uploaded()
        {
            using var device = new FtpStandIn("device", "devpass");
            using var upload = new FtpStandIn("uploader", "uppass");
            byte[] a = RandomBytes(250000), b = RandomBytes(10), c = RandomBytes(1000), dotted = RandomBytes(5);
            string aOnDevice = device.Put("Tollxpert/Profiler/VehicleImage/12/a.jpg", a);
            string bOnDevice = device.Put("Tollxpert/Profiler/VehicleImage/12/b.jpg", b);
            string cOnDevice = device.Put("Tollxpert/Profiler/VehicleImage/13/c.jpg", c);
            string dottedOnDevice = device.Put("Tollxpert/Profiler/VehicleImage/x.jpg", dotted);
            // Uploads land under UploadPath/Profiler, then the device's numbered folder, then
            // LaneId 5.
            string uploaded = upload.Root + "/Upload/Profiler/";
            // The upload server refuses d.jpg, because a folder holds its name there.
            string refusedOnDevice = device.Put("Tollxpert/Profiler/VehicleImage/12/d.jpg", b);
            // A folder at d.jpg's upload path makes every upload of d.jpg fail.
            Directory.CreateDirectory(uploaded + "12/5/d.jpg");

            string drive = NewTempFolder() + "/";
            int service = StartService("--IsServer=0", "--Drive=" + drive, "--LaneId=5", "--TransferTime=1", "--UploadPath=Upload",
                "--DownSERVER=" + device.Address, "--DownFTPUID=device", "--DownFTPPWD=devpass",
                "--SERVER=" + upload.Address, "--FTPUID=uploader", "--FTPPWD=uppass");
            try
            {
                // The device's files are deleted only after their upload succeeds, so this waits
                // for a, b and c but not d.
                WaitUntil(() => !File.Exists(aOnDevice) && !File.Exists(bOnDevice) && !File.Exists(cOnDevice), "the device's files to be moved");
                string refusedTry = "DownloadFile==" + drive + "TollXpert/Profiler/12/d.jpg--";
                // Splitting on the download entry gives more than two parts only when it was
                // logged at least twice, which shows d.jpg was tried again.
                WaitUntil(() => ReadLogs(drive).Split(refusedTry).Length > 2, "the refused file to be tried again");
            }
            finally
            {
                StopService(service);
            }

            Assert.Equal(a, File.ReadAllBytes(uploaded + "12/5/a.jpg"));
            Assert.Equal(b, File.ReadAllBytes(uploaded + "12/5/b.jpg"));
            Assert.Equal(c, File.ReadAllBytes(uploaded + "13/5/c.jpg"));
            // Each moved file is also kept under Drive/TollXpert/Profiler and its numbered folder.
            Assert.Equal(a, File.ReadAllBytes(drive + "TollXpert/Profiler/12/a.jpg"));
            Assert.Equal(c, File.ReadAllBytes(drive + "TollXpert/Profiler/13/c.jpg"));
            // A file directly in VehicleImage, outside any numbered folder, is never touched.
            Assert.Equal(dotted, File.ReadAllBytes(dottedOnDevice));
            // The refused file stays on the device, because it was never uploaded.
            Assert.Equal(b, File.ReadAllBytes(refusedOnDevice));
        }
    }
}
