/*
 * Tests the variable store behind a run manager: main-flow variables, static ones reached through
 * the STATIC. prefix, and sub-flow variables and arguments keyed by a flow id. It checks how
 * templates, expressions, type conversion and JSON export and import see them. The constructor
 * loads price 4, static city Oslo and tags [a, b], and sets the static type resolvers on both
 * VarsManager and the older Vars class. Dispose clears both resolvers and deletes the temporary
 * folder. A plain IdConfig addresses the main flow, and one with ComplexWebFlowId set addresses
 * that sub-flow.
 */
using ElviTor.Common;
using ElviTor.Component;
using ElviTor.Component.Common;
using ElviTor.Component.IComponents;
using ElviTor.Libs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.Component;

public class GeoPoint
{
    public int X { get; set; }
    public int Y { get; set; }
}

public class VarsTests : IDisposable
{
    private readonly BaseComponentRunManager manager = new BaseComponentRunManager { Logger = new ComponentLogger() };
    /// <summary>
    /// A unique folder per test instance, removed in Dispose.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public VarsTests()
    {
        VarsManager.GetComponentsVarTypeFunc = name => Type.GetType(name);
        Vars.GetComponentsVarTypeFunc = name => Type.GetType(name);
        manager.Vars.LoadVars(new List<VarConfig>
        {
            new VarConfig { Id = "v1", Name = "price", vType = "System.Int32", Value = "4" },
            new VarConfig { Id = "v2", Name = "city", vType = "System.String", Value = "Oslo", AccessType = "STATIC" },
            new VarConfig { Id = "v3", Name = "tags", vType = "System.Collections.Generic.List`1[System.String]", Value = "[\"a\",\"b\"]" },
        });
    }

    public void Dispose()
    {
        VarsManager.GetComponentsVarTypeFunc = null;
        Vars.GetComponentsVarTypeFunc = null;
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }

    [Fact]
    public void MainFlowVariablesAreSetAndSeenByTemplatesAndExpressions()
    {
        var main = new IdConfig();
        manager.Vars.SetVar("price", 7);
        // Setting a name that was never loaded does not create it, so the read below returns null.
        manager.Vars.SetVar("unknown", 1);

        Assert.Equal(7, manager.Vars.GetVarValue("price"));
        Assert.Null(manager.Vars.GetVarValue("unknown"));
        Assert.Equal(new List<string> { "a", "b" }, manager.Vars.GetVarValue("tags"));
        // tags.1 is a zero-based index and gives "b"; a static variable needs the STATIC. prefix,
        // so bare {{city}} renders empty.
        Assert.Equal("7 in Oslo, b ", "{{price}} in {{STATIC.city}}, {{tags.1}} {{city}}".ToCompileText(manager, main));
        // 7 * 2 + 2 = 16, where tags.length is the list size and the result is a script number.
        Assert.Equal(16.0, "price * 2 + tags.length".ToExecuteCondition(manager, main).AsNumber());
        Assert.Equal("System.String", manager.GetVarTypeByName("city", main));
        Assert.Equal("price", manager.GetVarName("v1", main));
    }

    [Fact]
    public void ConfigValuesRenderRegisteredTagsUnlessTheHostCompilesThem()
    {
        // Registers the join tag used below; with no host functions set, the manager renders it
        // itself.
        MustacheExt.initRegisterTags();
        var main = new IdConfig();
        Assert.Equal("[a, b]", new InputType("[{{#join tags}}]").ToGetString(manager, main));
        Assert.Equal("[a, b]", new InputType("[{{#join tags}}]").ToGetObject(manager, main));

        // Once the host supplies compile functions, templates and expressions are handed to them
        // untouched.
        manager.ToCompileTextFunc = (text, _, _, _, _) => "host " + text;
        manager.ToCompileConditionFunc = (condition, _, _, _, _) => "host " + condition;
        Assert.Equal("host {{price}}", new InputType("{{price}}").ToGetString(manager, main));
        // type "#" routes the value to the condition function; the string constructor's default
        // type goes to the text function.
        Assert.Equal("host price * 2", new InputType("price * 2") { type = "#" }.ToGetObject(manager, main));
    }

