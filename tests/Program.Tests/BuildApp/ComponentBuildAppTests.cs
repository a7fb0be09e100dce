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

        private static string Configuration
        {
#if DEBUG
            get => "Debug";
#else
            get => "Release";
#endif
        }

        private static string Run(params string[] args)
        {
            return RunProgram(Path.Combine(ComponentsTests.Root, "001_ComponentBuildApp", "src", "bin", Configuration, "net10.0"), "ComponentBuildApp", args);
        }

        private static string RunProgram(string folder, string program, params string[] args)
        {
            var start = new ProcessStartInfo(Path.Combine(folder, program)) { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = folder };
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

            using (var archive = ZipFile.OpenRead(Path.Combine(_dist, "test_1.0.0.zip")))
            {
                var names = archive.Entries.Select(e => e.FullName).ToList();
                Assert.Subset(names.ToHashSet(), new HashSet<string> { "test.dll", "test.pdb", "package.json", "deps/HyyArithmetic.dll", "Resources/zh.json" });
            }
            Assert.Matches("SHA256:[0-9A-F]{64}", output);
            Assert.Contains("OutPath: " + Path.Combine(_dist, "test_1.0.0.hyyc"), output);

            output = Run("-n", "nothing", "-z", _dist);
            Assert.EndsWith("Error: Component nothing not exist.", output.Trim());
        }

        [Fact]
        public void RenamedComponentLeavesItsOwnDllOutOfDepsAndAFailedBuildGivesNoZip()
        {
            var components = Path.Combine(ComponentsTests.Root, "001_ComponentBuildApp", "src", "bin", Configuration, "net10.0", "components");
            var name = "copy" + Guid.NewGuid().ToString("N");
            var folder = Path.Combine(components, name);
            Directory.CreateDirectory(Path.Combine(folder, "backend", "Resources"));
            File.WriteAllText(Path.Combine(folder, "package.json"), File.ReadAllText(Path.Combine(components, "test", "package.json")).Replace("\"dev_name\": \"test\"", "\"dev_name\": \"Arithmetic\""));
            foreach (var file in new[] { "test.csproj", "Component.cs", "ComponentConfig.cs", Path.Combine("Resources", "zh.json") })
                File.Copy(Path.Combine(components, "test", "backend", file), Path.Combine(folder, "backend", file));
            try
            {
                var zip = Path.Combine(_dist, "test_1.0.0.zip");
                Assert.Contains("OutPath: " + zip, Run("-n", name, "-z", _dist, "-i", "false"));
                using (var archive = ZipFile.OpenRead(zip))
                {
                    Assert.DoesNotContain("deps/test.dll", archive.Entries.Select(e => e.FullName));
                }

                File.Delete(zip);
                File.WriteAllText(Path.Combine(folder, "backend", "Broken.cs"), "class Broken {");
                var output = Run("-n", name, "-z", _dist, "-i", "false");
                Assert.Contains("Build failed", output);
                Assert.False(File.Exists(zip));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void NonEditorZipOfStringToQrcoderRunsInTheHost()
        {
            var zip = Path.Combine(_dist, "StringToQrcoder_1.0.0.zip");
            Run("-n", "StringToQrcoder", "-z", _dist);
            using (var archive = ZipFile.OpenRead(zip))
            {
                // Packages the SDK ships (IgnoreDeps) stay out of an editor zip; the component's own stay in.
                var names = archive.Entries.Select(e => e.FullName).ToList();
                Assert.Contains("deps/QRCoder.dll", names);
                Assert.DoesNotContain("deps/Newtonsoft.Json.dll", names);
            }

            Assert.Contains("OutPath: " + zip, Run("-n", "StringToQrcoder", "-z", _dist, "-i", "false"));

            var host = Path.Combine(ComponentsTests.Root, "examples", "ComponentHost");
            var output = RunProgram(Path.Combine(host, "bin", Configuration, "net10.0"), "ComponentHost", zip, Path.Combine(host, "StringToQrcoder.config.json"), "hello");
            Assert.Contains("Output: \"data:image/jpeg;base64,", output);
        }
    }
}
