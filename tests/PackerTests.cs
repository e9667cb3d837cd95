using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Mango.Packer.Release.Tests
{
    public class PackerTests
    {
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        static readonly string Today = DateTime.Today.ToString("yyyyMMdd");

        static string MakeSite(bool webConfig)
        {
            var site = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(site, "sub"));
            if (webConfig) File.WriteAllText(Path.Combine(site, "web.config"), "<configuration />");
            File.WriteAllText(Path.Combine(site, "index.html"), "page");
            File.WriteAllText(Path.Combine(site, "sub/a.txt"), "a");
            File.WriteAllText(Path.Combine(site, "secret.pdb"), "s");
            File.WriteAllText(Path.Combine(site, "exclude.txt"), ".pdb\r\n");
            var config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            File.Copy(Path.Combine(Root, "src/bin", config, "net48/Mango.Packer.Release.exe"), Path.Combine(site, "Mango.Packer.Release.exe"));
            return site;
        }

        static string Run(string site)
        {
            var start = new ProcessStartInfo("mono", "Mango.Packer.Release.exe") { WorkingDirectory = site, RedirectStandardOutput = true, RedirectStandardInput = true };
            start.Environment["MONO_IOMAP"] = "all";
            start.Environment["PATH"] = Path.Combine(Root, "stubs") + ":" + start.Environment["PATH"];
            using var process = Process.Start(start);
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        static string[] Release() => Directory.Exists("/AppRelease") ? Directory.GetFileSystemEntries("/AppRelease") : new string[0];

        [Fact]
        public void PacksSiteIntoNextNumberedZip()
        {
            var site = MakeSite(true);
            var before = Release();
            var next = before.Select(Path.GetFileNameWithoutExtension).Where(x => x.StartsWith(Today + "_"))
                .Select(x => int.Parse(x.Substring(9, 2)) + 1).DefaultIfEmpty(0).Max();
            try
            {
                Assert.Contains("\nDone\n", Run(site));
                Assert.Equal(new[] { $"/AppRelease/{Today}_{next:00}.zip" }, Release().Except(before));
                using (var zip = ZipFile.OpenRead($"/AppRelease/{Today}_{next:00}.zip"))
                {
                    var names = zip.Entries.Select(x => x.FullName).ToArray();
                    Assert.Contains("index.html", names);
                    Assert.Contains("sub/a.txt", names);
                    Assert.DoesNotContain("web.config", names);
                    Assert.DoesNotContain("secret.pdb", names);
                    using var reader = new StreamReader(zip.GetEntry("buildversion.txt").Open());
                    Assert.Equal(Today, reader.ReadToEnd());
                }
                Run(site);
                Assert.True(File.Exists($"/AppRelease/{Today}_{next + 1:00}.zip"));
            }
            finally
            {
                foreach (var zip in Release().Except(before)) File.Delete(zip);
                Directory.Delete(site, true);
            }
        }

        [Fact]
        public void WithoutWebConfigPrintsErrorAndMakesNoZip()
        {
            var site = MakeSite(false);
            var before = Release();
            var output = Run(site);
            Directory.Delete(site, true);
            Assert.Contains("Error: Web.config not found.\nExit\n", output);
            Assert.DoesNotContain(Release().Except(before), x => x.EndsWith(".zip"));
            foreach (var staging in Release().Except(before)) Directory.Delete(staging);
        }
    }
}