    [Fact]
    public void SubFlowSeesItsVariablesArgumentsAndStaticOnes()
    {
        var sub = new IdConfig { ComplexWebFlowId = 12 };
        // Sub-flow 12 gets its own variables: its price of 100 hides the main flow's 4, and
        // "empty" has no Value.
        manager.Vars.LoadComplexVars(12, new Dictionary<string, VarConfig>
        {
            ["x"] = new VarConfig { Id = "cx", Name = "x", vType = "System.Int32", Value = "3" },
            ["price"] = new VarConfig { Id = "cp", Name = "price", vType = "System.Int32", Value = "100" },
            ["empty"] = new VarConfig { Name = "empty", vType = "System.Int32" },
        });
        manager.Vars.LoadComplexArgConfigs(12, new Dictionary<string, ArgValueConfig>
        {
            ["doubled"] = new ArgValueConfig { Type = "#", value = "price * 2", vType = "System.Int32" },
            ["label"] = new ArgValueConfig { Type = "T", value = "{{STATIC.city}}!" },
            ["raw"] = new ArgValueConfig { Type = "V", vType = "No.Such.Type", Value = "kept" },
        });

        // Arguments are computed in the calling flow (price 4), the sub-flow's own price hides it.
        Assert.Equal("8 Oslo! 3 100 Oslo kept", "{{ARG.doubled}} {{ARG.label}} {{x}} {{price}} {{STATIC.city}} {{ARG.raw}}".ToCompileText(manager, sub, false));
        // x is 3 and ARG.doubled is 8, so the sum is 11.
        Assert.Equal(11.0, "x + ARG.doubled".ToExecuteCondition(manager, sub, false).AsNumber());

        // From a sub-flow, STATIC.city writes the main flow's static variable and ARG.doubled
        // writes the stored argument; each value is converted to the named type first, so "9"
        // becomes 9 and 3.9 becomes 3.
        manager.SetVarValue("STATIC.city", "System.String", "Rome", sub);
        manager.SetVarValue("ARG.doubled", "System.Int32", "9", sub);
        manager.SetVarValue("x", "System.Int32", 3.9, sub);

        Assert.Equal("Rome", manager.Vars.GetVarValue("city"));
        Assert.Equal(9, manager.Vars.ComplexArgs["12"]["doubled"]);
        Assert.Equal(3, manager.GetVarValue("x", sub));
        Assert.Equal(4, manager.GetVarValue("price", new IdConfig()));
        Assert.Equal(100, manager.GetVarValue("price", sub));
        // An Int32 variable loaded without a Value reads as 0.
        Assert.Equal(0, manager.GetVarValue("empty", sub));
        Assert.Equal("System.Int32", manager.GetVarTypeByName("x", sub));
        Assert.Equal("x", manager.GetVarName("cx", sub));
    }

    [Fact]
    public void ConverVarTypeConvertsToTheNamedType()
    {
        // Conversion to Int32 truncates rather than rounds (3.9 gives 3); a list of doubles
        // becomes a byte array; a JObject maps onto the named class; null stays null; non-numeric
        // text throws FormatException.
        Assert.Equal<object>(12L, BaseComponentRunManager.ConverVarType("System.Int64", "12"));
        Assert.Equal<object>(3, BaseComponentRunManager.ConverVarType("System.Int32", 3.9));
        Assert.Equal<object>("5", BaseComponentRunManager.ConverVarType("System.String", 5));
        Assert.Equal<object>(new byte[] { 65, 66 }, BaseComponentRunManager.ConverVarType("System.Byte[]", new List<double> { 65, 66 }));
        Assert.Equal<object>(new byte[] { 7, 8 }, BaseComponentRunManager.ConverVarType("System.Byte[]", new byte[] { 7, 8 }));
        GeoPoint point = BaseComponentRunManager.ConverVarType(typeof(GeoPoint).FullName, JObject.Parse("{\"X\":1,\"Y\":2}"));
        Assert.Equal(2, point.Y);
        Assert.Null((object)BaseComponentRunManager.ConverVarType("System.Int32", null));
        Assert.Throws<FormatException>(() => BaseComponentRunManager.ConverVarType("System.Int32", "abc"));
    }

    [Fact]
    public void ExportedVariableIsImportedWithItsType()
    {
        // The "sub" folder does not exist yet, and the export is expected to create it.
        var path = Path.Combine(folder, "sub", "tags.json");

        // "*" exports every main-flow variable; ToImportVar then picks one by name and returns it
        // converted to its stored type.
        manager.Vars.ToExportVar(path, "*");
        Assert.Equal("Oslo", manager.Vars.ToImportVar(path, "city"));
        Assert.Equal(4, manager.Vars.ToImportVar(path, "price"));
        manager.Vars.ToExportVar(path, "tags");
        // After exporting a single variable, ToImportVar with no name returns that value.
        Assert.Equal(new List<string> { "a", "b" }, manager.Vars.ToImportVar(path));
        manager.Vars.LoadComplexVars(12, new Dictionary<string, VarConfig>
        {
            ["x"] = new VarConfig { Name = "x", vType = "System.Int32", Value = "3" },
            ["price"] = new VarConfig { Name = "price", vType = "System.String", Value = "cheap" },
        });
        // Passing a flow id exports that sub-flow's variables, so price now comes back as the
        // string "cheap".
        manager.Vars.ToExportVar(path, "*", 12);
        Assert.Equal(3, manager.Vars.ToImportVar(path, "x"));
        Assert.Equal("cheap", manager.Vars.ToImportVar(path, "price"));
        // Importing from a file that does not exist throws.
        Assert.Throws<Exception>(() => manager.Vars.ToImportVar(Path.Combine(folder, "none.json")));
    }

