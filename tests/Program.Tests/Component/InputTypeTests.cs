/*
 * Checks how InputType turns a config value into typed data for a component: type "T" renders a
 * mustache template, type "#" evaluates a script expression, and mode 0 returns the text
 * unchanged. The constructor gives one LabelComponent a run manager, a language and five flow
 * variables, so every test reads the same values. Bad input is expected to give null or zero
 * rather than throw.
 */
using ElviTor.Common;
using ElviTor.Component;
using ElviTor.Component.IComponents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.Component;

public class LabelConfig
{
    public InputType Text { get; set; } = new InputType();
    public InputType Count { get; set; } = new InputType();
}

/// <summary>Reads its config values through InputType, as component authors do.</summary>
public class LabelComponent : BaseComponent<string, string, LabelConfig>
{
    protected override void ComponentRun(string source, out string result)
    {
        var config = ComponentConfig;
        // Both values are resolved against this component, so templates and expressions see the
        // variables its run manager holds.
        result = $"{source}:{config.Text.ToGetString(this)}x{config.Count.ToGetInt(this)}";
    }
}

public class InputTypeTests : IDisposable
{
    private readonly LabelComponent component = new LabelComponent();

    public InputTypeTests()
    {
        // A static hook shared by all tests that turns the vType strings below, including generic
        // names like List`1[System.Int32], into types; Dispose clears it.
        VarsManager.GetComponentsVarTypeFunc = name => Type.GetType(name);
        component.BaseManager = new BaseComponentRunManager { Logger = new ComponentLogger() };
        component.Languages.ToLoadLanguage("zh", "{\"Name\":\"Label\"}");
        component.BaseManager.Vars.LoadVars(new List<VarConfig>
        {
            new VarConfig { Id = "1", Name = "name", vType = "System.String", Value = "Ann" },
            new VarConfig { Id = "2", Name = "n", vType = "System.Int32", Value = "21" },
            new VarConfig { Id = "3", Name = "city", vType = "System.String", Value = "Oslo", AccessType = "STATIC" },
            new VarConfig { Id = "4", Name = "user", vType = "System.Collections.Generic.Dictionary`2[System.String,System.Object]", Value = "{\"age\":30}" },
            new VarConfig { Id = "5", Name = "items", vType = "System.Collections.Generic.List`1[System.Int32]", Value = "[4,5,6]" },
        });
    }

    public void Dispose()
    {
        VarsManager.GetComponentsVarTypeFunc = null;
    }

    private static InputType Input(string type, string value, int mode = 1) => new InputType { type = type, value = value, mode = mode };

    [Fact]
    public void ComponentReadsTemplateAndExpressionConfigValues()
    {
        // Execute fills ComponentConfig from this JSON: Text renders to "Ann from Oslo" and Count
        // computes 21 * 2 = 42, joined by the "x" ComponentRun adds.
        component.componentConfig = JToken.Parse("{\"Text\":{\"type\":\"T\",\"value\":\"{{name}} from {{STATIC.city}}\",\"mode\":1},"
            + "\"Count\":{\"type\":\"#\",\"value\":\"n * 2\",\"mode\":1}}");
        component.inputDatas = "tag";
        component.CurrentInputType = "System.String";
        component.CurrentOutputType = "System.String";

        component.Execute();

        Assert.True(component.IsValid);
        Assert.Equal("tag:Ann from Oslox42", component.outputDatas);
    }

    [Fact]
    public void TypedGettersConvertTemplatesAndExpressions()
    {
        // n is 21, so n / 2 gives 10.5, not integer division.
        Assert.Equal(10.5, Input("#", "n / 2").ToGetDouble(component));
        Assert.Equal(31, Input("#", "user.age + 1").ToGetInt(component));
        // Script numbers come back as double, so 4 + 5 + 6 is 15.0.
        Assert.Equal(15.0, Input("#", "items[0] + items[1] + items[2]").ToGetObject(component));
        // For "T" the template is rendered first and the result parsed as a JSON array; for "#" a
        // script array literal is converted directly.
        Assert.Equal(new List<string> { "Ann", "b" }, Input("T", "[\"{{name}}\",\"b\"]").ToGetListString(component));
        Assert.Equal(new List<string> { "x", "y" }, Input("#", "['x', 'y']").ToGetListString(component));
        // n comes back as 21.0 because script numbers are doubles.
        Assert.Equal("{\"k\":\"Ann\",\"v\":21.0}", JsonConvert.SerializeObject(Input("#", "({ k: name, v: n })").ToGetDictionary(component)));
        var table = Input("T", "[{\"id\":1,\"who\":\"{{name}}\"}]").ToGetDataTable(component);
        Assert.Equal("Ann", table.Rows[0]["who"]);
        // Each number is truncated and wrapped to a byte: 3.9 becomes 3 and 257 becomes 1.
        Assert.Equal(new byte[] { 65, 3, 1 }, Input("#", "[65, 3.9, 257]").ToGetBytes(component));
        Assert.Equal(new byte[] { 1, 2 }, Input("T", "[1, 2]").ToGetBytes(component));
        Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), Input("T", "2024-05-06 07:08:09").ToGetDataTime(component));
        // 86400000 ms is one day after the Unix epoch; the getter returns it in local time, and
        // ToGetString formats dates as yyyy-MM-dd HH:mm:ss.
        var epochDay = new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
        Assert.Equal(epochDay, Input("#", "new Date(86400000)").ToGetDataTime(component));
        Assert.Equal(epochDay.ToString("yyyy-MM-dd HH:mm:ss"), Input("#", "new Date(86400000)").ToGetString(component));
    }

    [Fact]
    public void RawModeAndFailuresGiveTheDocumentedFallbacks()
    {
        Assert.Equal("{{name}} * 2", Input("T", "{{name}} * 2", mode: 0).ToGetString(component));
        Assert.Equal("n * 2", Input("#", "n * 2", mode: 0).ToGetObject(component));
        Assert.Equal("no braces", Input("T", "no braces").ToGetString(component));
        // A syntax error gives null and an unknown name gives 0 from ToGetInt.
        Assert.Null(Input("#", "n *").ToGetObject(component));
        Assert.Equal(0, Input("#", "undefinedName + 1").ToGetInt(component));
        Assert.Null(Input("T", "not json").ToGetDictionary(component));
        Assert.Null(Input("T", "not bytes").ToGetBytes(component));
    }
}
