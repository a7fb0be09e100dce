using System.Diagnostics;
using System.IO.Compression;
using Program.Tests.Components;
using Xunit;

namespace Program.Tests.BuildApp
{
    /// <summary>
    /// ComponentBuildApp run as a process on the test component staged beside it by its build.
    /// </summary>
    public class ComponentBuildAppTests : IDisposable
    {
        private readonly string _dist = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(_dist, true);
        }

        private static string Run(params string[] args)
        {
#if DEBUG
            var configuration = "Debug";
#else
            var configuration = "Release";
#endif
            var folder = Path.Combine(ComponentsTests.Root, "001_ComponentBuildApp", "src", "bin", configuration, "net10.0");
            var start = new ProcessStartInfo(Path.Combine(folder, "ComponentBuildApp")) { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = folder };
            foreach (var arg in args) start.ArgumentList.Add(arg);
            using var process = Process.Start(start)!;
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output + error.Result;
        }

        [Fact]
        public void BuildsTheTestComponentIntoItsZip()
        {
            var output = Run("-n", "test", "-z", _dist);

            var zip = Path.Combine(_dist, "test_1.0.0.zip");
            using (var archive = ZipFile.OpenRead(zip))
            {
                var names = archive.Entries.Select(e => e.FullName).ToList();
                Assert.Subset(names.ToHashSet(), new HashSet<string> { "test.dll", "test.pdb", "package.json", "deps/HyyArithmetic.dll", "Resources/zh.json" });
            }
            Assert.Matches("SHA256:[0-9A-F]{64}", output);
            Assert.Contains("OutPath: " + Path.Combine(_dist, "test_1.0.0.hyyc"), output);

            File.Delete(zip);
            output = Run("-n", "test", "-z", _dist, "-i", "false");
            Assert.Contains("OutPath: " + zip, output);
            Assert.True(File.Exists(zip));

            Assert.Contains("Error: Component nothing not exist.", Run("-n", "nothing", "-z", _dist));
        }
    }
}
