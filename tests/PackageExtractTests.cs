using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using EasySetup.Core.PackageControl;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 014's SevenZipService as the WLAN wizard's package extraction calls it: the self-extracting exe
    /// is split by ExtractPEFile, and its largest part, the appended zip, is extracted by ExtraZipFile.
    /// </summary>
    public class PackageExtractTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temp directory, so parallel runs never share output;
        /// Dispose removes it together with everything extracted into it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "h6-extract-" + Guid.NewGuid().ToString("N"));

        public PackageExtractTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public async Task SelfExtractingExeGivesItsZipAndTheZipItsFiles()
        {
            // Random bytes barely compress, so the zip stays near 300 kB and outweighs the PE
            // image in front of it, which is what lets it be picked as the largest part; the fixed
            // seed keeps runs identical.
            var payload = new byte[300000];
            new Random(6).NextBytes(payload);
            var zip = Path.Combine(dir, "payload.zip");
            using (var archive = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
            using (var entry = archive.CreateEntry("Wizard/WlanWizard.exe").Open())
            {
                entry.Write(payload, 0, payload.Length);
            }
            var exe = Path.Combine(dir, "package.exe");
            // A real PE image followed by the zip; the split must hand back the zip byte for byte.
            File.WriteAllBytes(exe, Concat(File.ReadAllBytes(typeof(VendorWebServer.WebServer).Assembly.Location), File.ReadAllBytes(zip)));
            var work = Path.Combine(dir, "work");
            Directory.CreateDirectory(work);
            var service = new SevenZipService();

            var pe = await service.ExtractPEFile(exe, work);
            Assert.True(pe.Succeed, pe.Ex?.ToString());
            Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(pe.Path));

            var unzipped = await service.ExtraZipFile(pe.Path, work);
            Assert.True(unzipped.Succeed);
            Assert.Equal(payload, File.ReadAllBytes(Path.Combine(work, "Wizard", "WlanWizard.exe")));
        }

        [Fact]
        public async Task NotAnExeOrNoZipFails()
        {
            var text = Path.Combine(dir, "package.exe");
            File.WriteAllText(text, "not an executable");
            var service = new SevenZipService();

            var pe = await service.ExtractPEFile(text, dir);
            Assert.False(pe.Succeed);
            Assert.NotNull(pe.Ex);
            // A missing zip is reported through Succeed, not thrown.
            Assert.False((await service.ExtraZipFile(Path.Combine(dir, "missing.zip"), dir)).Succeed);
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            var all = new byte[a.Length + b.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            return all;
        }
    }
}