    [Fact]
    public void OlderVarsClassKeepsConvertsAndCompilesArguments()
    {
        // The older Vars class used on its own, without a run manager.
        var vars = new Vars();
        vars.LoadVars(new List<VarConfig>
        {
            new VarConfig { Name = "n", vType = "System.Int32", Value = "2" },
            new VarConfig { Name = "s", vType = "System.String", Value = "hi" },
        });
        vars.LoadComplexVars(3, new Dictionary<string, VarConfig> { ["y"] = new VarConfig { Name = "y", vType = "System.Int32", Value = "1" } });
        var changes = new List<string>();
        // The callback gets the flow id, name, old and new value; setting "missing" adds nothing,
        // so only two changes are recorded.
        vars.VarChangeAct = (id, key, old, value, _) => changes.Add($"{id}:{key}:{old}->{value}");

        vars.SetVarValue(0, "n", 5);
        vars.SetVarValue(0, "missing", 1);
        vars.SetVarValue(3, "y", 4);
        // One copy is rebuilt from ToJson and one comes from DeepClone; changing the clone's s
        // leaves the source at "hi".
        var copy = new Vars(vars.ToJson());
        var clone = vars.DeepClone();
        clone.FlowVar["s"] = "changed";

        Assert.Equal(new[] { "0:n:2->5", "3:y:1->4" }, changes);
        Assert.Equal(5, Convert.ToInt32(copy.GetVarValue("n")));
        Assert.Equal(4, Convert.ToInt32(copy.GetComplexVarValue(3, "y")));
        Assert.Equal("n", copy.FlowVarConfigs[0].Name);
        Assert.Equal("hi", vars.GetVarValue("s"));
        Assert.Equal(5, Convert.ToInt32(clone.GetVarValue("n")));

        var path = Path.Combine(folder, "n.json");
        vars.ToExportVar(path, "*");
        // With no name, importing an "*" export returns 5, the value of n, the first loaded
        // variable.
        Assert.Equal(5, vars.ToImportVar(path));
        Assert.Equal("hi", vars.ToImportVar(path, "s"));
        // A plain file name lands in the current folder; a sub-flow exports with its own configs.
        var plain = Guid.NewGuid().ToString("N") + ".json";
        try
        {
            vars.ToExportVar(plain, "*", 3);
            Assert.Equal(4, vars.ToImportVar(plain, "y"));
        }
        finally
        {
            File.Delete(plain);
        }

        vars.ARG["a"] = new ArgValueConfig { Type = "#", Value = "price * 2" };
        vars.ARG["b"] = new ArgValueConfig { Type = "T", Value = "{{STATIC.city}}-{{price}}" };
        // Arguments compile against the manager's variables (price 4, city Oslo), and their
        // results are stored back as strings, so price * 2 gives "8".
        var args = vars.ToCompileConditionArgs(manager, new IdConfig());
        Assert.Equal("8", args["a"].Value);
        Assert.Equal("Oslo-4", args["b"].Value);
    }

    [Fact]
    public void MustacheCombineRendersMainFlowAndSubFlowNames()
    {
        var vars = new Vars();
        vars.LoadVars(new List<VarConfig>
        {
            new VarConfig { Name = "name", vType = "System.String", Value = "Ann" },
            new VarConfig { Name = "city", vType = "System.String", Value = "Oslo", AccessType = "STATIC" },
        });
        // Entries in Objects are reachable by name in templates, so user.name gives Bob, while an
        // unknown name renders empty.
        vars.Objects["user"] = new Dictionary<string, object> { ["name"] = "Bob" };
        vars.LoadComplexVars(12, new Dictionary<string, VarConfig> { ["x"] = new VarConfig { Name = "x", vType = "System.Int32", Value = "3" } });

        Assert.Equal("Ann and Bob, ", "{{name}} and {{user.name}}, {{nobody}}".ToMustacheCombine(new IdConfig(), vars));
        // The ENV. prefix reads a process environment variable; it is removed in finally so other
        // tests don't see it.
        Environment.SetEnvironmentVariable("ElviTorRoot", "/srv/root");
        try
        {
            Assert.Equal("3 in Oslo /srv/root", "{{x}} in {{STATIC.city}} {{ENV.ElviTorRoot}}".ToMustacheCombine(new IdConfig { ComplexWebFlowId = 12 }, vars));
        }
        finally
        {
            Environment.SetEnvironmentVariable("ElviTorRoot", null);
        }
        // Text without tags comes back unchanged.
        Assert.Equal("plain", "plain".ToMustacheCombine(new IdConfig(), vars));

        // A parallel branch renders its own item and leaves the caller's alone.
        vars.IsParallel = true;
        // The branch's item is looked up in CurrentParallelForEachItems by the IdConfig's
        // CurrentParallelKey.
        vars.CurrentParallelForEachItems["b1"] = "pear";
        Assert.Equal("pear", "{{item}}".ToMustacheCombine(new IdConfig { CurrentParallelKey = "b1" }, vars));
        Assert.Null(vars.item);
    }
}
