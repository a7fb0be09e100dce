/*
 * Runs two plug-in components as a host would: a QR code writer and a component that combines two
 * numbers. Each gets a fresh run manager, the zh.json from its own plug-in folder, a JSON config
 * and an input, and is then executed. Console output goes to a StringWriter so the tests can check
 * the messages the components log. Dispose restores the console and deletes the temporary folder.
 */
using ElviTor.Common;
using ElviTor.Component.IComponents;
using ElviTor.Libs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.Components
{
    /// <summary>
    /// The two plug-ins, run the way a host runs them, with their own Resources/zh.json.
    /// </summary>
    public class ComponentsTests : IDisposable
    {
        private readonly string _temp = Directory.CreateTempSubdirectory().FullName;
        private readonly StringWriter _log = new StringWriter();
        private readonly TextWriter _console = Console.Out;

        public ComponentsTests()
        {
            Console.SetOut(_log);
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            Directory.Delete(_temp, true);
        }

        /// <summary>
        /// The checkout holding this file: above the test binaries, else above this source file.
        /// </summary>
        internal static string Root => FindRoot(AppContext.BaseDirectory) ?? FindRoot(SourceFolder());

        /// <summary>
        /// CallerFilePath fills path at compile time with this source file's path.
        /// </summary>
        private static string SourceFolder([System.Runtime.CompilerServices.CallerFilePath] string path = "") => Path.GetDirectoryName(path);

        /// <summary>
        /// Walks up parent folders until one holds Program.sln; it returns null at the file-system
        /// root, and Root then tries the source path instead.
        /// </summary>
        private static string FindRoot(string folder)
        {
            for (var dir = new DirectoryInfo(folder); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "Program.sln"))) return dir.FullName;
            return null;
        }

        private static T Host<T>(string folder, string config, object input) where T : BaseComponent, new()
        {
            var component = new T { BaseManager = new BaseComponentRunManager { Logger = new ComponentLogger() } };
            // The messages come from the plug-in's own resource file, so the asserts below compare
            // the log against the same strings.
            component.Languages.ToLoadLanguage("zh", File.ReadAllText(Path.Combine(Root, folder, "src", "Resources", "zh.json")));
            component.componentConfig = JToken.Parse(config);
            component.inputDatas = input;
            return component;
        }

        [Fact]
        public void StringToQrcoderWritesTheJpegItReturns()
        {
            var file = Path.Combine(_temp, "qr.jpg");
            // The input is empty, so the QR content comes from the config.
            var config = new JObject { ["content"] = new JObject { ["value"] = "from config" }, ["filePath"] = new JObject { ["value"] = file } }.ToString();
            var component = Host<StringToQrcoder.Component>("003_StringToQrcoder", config, "");
            component.Execute();

            var output = (string)component.outputDatas;
            Assert.StartsWith("data:image/jpeg;base64,", output);
            var bytes = Convert.FromBase64String(output.Substring("data:image/jpeg;base64,".Length));
            // Every JPEG file opens with FF D8 FF; the returned data URI and the written file must
            // hold the same bytes.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, bytes.Take(3));
            Assert.Equal(bytes, File.ReadAllBytes(file));
            Assert.Contains(component.Resources["success"], _log.ToString());

            // An empty filePath makes the run log the "error" resource and output an empty string.
            var failing = Host<StringToQrcoder.Component>("003_StringToQrcoder", "{\"filePath\":{\"value\":\"\"}}", "text");
            failing.Execute();
            Assert.Equal("", failing.outputDatas);
            Assert.Contains(failing.Resources["error"], _log.ToString());
        }

        [Theory]
        [InlineData(1, 7.5)]
        [InlineData(2, 2.5)]
        [InlineData(3, 12.5)]
        [InlineData(4, 2.0)]
        [InlineData(5, 0.0)]
        public void TestComponentComputesWithAFlowVariable(int type, double expected)
        {
            // In the interpolated string, doubled braces are literal, so numA becomes the template
            // {{a}} and numB the expression 1 + 1.5 = 2.5.
            var component = Host<test.Component>("004_test", $"{{\"numA\":{{\"value\":\"{{{{a}}}}\"}},\"numB\":{{\"type\":\"#\",\"value\":\"1 + 1.5\"}},\"type\":{type}}}", null);
            // a is 5, so types 1 to 4 expect 5 + 2.5, 5 - 2.5, 5 * 2.5 and 5 / 2.5, and type 5
            // expects 0.
            component.Vars.LoadVars(new List<ElviTor.Component.VarConfig> { new ElviTor.Component.VarConfig { Name = "a", vType = "System.String", Value = "5", AccessType = "PRIVATE" } });
            component.Execute();

            Assert.Equal(expected, component.outputDatas);
            Assert.Contains($"计算结果：{expected}", _log.ToString());
        }
    }
}
