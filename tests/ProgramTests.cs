using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace oneport_hotplug.Tests
{
    // Starts the built program as a user does, on a configuration space image the test makes.
    // The WinIo stand-in is found through LD_LIBRARY_PATH, which the README's test command sets.
    public class ProgramTests : IDisposable
    {
        // Each test's working folder, which holds its image and what the program writes.
        readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(folder, true);

        // An image of buses 0-2 with the given dwords (function address, offset, value) in it.
        string Image(params (uint pfa, int offset, uint value)[] dwords)
        {
            string path = Path.Combine(folder, "image.bin");
            byte[] space = new byte[3 * 256 * 4096];
            foreach (var d in dwords)
            {
                BitConverter.GetBytes(d.value).CopyTo(space, d.pfa * 4096 + d.offset);
            }
            File.WriteAllBytes(path, space);
            return path;
        }

        (int code, string output) Run(string image, string args)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "oneport_hotplug.dll") + " " + args)
            {
                RedirectStandardOutput = true,
                WorkingDirectory = folder,
            };
            start.Environment.Remove("WINIO_CFG_IMAGE");
            if (image != null)
            {
                start.Environment["WINIO_CFG_IMAGE"] = image;
            }
            using var process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        [Fact]
        public void ScanPrintsTheNvmeControllers()
        {
            // NVMe at bus 1 slot 0 (256) and bus 2 slot 1 (520); a SATA controller at bus 0 slot 1.
            string image = Image((256, 8, 0x01080200), (520, 8, 0x01080200), (8, 8, 0x01060100));

            Assert.Equal((0, "256,520"), Run(image, "0 3 2 1"));
        }

        [Fact]
        public void WriteStoresTheValue()
        {
            string image = Image();

            Assert.Equal(0, Run(image, "1 520 16 305419896").code);
            Assert.Equal(305419896u, BitConverter.ToUInt32(File.ReadAllBytes(image), 520 * 4096 + 16));
        }

        [Fact]
        public void ReadPrintsTheRegisterUnsigned()
        {
            string image = Image((520, 16, 0x80000001));

            Assert.Equal((0, "2147483649\n"), Run(image, "2 520 16 0"));
        }

        [Fact]
        public void MissingImageFailsToInitialize()
        {
            Assert.Equal((255, "InitializeWinIo fail\n"), Run(null, "2 520 16 0"));
        }

        [Fact]
        public void WriteOfAValueWiderThan32BitsFails()
        {
            Assert.Equal(255, Run(Image(), "1 520 16 4294967296").code);
        }
    }
}
