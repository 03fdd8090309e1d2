using System;
using System.IO;
using System.Text;
using Jalbevio.Development.dfuLib;
using Xunit;

namespace Jalbevio.Tests
{
    /// <summary>dfuWrapper against the DFU stand-in: one device in DFU mode with 256 KiB of flash.</summary>
    public class DfuLibTests : IDisposable
    {
        const string Device = @"\\?\usb#vid_0483&pid_df11#00000000001a#{bb35127a-9075-42bc-819d-5402d879f678}";
        /// <summary>
        /// A random name under the temp folder keeps the files of different tests apart.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        readonly dfuWrapper dfu = new dfuWrapper();

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>A DfuSe file of one target with one element of random data, as DfuSe tools write it.</summary>
        string MakeDfu(ushort bcd, int length)
        {
            var data = new byte[length];
            new Random().NextBytes(data);
            var name = new byte[255];
            Encoding.ASCII.GetBytes("E4 firmware").CopyTo(name, 0);
            var file = new MemoryStream();
            var w = new BinaryWriter(file);
            // The 11-byte prefix holds the signature, version byte, total file size and target
            // count. The size 11 + 274 + 8 + length + 16 counts every byte written below; for 5000
            // data bytes it is 5309.
            w.Write(Encoding.ASCII.GetBytes("DfuSe"));
            w.Write((byte)1);
            w.Write(11 + 274 + 8 + length + 16);
            w.Write((byte)1);
            // The 274-byte target prefix is 6 + 1 + 4 + 255 + 4 + 4 bytes: signature, alternate
            // setting, named flag, the padded name, the target size (element header plus data) and
            // the element count.
            w.Write(Encoding.ASCII.GetBytes("Target"));
            w.Write((byte)0);
            w.Write(1);
            w.Write(name);
            w.Write(8 + length);
            w.Write(1);
            // The element header is 8 bytes: start address and data size, followed by the data.
            w.Write(0x08003000);
            w.Write(length);
            w.Write(data);
            // The 16-byte suffix holds the device version from bcd, the product and vendor ids
            // that also appear in Device, the DFU version, the "UFD" signature, the suffix length
            // and then the CRC.
            w.Write(bcd);
            w.Write((ushort)0xDF11);
            w.Write((ushort)0x0483);
            w.Write((ushort)0x011A);
            w.Write(Encoding.ASCII.GetBytes("UFD"));
            w.Write((byte)16);
            // This is a reflected CRC-32 with polynomial 0xEDB88320 over every byte written so
            // far, with no final inversion. 0u - (crc & 1) is all ones when the low bit is set and
            // zero otherwise, so it decides whether the polynomial is XORed in.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in file.ToArray())
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
            }
            w.Write(crc);
            // Every call writes the same file name, so a later MakeDfu in the same test replaces
            // the earlier file.
            string path = Path.Combine(dir, "E4UPGRADE.dfu");
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        E4Device Upgrade(string file)
        {
            var dev = new E4Device { DfuUsbPath = Device };
            dfu.Upgrade(dev, file);
            Assert.Equal(ErrorStatus.NO_ERROR, dev.ErrorStatus);
            return dev;
        }

        [Fact]
        public void UpgradeWritesWhatVerifyFinds()
        {
            string file = MakeDfu(0x0203, 5000);
            Upgrade(file);
            Assert.True(dfu.Verify(Device, file));
        }

        [Fact]
        public void UploadWritesAFileThatReadsBack()
        {
            Upgrade(MakeDfu(0x0203, 5000));
            string upload = dir + "\\E4UPGRADE_1.2.3.dfu";
            dfu.Upload(Device, upload);
            Assert.Equal(282, dfu.GetImageVersion(upload));
            Assert.True(dfu.Verify(Device, upload));
            // After the erase the device no longer holds what was uploaded, so verifying the same
            // file must fail.
            dfu.Erase(Device, IntPtr.Zero);
            Assert.False(dfu.Verify(Device, upload));
        }

        [Fact]
        public void ADeviceTooSmallForTheImageIsNotUpgraded()
        {
            Environment.SetEnvironmentVariable("STDFU_STUB_FLASH_SIZE", "16384");
            try
            {
                var dev = new E4Device { DfuUsbPath = Device };
                dfu.Upgrade(dev, MakeDfu(0x0203, 4096));
                Assert.Equal(ErrorStatus.FLASH_SIZE_MISMATCH, dev.ErrorStatus);
                Assert.Equal(DFUOPS.RETURN, dev.DfuOperation);
                Assert.Equal(16384u, dev.DeviceMemorySize);
            }
            finally
            {
                Environment.SetEnvironmentVariable("STDFU_STUB_FLASH_SIZE", null);
            }
        }
    }
}
