/*
 * Exercises the SDK helpers in turn. It runs C# text as a script or as a compiled class, and reads
 * generic type names and text between delimiters. It then looks up element configs stored as JSON
 * and checks that the sync-wait manager logs and waits. The last part checks what a component
 * declares when it is built: its events, its default input and its shared object. The nested
 * Person, Address and OpenStep types provide the defaults that this last test reads back. Because
 * `BaseComponent.AllObjectConfigs` is static, that test removes its own entries in a `finally`
 * block.
 */
using System.Diagnostics;
using ElviTor.Component;
using ElviTor.Component.Common;
using ElviTor.Component.Exceptions;
using ElviTor.Component.IComponents;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.Sdk
{
    public class HelperTests
    {
        /// <summary>
        /// Its default values (Ann, 30, Paris) are what the default-input test expects to find. The
        /// nested Address gives the input config a child level, so that test has to flatten the
        /// tree.
        /// </summary>
        public class Person
        {
            public string Name { get; set; } = "Ann";
            public int Age { get; set; } = 30;
            public Address Home { get; set; } = new Address();
        }

        public class Address
        {
            public string City { get; set; } = "Paris";
        }

        /// <summary>A component that declares its default input and the shared object it creates, as an author would.</summary>
        private sealed class OpenStep : BaseComponent<Person, string, NoConfig>
        {
            public override string Category { get; set; } = "SdkHelperTest";

            /// <summary>
            /// The test looks up the registered Person data under `typeof(Person).FullName`, with
            /// its property values kept and a typed config tree built from it.
            /// </summary>
            public override void OnInputDefaultConfig()
            {
                AddInputDefaultConfig(new Person());
            }

            /// <summary>
            /// The test expects these settings to show up in `ObjectConfig` as "Create", "Browser"
            /// and "ElviTor.Component.Browser", along with the component's Category.
            /// </summary>
            public override void OnObjectConfig()
            {
                ObjectType = ObjectTypeEnum.Create;
                InitObjectConfig<Browser>();
            }

            /// <summary>
            /// With the null-conditional operator, a null source gives a null result instead of
            /// throwing.
            /// </summary>
            protected override void ComponentRun(Person source, out string result)
            {
                result = source?.Name;
            }
        }

        [Fact]
        public void CodeRunsAsScriptOrAsACompiledClass()
        {
            // A script returns the value of its last expression, and the error is "" when it
            // succeeds. When compiling fails, it returns null and the compiler diagnostic code is
            // placed in the error.
            Assert.Equal(42, AutoRunCode.Run("var x = 40; x + 2", out var error));
            Assert.Equal("", error);
            Assert.Null(AutoRunCode.Run("int x = ;", out error));
            Assert.Contains("CS1525", error);

            const string code = "public class Calc { public static int Twice(int x) => x * 2; public string Greet(string who) => \"hi \" + who; }";
            Assert.Equal(42, AutoRunCode.GetCodeResult(code, "Calc", "Twice", new object[] { 21 }));
            Assert.Equal("hi Ann", AutoRunCode.GetCodeResult(code, "Calc", "Greet", new object[] { "Ann" }));
            // An unknown class name and code that does not compile both give null instead of an
            // exception.
            Assert.Null(AutoRunCode.GetCodeResult(code, "Other", "Twice", new object[] { 21 }));
            Assert.Null(AutoRunCode.GetCodeResult("public class Calc { int }", "Calc", "Twice", new object[] { 21 }));
        }

        [Fact]
        public void TextAndElementHelpersReadTypeNamesInnerTextAndConfigs()
        {
            // Type names are fully qualified, generic arguments go in angle brackets, and there is
            // no space after the comma. A null type reads as System.Object.
            Assert.Equal("System.Collections.Generic.Dictionary<System.String,System.Collections.Generic.List<System.Int32>>", CommonFunc.ReadTypeName(typeof(Dictionary<string, List<int>>)));
            Assert.Equal("System.Object", CommonFunc.ReadTypeName(null));
            // The stray "]" before the first "[" is ignored: the result is the text from the first
            // "[" (index 3) to the next "]" (index 5). Missing delimiters give "", and an empty
            // end delimiter takes the rest of the string.
            Assert.Equal("b", CommonFunc.GetInsideStr("a]b[b]c[d]", "[", "]"));
            Assert.Equal("", CommonFunc.GetInsideStr("abc", "[", "]"));
            Assert.Equal("bc", CommonFunc.GetInsideStr("a=bc", "=", ""));
            Assert.Equal(new[] { "b", "d" }, CommonFunc.GetInsideStrList("a[b]c[d]e", "[", "]"));

            var elements = new ElementManager();
            // The typed getter deserializes the stored JSON. A missing key gives null from the
            // typed overload and "" from the untyped one.
            elements.Configs["login"] = "{\"City\":\"Rome\"}";
            Assert.Equal("Rome", elements.GetElementConfig<Address>("login").City);
            Assert.Null(elements.GetElementConfig<Address>("none"));
            Assert.Equal("", elements.GetElementConfig("none"));
        }

        [Fact]
        public void SyncWaitNamesEachComponentOnceAndWaitsItsSeconds()
        {
            var wait = new ComponentSyncWaitManager { WaitType = 1, TimeOut = 1 };
            Assert.Equal("", wait.WaitLogInfo());
            // Registering "Timer" twice still lists it only once in the log message, and names
            // keep the order they were first added in.
            wait.SetWait("Timer");
            wait.SetWait("Timer");
            wait.SetWait("Socket");
            Assert.True(wait.IsWait);
            Assert.Equal("流程包含异步 Timer,Socket 组件等待1秒结束流程", wait.WaitLogInfo());

            var clock = Stopwatch.StartNew();
            wait.Wait();
            // The wide range of 900 to 5000 ms allows for timer and scheduling delays around the
            // one-second TimeOut.
            Assert.InRange(clock.ElapsedMilliseconds, 900, 5000);
        }

        [Fact]
        public void ComponentDeclaresEventsDefaultInputAndItsObject()
        {
            var events = new ComponentEventConfigCollection();
            events.Add(new ComponentEventConfig { Name = "done" });
            // A duplicate event name throws ValidatorException and leaves the first entry as the
            // only one.
            Assert.Throws<ValidatorException>(() => events.Add(new ComponentEventConfig { Name = "done" }));
            Assert.Equal(1, events.Count());
            Assert.NotNull(events["done"]);

            try
            {
                var step = new OpenStep();
                // A second instance is built so that the Single check below shows that building it
                // again adds no second object config.
                new OpenStep();
                var key = typeof(Person).FullName;
                Assert.Equal("Ann", (string)step.InputDefaultDatas[key]["Name"]);
                var config = step.InputDefaultDataConfigs[key];
                Assert.Equal("Object", config.Type);
                // Nodes with an empty Name are dropped before the leaves are keyed by name, so
                // each named node must be unique.
                var leaves = Flatten(config).Where(c => c.Name != "").ToDictionary(c => c.Name);
                Assert.Equal(("String", "Ann"), (leaves["Name"].Type, leaves["Name"].Value));
                // Leaf values are kept as strings, so the int 30 becomes "30" with type "Integer".
                Assert.Equal(("Integer", "30"), (leaves["Age"].Type, leaves["Age"].Value));
                Assert.Equal(("String", "Paris"), (leaves["City"].Type, leaves["City"].Value));

                Assert.Equal(("Create", "Browser", "ElviTor.Component.Browser", "SdkHelperTest"),
                    (step.ObjectConfig.ObjectType, step.ObjectConfig.ObjectName, step.ObjectConfig.ObjectFullName, step.ObjectConfig.Category));
                Assert.Single(BaseComponent.AllObjectConfigs, c => c.Category == "SdkHelperTest");
            }
            finally
            {
                // AllObjectConfigs is shared by every test. Removing this category keeps a failed
                // assertion from leaving entries behind.
                BaseComponent.AllObjectConfigs.RemoveAll(c => c.Category == "SdkHelperTest");
            }
        }

        /// <summary>
        /// Walks the tree depth-first, putting each child before its own descendants. The root node
        /// itself is left out.
        /// </summary>
        private static IEnumerable<InputDataConfig> Flatten(InputDataConfig node)
        {
            return node.Childs.SelectMany(c => Flatten(c).Prepend(c));
        }
    }
}
